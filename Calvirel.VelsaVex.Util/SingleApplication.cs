using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Calvirel.VelsaVex.Util
{
    /// <summary>
    /// Runs a program's main window once per user: the running instance holds a lock on a file of
    /// the user's own, which the system releases when the process ends. Named mutexes are not
    /// shared between processes everywhere.
    /// </summary>
    public static class SingleApplication
    {
        public static void Run(Form form)
        {
            string name = Process.GetCurrentProcess().ProcessName;
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Calvirel");
            Directory.CreateDirectory(folder);

            using (FileStream lockFile = new FileStream(Path.Combine(folder, name + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                try
                {
                    lockFile.Lock(0, 1);
                }
                catch (IOException)
                {
                    Trace.Information("{0} already runs for this user", name);
                    return;
                }
                Application.Run(form);
            }
        }
    }
}
