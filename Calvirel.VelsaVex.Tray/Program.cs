/*
 * Sets the trace level from the saved settings and the window styles, then runs the Tray form only
 * once per user.
 */
using System;
using System.Windows.Forms;
using Calvirel.VelsaVex.Util;

namespace Calvirel.VelsaVex.Tray
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Trace.TraceLevel = Properties.Settings.Default.LogLevel;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // If another instance already holds this user's lock file, this returns without
            // showing the form.
            SingleApplication.Run(new Tray());
        }
    }
}
