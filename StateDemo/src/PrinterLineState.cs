/*
 * Shows one supervised printer as a row with a remove button, a status image, the printer name,
 * its state text and up to three action buttons. UpdateContent asks ClientRuntime.BusinessHelper
 * for the printer's state and pending event, then picks the image and shows only the actions that
 * the event lists. Each action button sends its own caption back as the reply. Every request
 * writes the last request and answer into the text box that the owner passed in. Removing the
 * device, or a state that marks the line as gone, raises notifyDeviceListChange so the owner can
 * rebuild its list of rows.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace StateDemo
{
    public class PrinterLineState : UserControl
    {
        public delegate void DeviceListChangeHandler(PrinterLineState pls, EventArgs e);
        /// <summary>
        /// Raised after a successful remove, and by UpdateContent when the state contains "@" or
        /// "PRINTER_NOT_SUPERVISED" or is empty; handlers receive this row.
        /// </summary>
        public event DeviceListChangeHandler notifyDeviceListChange;
        private Label lblPrinter;
        private Label lblStatus;
        private PictureBox pixStatus;
        private Button btnRetry;
        private Button btnCancel ;
        private Button btnOk ;
        /// <summary>
        /// Owned by the caller and shared by every row, so each request replaces whatever the last
        /// row wrote there.
        /// </summary>
        private TextBox txtBox ;
        public EventArgs e ;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// InitializeComponent must run first because it creates flowLayoutPanel1, and the action
        /// buttons must exist before UpdateContent, since RaZButton touches all three; printername,
        /// held in lblPrinter.Text, is the key for every later BusinessHelper call.
        /// </summary>
        public PrinterLineState(string printername, ref TextBox txtbx)
        {
            InitializeComponent(); 
            txtBox = txtbx ;
            FlowLayoutPanel flp1 = new FlowLayoutPanel();
            FlowLayoutPanel flp2 = new FlowLayoutPanel();
            flp2.FlowDirection = FlowDirection.LeftToRight;
            flp1.FlowDirection = FlowDirection.TopDown;
            flowLayoutPanel1.FlowDirection = FlowDirection.LeftToRight;
            lblPrinter = new Label();
            lblPrinter.AutoSize = true;
            lblPrinter.Text = printername;
            lblPrinter.Font = new System.Drawing.Font("Verdana", 10.0f, System.Drawing.FontStyle.Bold);
            lblStatus = new Label();
            lblStatus.AutoSize = true;
            pixStatus = new PictureBox();
            // Mono loads an ImageLocation asynchronously and throws when a second one is set
            // before the first has loaded, as UpdateContent does; a synchronous load avoids that.
            pixStatus.WaitOnLoad = true;
            pixStatus.ImageLocation = "feu_vert.png";
            pixStatus.SizeMode = PictureBoxSizeMode.AutoSize;
            Button btnRemove = new Button();
            btnRemove.BackgroundImage = new System.Drawing.Bitmap("remove.png");
            // Each row loads its own image, released with the row.
            btnRemove.Disposed += delegate { btnRemove.BackgroundImage.Dispose(); };
            btnRemove.BackgroundImageLayout = ImageLayout.Zoom;
            btnRemove.FlatStyle = FlatStyle.Flat;
            btnRemove.ForeColor = ClientRuntime.BusinessHelper.BgColor;
            btnRemove.Height = 50;
            btnRemove.Width = 50;
            btnRemove.Click += new EventHandler(btnRemove_Click);
            btnRetry = new Button();
            btnRetry.AutoSize = true;
            btnRetry.FlatStyle = FlatStyle.Flat;
            flp2.Controls.Add(btnRetry);
            btnCancel = new Button();
            btnCancel.AutoSize = true;
            btnCancel.FlatStyle = FlatStyle.Flat;
            flp2.Controls.Add(btnCancel);
            btnOk = new Button();
            btnOk.AutoSize = true;
            btnOk.FlatStyle = FlatStyle.Flat;
            flp2.Controls.Add(btnOk);
            // Runs before any handler can subscribe, so a removed-line state found here notifies
            // no one; it also throws out of the constructor if the state or event query fails.
            UpdateContent();
            btnOk.Click += new EventHandler(btnOk_Click);
            btnCancel.Click += new EventHandler(btnCancel_Click);
            btnRetry.Click += new EventHandler(btnRetry_Click);
            flp1.Height = this.Height;
            // The text column takes the width left beside the status image, which is sized at once
            // thanks to the synchronous load; with the 680-pixel panel and a 48-pixel image it
            // would be 632.
            flp1.Width = flowLayoutPanel1.Width - pixStatus.Width;
            // Gives the button strip 10 pixels more than one button's height.
            flp2.Height = btnCancel.Height + 10;
            flp2.Width = flp1.Width;
            flp1.Controls.Add(lblPrinter);
            flp1.Controls.Add(lblStatus);
            flp1.Controls.Add(flp2);
            flowLayoutPanel1.Controls.Add(btnRemove);
            flowLayoutPanel1.Controls.Add(pixStatus);
            flowLayoutPanel1.Controls.Add(flp1);
        }
        private void btnRemove_Click(object sender, EventArgs e)
        {
            try
            {
                // The false argument asks for removal; the request only counts as done if this
                // call returns without throwing.
                ClientRuntime.BusinessHelper.AddRemoveDevice(lblPrinter.Text, false);
                txtBox.Text = "Request:" + "\r\n" + ClientRuntime.EspfClientProcessor.LastRequest + "\r\n\r\n" + "Answer:" + "\r\n" + ClientRuntime.EspfClientProcessor.LastAnswer;
                if (notifyDeviceListChange != null)
                {
                    notifyDeviceListChange(this, e) ;
                }
            }
            catch (Exception)
            {
                // Any exception in the block lands here, including one thrown by a subscriber's
                // handler.
                MessageBox.Show("Cannot send request !", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
        private void btnRetry_Click(object sender, EventArgs e)
        {
            try
            {
                // The caption, set by UpdateContent as "EVENT:ACTION", is the reply that is sent.
                // The answer replaces the caption, and the button stays disabled until a later
                // UpdateContent lists that action again.
                string reply = ClientRuntime.BusinessHelper.PrinterSetEvent(btnRetry.Text, lblPrinter.Text);
                btnRetry.Text = reply ;
                btnRetry.Enabled = false;
                txtBox.Text = "Request:" + "\r\n" + ClientRuntime.EspfClientProcessor.LastRequest + "\r\n\r\n" + "Answer:" + "\r\n" + ClientRuntime.EspfClientProcessor.LastAnswer;
            }
            catch (Exception)
            {
                MessageBox.Show("Cannot send request !", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
        private void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                // Same flow as Retry, for the CANCEL action.
                string reply = ClientRuntime.BusinessHelper.PrinterSetEvent(btnCancel.Text, lblPrinter.Text);
                btnCancel.Text = reply;
                btnCancel.Enabled = false;
                txtBox.Text = "Request:" + "\r\n" + ClientRuntime.EspfClientProcessor.LastRequest + "\r\n\r\n" + "Answer:" + "\r\n" + ClientRuntime.EspfClientProcessor.LastAnswer;
            }
            catch (Exception)
            {
                MessageBox.Show("Cannot send request !", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            try
            {
                // Same flow as Retry, for the OK action.
                string reply = ClientRuntime.BusinessHelper.PrinterSetEvent(btnOk.Text, lblPrinter.Text);
                btnOk.Text = reply;
                btnOk.Enabled = false;
                txtBox.Text = "Request:" + "\r\n" + ClientRuntime.EspfClientProcessor.LastRequest + "\r\n\r\n" + "Answer:" + "\r\n" + ClientRuntime.EspfClientProcessor.LastAnswer;
            }
            catch (Exception)
            {
                MessageBox.Show("Cannot send request !", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void UpdateColor()
        {
            // Read on every paint, so a colour change in BusinessHelper shows at this row's next
            // repaint.
            this.BackColor = ClientRuntime.BusinessHelper.BgColor;
            this.ForeColor  = ClientRuntime.BusinessHelper.FgColor;
        }

        private void PrinterLineState_Paint(object sender, PaintEventArgs e)
        {
            UpdateColor() ;
        }
        public void UpdateContent()
        {
            // Both queries run before anything on screen changes, so if either throws the row
            // keeps its previous content and the exception reaches the caller.
            string printerState = ClientRuntime.BusinessHelper.PrinterGetState(lblPrinter.Text);
            string printerEvent = ClientRuntime.BusinessHelper.PrinterGetEvent(lblPrinter.Text);
            lblStatus.Text = printerState;
            RaZButton();
            // The checks go in order, so a state containing both READY and ERROR shows green; an
            // empty state fails every Contains test and falls into the removed-line branch, which
            // keeps the previous image.
            if (printerState.Contains("READY"))
            {
                pixStatus.ImageLocation = "feu_vert.png";
            }
            else if (printerState.Contains("ERROR"))
            {
                pixStatus.ImageLocation = "feu_rouge.png";
            }
            else if (printerState.Contains("@") || printerState.Contains("PRINTER_NOT_SUPERVISED") || string.IsNullOrEmpty(printerState))
            {
                //alert user an removed line exist !
                if (notifyDeviceListChange != null)
                {
                    notifyDeviceListChange(this, e);
                }
            }
            else
            {
                pixStatus.ImageLocation = "feu_orange.png";
            }
            // The event has the form "NAME:ACTIONS". For example, "PAPER_OUT:OK,CANCEL" sets the
            // warning image and shows OK as "PAPER_OUT:OK" and Cancel as "PAPER_OUT:CANCEL", while
            // Retry stays hidden.
            if (!printerEvent.Contains("NONE"))
            {
                String[] result = printerEvent.Split(':');
                // Text with no colon or more than one leaves every action hidden and the state
                // image in place.
                if (result.Length == 2)
                {
                    // A pending event overrides the image chosen from the state.
                    pixStatus.ImageLocation = "attention.png";
                    foreach (String action in result[1].Split(','))
                    {
                        // Actions other than these three are ignored.
                        switch (action)
                        {
                            case "OK":
                                btnOk.Text = result[0] + ":" + action;
                                btnOk.Visible = true;
                                btnOk.Enabled = true;
                                break;
                            case "RETRY":
                                btnRetry.Text = result[0] + ":" + action;
                                btnRetry.Visible = true;
                                btnRetry.Enabled = true;
                                break;
                            case "CANCEL":
                                btnCancel.Text = result[0] + ":" + action;
                                btnCancel.Visible = true;
                                btnCancel.Enabled = true;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets all three actions so only those named by the current event come back.
        /// </summary>
        private void RaZButton()
        {
            btnOk.Visible = false;
            btnRetry.Visible = false;
            btnCancel.Visible = false;
            btnOk.Enabled = false;
            btnRetry.Enabled = false ;
            btnCancel.Enabled = false ;
        }

        private FlowLayoutPanel flowLayoutPanel1;

        #region Class Code
        protected override void Dispose(bool disposing)
        {
            // The child controls are disposed by the base call, and disposing btnRemove also frees
            // its bitmap through the handler set in the constructor.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.BackColor = System.Drawing.Color.Transparent ;
            this.flowLayoutPanel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(680, 150);
            this.flowLayoutPanel1.TabIndex = 0;
            // 
            // PrinterLineState
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ForeColor = System.Drawing.Color.Red ;
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "PrinterLineState";
            this.Size = new System.Drawing.Size(680, 150);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.PrinterLineState_Paint);
            this.ResumeLayout(false);
        }
        #endregion  
        #endregion // Class Code
    }
}
