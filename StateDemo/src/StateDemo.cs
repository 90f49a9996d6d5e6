/*
 * Declares StateDemo's designer controls and two public timers: MyTimer refreshes every row each
 * second, MyTimer2 rebuilds pending lists.
 */
using System.Windows.Forms;

namespace StateDemo
{
    public partial class StateDemo : UserControl
    {
        private System.ComponentModel.IContainer components;
        private FlowLayoutPanel flowLayoutPanel1;
        private Label label1;
        private ComboBox comboBox1;
        public Timer MyTimer;
        public Timer MyTimer2 ;
    }
}
