using System;
using System.Windows.Forms;
using ParametersControl;

namespace StateDemo
{
    static class Program
    {
        /// <summary>
        /// Reads the connection settings from parameters.xml, shows StateDemo in a window and starts
        /// its refresh timers.
        /// </summary>
        [STAThread]
        static void Main()
        {
            ClientRuntime.BusinessHelper.IP = Parameters.Get("IP");
            ClientRuntime.BusinessHelper.Port = Parameters.Get("Port");
            ClientRuntime.BusinessHelper.CommType = Parameters.Get("CommType");

            StateDemo stateDemo = new StateDemo();
            Form form = new Form();
            form.Text = "StateDemo";
            form.ClientSize = stateDemo.Size;
            form.Controls.Add(stateDemo);
            stateDemo.MyTimer.Start();
            stateDemo.MyTimer2.Start();
            Application.Run(form);
        }
    }
}
