using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace StateDemo
{
    partial class StateDemo
    {
        private PrinterLineState[] lines;
        private TextBox TxtbxRequest;
        private FlowLayoutPanel flp2;
        private Button btnRefresh;
        private Button btnNew;
        private int recomposeUI;
        #region Class constructors
        public StateDemo()
        {
            InitializeComponent();
            recomposeUI = 0;
            //In order to show test possibilities we will create the states objects via the code.
            flp2 = new FlowLayoutPanel();
            flp2.FlowDirection = FlowDirection.LeftToRight;
            flp2.Width = 700;
            flp2.Height = 70;
            btnRefresh = new Button();
            btnRefresh.BackgroundImage = new Bitmap("refresh.png");
            btnRefresh.BackgroundImageLayout = ImageLayout.Zoom;
            btnRefresh.FlatStyle = FlatStyle.Flat;
            btnRefresh.Height = 50;
            btnRefresh.Width = 50;
            btnRefresh.ForeColor = ClientRuntime.BusinessHelper.BgColor ;
            btnRefresh.Click += new EventHandler(btnRefresh_Click);
            flp2.Controls.Add(btnRefresh);
            btnNew = new Button();
            btnNew.BackgroundImage = new Bitmap("plus.png");
            btnNew.BackgroundImageLayout = ImageLayout.Zoom;
            btnNew.FlatStyle = FlatStyle.Flat;
            btnNew.ForeColor = ClientRuntime.BusinessHelper.BgColor;
            btnNew.Height = 50;
            btnNew.Width = 50;
            btnNew.Click += new EventHandler(btnNew_Click);
            flp2.Controls.Add(btnNew);

            label1.Text = "Driver:" ;
            comboBox1.BackColor = ClientRuntime.BusinessHelper.BgColor ;
            comboBox1.ForeColor = ClientRuntime.BusinessHelper.FgColor;

            TxtbxRequest = new TextBox();
            TxtbxRequest.Multiline = true;
            TxtbxRequest.Height = 150;
            TxtbxRequest.Width = 680;
            TxtbxRequest.BackColor = ClientRuntime.BusinessHelper.BgColor;
            TxtbxRequest.ForeColor = ClientRuntime.BusinessHelper.FgColor;

            ComposeFlowLayout();
            MyTimer = new Timer();
            MyTimer.Interval = 1000;
            MyTimer.Tick += new EventHandler(MyTimer_Tick);
            MyTimer2 = new Timer();
            MyTimer2.Interval = 5000;
            MyTimer2.Tick += new EventHandler(MyTimer2_Tick);
        }

        private void MyTimer2_Tick(object sender, EventArgs e)
        {
            if(recomposeUI > 0)
            {
                ComposeFlowLayout();
                recomposeUI--;
            }
        }
        private void btnNew_Click(object sender, EventArgs e)
        {
            AddDeviceUI adUI = new AddDeviceUI();
            adUI.ShowDialog();
            if (!string.IsNullOrEmpty(adUI.DeviceName))
            {
                try
                {
                    ClientRuntime.BusinessHelper.AddRemoveDevice(adUI.DeviceName, true);
                    TxtbxRequest.Text = "Request:" + "\r\n" + ClientRuntime.EspfClientProcessor.LastRequest + "\r\n\r\n" + "Answer:" + "\r\n" + ClientRuntime.EspfClientProcessor.LastAnswer;
                    //try to release CPU for server process 
                    recomposeUI = 2 ;
                }
                catch (Exception)
                {
                    MessageBox.Show("Cannot send request !", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            adUI.Dispose();
        }
    
        #endregion // Class constructors

        #region Class methods
        private void ComposeFlowLayout()
        {
            try
            {
                flowLayoutPanel1.Controls.Clear();
                // The rows taken off the panel are disposed, with their handles and images.
                if (lines != null)
                {
                    foreach (var line in lines)
                    {
                        if (line != null)
                        {
                            line.Dispose();
                        }
                    }
                }
                lines = null ;
                // The refresh and add buttons come first, so they stay even when building the rows fails.
                flowLayoutPanel1.Controls.Add(flp2);
                flowLayoutPanel1.BackColor = ClientRuntime.BusinessHelper.BgColor;
                string[] result = ClientRuntime.BusinessHelper.GetSupervisedPrinter(ClientRuntime.BusinessHelper.Model,"0");
                if (result != null)
                {
                    lines = new PrinterLineState[result.Length];
                    for (int i = 0; i < result.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(result[i]))
                        {
                            lines[i] = new PrinterLineState(result[i],  ref TxtbxRequest);
                            lines[i].notifyDeviceListChange += new PrinterLineState.DeviceListChangeHandler(OnDeviceListChange);
                        }
                    }
                }
                if (lines != null)
                {
                    flowLayoutPanel1.Controls.AddRange(lines);
                }
                flowLayoutPanel1.Controls.Add(TxtbxRequest);
            }
            catch (Exception ex)
            {
                // The failure shows in the text box, below the rows built so far.
                TxtbxRequest.Text = "Error:" + "\r\n" + ex.Message;
                flowLayoutPanel1.Controls.Add(TxtbxRequest);
            }
        }
        #endregion // Class methods

        private void OnDeviceListChange(PrinterLineState pls, EventArgs e)
        {
            if (recomposeUI == 0)
            {
                recomposeUI = 2 ;
            }
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            ComposeFlowLayout();
        }

        private void MyTimer_Tick(object sender, EventArgs e)
        {
            if (lines != null)
            {
                try
                {
                    foreach (var line in lines)
                    {
                        if (line != null)
                        {
                            line.UpdateContent();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The service may be stopped for a while: the rows keep their last state
                    // and the refresh goes on at the next tick.
                    TxtbxRequest.Text = "Error:" + "\r\n" + ex.Message;
                }
            }
        }

        private void StateDemo_Paint(object sender, PaintEventArgs e)
        {
            this.ForeColor = ClientRuntime.BusinessHelper.FgColor;
            this.BackColor = ClientRuntime.BusinessHelper.BgColor;

            flowLayoutPanel1.BackColor = ClientRuntime.BusinessHelper.BgColor;
            TxtbxRequest.BackColor = ClientRuntime.BusinessHelper.BgColor;
            TxtbxRequest.ForeColor = ClientRuntime.BusinessHelper.FgColor;

            btnRefresh.ForeColor = ClientRuntime.BusinessHelper.BgColor;
            btnNew.ForeColor = ClientRuntime.BusinessHelper.BgColor ;
            
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            ClientRuntime.BusinessHelper.Model = comboBox1.Text ;
        }

        private void label1_Click(object sender, EventArgs e)
        {

        }

        private void StateDemo_Load(object sender, EventArgs e)
        {
            FileInfo fInfo = new FileInfo("printerlist.txt");
            if (fInfo.Exists == true)
            {
                List<string> list = new List<string>();
                StreamReader rdFile = new StreamReader(fInfo.FullName);
                while (rdFile.EndOfStream == false)
                {
                    list.Add(rdFile.ReadLine());
                }
                rdFile.Close();
                comboBox1.Items.Clear();
                comboBox1.Items.AddRange(list.ToArray());
                comboBox1.SelectedItem = ClientRuntime.BusinessHelper.Model ;
            }
        }

        #region Class Code
        protected override void Dispose(bool disposing)
        {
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
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel() ;
            this.label1 = new System.Windows.Forms.Label() ;
            this.comboBox1 = new System.Windows.Forms.ComboBox() ;
            this.SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 34);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(700, 507);
            this.flowLayoutPanel1.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(8, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(52, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Driver:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.label1.Click += new System.EventHandler(this.label1_Click);
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(70, 6);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(247, 22);
            this.comboBox1.TabIndex = 2;
            this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
            // 
            // StateDemo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "StateDemo";
            this.Size = new System.Drawing.Size(700, 538);
            this.Load += new System.EventHandler(this.StateDemo_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.StateDemo_Paint);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #endregion // Class
    }
}
