/*
 * Runs the ClientRuntime BusinessHelper calls end to end against an in-process SupervisionService
 * on a free loopback port. The service is seeded with P1 (ready, no event) and P2 (cover open,
 * event E1 awaiting OK or CANCEL). The constructor builds a fresh service for each test and points
 * BusinessHelper's static settings at it, and Dispose stops its listener. Some tests use their own
 * listener, or read the request text kept in EspfClientProcessor.LastRequest.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ClientRuntime;
using EspfService;
using Xunit;

public class ClientRuntimeTests : IDisposable
{
    readonly SupervisionService service;

    public ClientRuntimeTests()
    {
        service = new SupervisionService(new[] { "P1;READY;NONE", "P2;COVER OPEN;E1:OK,CANCEL" });
        BusinessHelper.IP = "127.0.0.1";
        // Port 0 lets the system choose a free port; Start returns the chosen one, which
        // BusinessHelper keeps as text.
        BusinessHelper.Port = service.Start(0).ToString();
        BusinessHelper.CommType = "TCP";
    }

    public void Dispose()
    {
        service.Stop();
    }

    [Fact]
    public void ListAddAndRemoveDevices()
    {
        Assert.Equal(new[] { "P1", "P2" }, BusinessHelper.GetSupervisedPrinter(BusinessHelper.Model, "0"));

        Assert.Equal("OK", BusinessHelper.AddRemoveDevice("P3", true));
        // false removes. After adding P3 and removing P1, the stub's list keeps insertion order,
        // so it reads P2 then P3.
        Assert.Equal("OK", BusinessHelper.AddRemoveDevice("P1", false));

        Assert.Equal(new[] { "P2", "P3" }, BusinessHelper.GetSupervisedPrinter(BusinessHelper.Model, "0"));
    }

    [Fact]
    public void StateAndEventAreReadAndTheEventIsAnswered()
    {
        Assert.Equal("COVER OPEN", BusinessHelper.PrinterGetState("P2"));
        Assert.Equal("E1:OK,CANCEL", BusinessHelper.PrinterGetEvent("P2"));

        // E1:OK matches the pending E1:OK,CANCEL by event name and by one of its allowed actions,
        // so the stub resets the event to NONE.
        Assert.Equal("OK", BusinessHelper.PrinterSetEvent("E1:OK", "P2"));

        Assert.Equal("NONE", BusinessHelper.PrinterGetEvent("P2"));
    }

    [Fact]
    public void EchoKeepsAValueThatHoldsTheWordParameters()
    {
        Assert.Equal("parameters", BusinessHelper.SendEcho("parameters"));
        // Checks the serialized request as well as the echoed value: the value must sit unchanged
        // as data inside the params object.
        Assert.Contains("\"params\":{\"data\":\"parameters\"}", EspfClientProcessor.LastRequest);
    }

    [Fact]
    public void CommandIsSentAndStatusRead()
    {
        Assert.Equal("OK", BusinessHelper.SendCommand("P1", "PRINT", "1000"));
        Assert.Equal("READY", BusinessHelper.GetStatus("P1"));
    }

    [Fact]
    public void AnswerThatArrivesInTwoPartsIsReadWhole()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Task server = Task.Run(() =>
        {
            using (TcpClient client = listener.AcceptTcpClient())
            {
                NetworkStream stream = client.GetStream();
                stream.Read(new byte[4096], 0, 4096);
                byte[] answer = Encoding.UTF8.GetBytes("{\"jsonrpc\":\"2.0\",\"id\":\"ECHO10\",\"result\":\"hello\"}");
                // The answer goes out as a first 20-byte piece and, 200 ms later, the rest, so the
                // client must keep reading until the JSON is complete.
                stream.Write(answer, 0, 20);
                Thread.Sleep(200);
                stream.Write(answer, 20, answer.Length - 20);
            }
        });
        // Sends this test's calls to the bare listener instead of the service; the next test's
        // constructor sets the port again.
        BusinessHelper.Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();

        Assert.Equal("hello", BusinessHelper.SendEcho("hello"));
        server.Wait();
        listener.Stop();
    }

    [Fact]
    public void ErrorPaths()
    {
        // An unknown device comes back as the stub's error message text, not as an exception.
        Assert.Equal("PRINTER_NOT_SUPERVISED", BusinessHelper.GetStatus("P9"));

        EspfClientProcessor.LastRequest = "";
        // An empty device name throws before anything is sent, so LastRequest, cleared just above,
        // stays empty.
        Assert.Throws<NullReferenceException>(() => BusinessHelper.PrinterGetState(""));
        Assert.Equal("", EspfClientProcessor.LastRequest);

        Assert.Null(BusinessHelper.GetSupervisedPrinter(null, "0"));
    }

    [Fact]
    public void ReadFullyReturnsAStreamLongerThanTheInitialLength()
    {
        byte[] data = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();

        // 100 bytes read with an initial length of 16 checks that the buffer grows past its
        // starting size.
        Assert.Equal(data, BusinessHelper.ReadFully(new MemoryStream(data), 16));
    }

    [Fact]
    public void TruncateCutsLongTextOnly()
    {
        // Text longer than the limit is cut to it, shorter text is returned as is, and null gives
        // null.
        Assert.Equal("abc", "abcdef".Truncate(3));
        Assert.Equal("ab", "ab".Truncate(3));
        Assert.Null(((string)null).Truncate(3));
    }
}
