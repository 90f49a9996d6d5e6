/*
 * Drives the StateDemo control inside a shown form against an in-process SupervisionService seeded
 * with P1 and P2. Controls are found by walking the control tree, not by name. Each test builds a
 * fresh service, points BusinessHelper's static settings at it and sets the working folder before
 * creating the control. Dispose closes the form before stopping the service. Buttons are pressed
 * with PerformClick, and the effect is checked through BusinessHelper or the visible controls;
 * some lookups depend on the order of the top-row buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ClientRuntime;
using EspfService;
using StateDemo;
using Xunit;

public class StateDemoTests : IDisposable
{
    readonly SupervisionService service;
    readonly Form form = new Form();
    readonly StateDemo.StateDemo stateDemo;

    public StateDemoTests()
    {
        service = new SupervisionService(new[] { "P1;READY;NONE", "P2;COVER OPEN;E1:OK,CANCEL" });
        BusinessHelper.IP = "127.0.0.1";
        BusinessHelper.Port = service.Start(0).ToString();
        BusinessHelper.CommType = "TCP";
        // The images and printerlist.txt are opened from the working folder.
        Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        // The first test finds both rows with no refresh, so building or showing the control
        // already queries the service; that is why the service and the settings must be ready
        // first.
        stateDemo = new StateDemo.StateDemo();
        form.Controls.Add(stateDemo);
        form.Show();
    }

    public void Dispose()
    {
        form.Dispose();
        service.Stop();
    }

    /// <summary>
    /// Depth-first, each parent before its children; yields every control below the given one but
    /// not the control itself.
    /// </summary>
    static IEnumerable<Control> Descendants(Control control)
    {
        foreach (Control child in control.Controls)
        {
            yield return child;
            foreach (Control descendant in Descendants(child))
                yield return descendant;
        }
    }

    PrinterLineState Row(string printer)
    {
        // Single fails the test unless exactly one row has a label whose text is the printer name.
        return Descendants(stateDemo).OfType<PrinterLineState>().Single(row => Descendants(row).Any(c => c is Label && c.Text == printer));
    }

    [Fact]
    public void OneRowPerPrinterAndItsPromptIsAnswered()
    {
        Assert.Equal(2, Descendants(stateDemo).OfType<PrinterLineState>().Count());
        var shown = Descendants(Row("P2")).OfType<Button>().Where(b => b.Visible && b.Text != "").ToList();
        // Only visible buttons with text count. P2's pending E1:OK,CANCEL gives one button per
        // action, compared in sorted order.
        Assert.Equal(new[] { "E1:CANCEL", "E1:OK" }, shown.Select(b => b.Text).OrderBy(t => t));

        shown.Single(b => b.Text == "E1:OK").PerformClick();

        Assert.Equal("NONE", BusinessHelper.PrinterGetEvent("P2"));
        // The refresh of each second then hides the answered prompt.
        Row("P2").UpdateContent();
        Assert.DoesNotContain(Descendants(Row("P2")).OfType<Button>(), b => b.Visible && b.Text.StartsWith("E1:"));
    }

    [Fact]
    public void RequestTextBoxStaysWithNoPrinterLeft()
    {
        // Removed through the client, not the control, so the rows stay on screen until the
        // refresh below.
        BusinessHelper.AddRemoveDevice("P1", false);
        BusinessHelper.AddRemoveDevice("P2", false);

        // The refresh button is the first button of the top row.
        Descendants(stateDemo).OfType<Button>().First().PerformClick();

        Assert.Empty(Descendants(stateDemo).OfType<PrinterLineState>());
        // With no printer left, the request text box must still be there, and only one.
        Assert.Single(Descendants(stateDemo).OfType<TextBox>());
    }

    [Fact]
    public void RefreshGoesOnWhileTheServiceIsStopped()
    {
        service.Stop();
        // With the listener stopped, MyTimer runs for 1.5 s while DoEvents pumps messages so that
        // its ticks can run. The control must show an error text and keep both rows.
        stateDemo.MyTimer.Start();
        DateTime end = DateTime.Now.AddSeconds(1.5);
        while (DateTime.Now < end)
            Application.DoEvents();
        stateDemo.MyTimer.Stop();

        Assert.StartsWith("Error:", Descendants(stateDemo).OfType<TextBox>().Single().Text);
        Assert.Equal(2, Descendants(stateDemo).OfType<PrinterLineState>().Count());
    }

    [Fact]
    public void RemoveButtonRemovesThePrinter()
    {
        // The remove button is the row's only button with an image.
        Descendants(Row("P1")).OfType<Button>().Single(b => b.BackgroundImage != null).PerformClick();

        Assert.Equal(new[] { "P2" }, BusinessHelper.GetSupervisedPrinter(BusinessHelper.Model, "0"));
    }

    [Fact]
    public void NewButtonAddsTheTypedPrinter()
    {
        // The click below returns only once the dialog is closed. This Forms timer therefore ticks
        // every 100 ms while the dialog runs, and once the dialog is open it stops itself, types
        // P3 and presses the accept button.
        var timer = new Timer { Interval = 100 };
        timer.Tick += (sender, e) =>
        {
            var dialog = Application.OpenForms.OfType<AddDeviceUI>().FirstOrDefault();
            if (dialog == null)
                return;
            timer.Stop();
            Descendants(dialog).OfType<TextBox>().Single().Text = "P3";
            dialog.AcceptButton.PerformClick();
        };
        timer.Start();

        // The add button is the second button of the top row, after refresh.
        Descendants(stateDemo).OfType<Button>().ElementAt(1).PerformClick();

        // P3 is appended after the seeded P1 and P2.
        Assert.Equal(new[] { "P1", "P2", "P3" }, BusinessHelper.GetSupervisedPrinter(BusinessHelper.Model, "0"));
    }
}
