/*
 * Starts the Windows Forms client. Main first hooks two global exception handlers, then sets the
 * trace level from settings, builds one MainForm and passes it to SingleApplication.Run. Both
 * handlers read the static client field. Each logs the failure, raises a debug assertion and
 * reports a generic unexpected-error message through the form. If no form exists yet, or showing
 * the error through it throws, they fall back to a plain message box.
 */
using System;
using System.Windows.Forms;
using Calvirel.VelsaVex.Client.Properties;
using Calvirel.VelsaVex.Util;

namespace Calvirel.VelsaVex.Client
{
    //All support applications must be declared here
    public enum ApplicationType
    {
        BROWSER,
        WMPLAYER,
        ADOBEREADER
    }

    static class Program
    {
        /// <summary>
        /// Stays null until the MainForm constructor returns, so an exception raised before that is
        /// reported by message box alone.
        /// </summary>
        private static MainForm client;

        [STAThread]
        static void Main()
        {
            // Registered first so that failures while reading settings or constructing the form
            // are still logged.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
            
            Trace.TraceLevel = Properties.Settings.Default.LogLevel;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            client = new MainForm();
            SingleApplication.Run(client);
        }

        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            Trace.Error("Unexpected Application Thread Exception in Client.exe", e.Exception);
            System.Diagnostics.Debug.Fail(e.Exception.ToString());

            if (client != null)
            {
                // ShowError may itself throw once the application is already failing; the catch
                // logs that second error and still shows the message.
                try
                {
                    client.ShowError(ErrorCode.WIN_ERROR_UNEXPECT, Resources.ERROR_UNEXPECTED);
                }
                catch (Exception error)
                {
                    Trace.Error("Failed to show unexpected error", error);
                    MessageBox.Show(Resources.ERROR_UNEXPECTED, "VelsaVex");
                }
            }
            else
            {
                MessageBox.Show(Resources.ERROR_UNEXPECTED, "VelsaVex");
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Trace.Error("Unexpected Domain Exception in Client.exe", e.ExceptionObject);
            System.Diagnostics.Debug.Fail(e.ExceptionObject.ToString());

            if (client != null)
            {
                try
                {
                    client.ShowError(ErrorCode.WIN_ERROR_UNEXPECT, Resources.ERROR_UNEXPECTED);
                }
                catch (Exception error)
                {
                    Trace.Error("Failed to show unexpected error", error);
                    MessageBox.Show(Resources.ERROR_UNEXPECTED, "VelsaVex");
                }
            }
            else
            {
                MessageBox.Show(Resources.ERROR_UNEXPECTED, "VelsaVex");
            }
        }
    }
}
