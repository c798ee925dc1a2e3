using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Calvirel.VelsaVex.Util
{
    /// <summary>
    /// Runs a program's main window once per user: the running instance keeps its process ID in
    /// a file of the user's own, since named mutexes are not shared between processes everywhere.
    /// </summary>
    public static class SingleApplication
    {
        public static void Run(Form form)
        {
            Process current = Process.GetCurrentProcess();
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Calvirel");
            Directory.CreateDirectory(folder);
            string pidFile = Path.Combine(folder, current.ProcessName + ".pid");

            if (IsRunning(pidFile, current))
            {
                Trace.Information("{0} already runs for this user", current.ProcessName);
                return;
            }
            File.WriteAllText(pidFile, current.Id.ToString());
            try
            {
                Application.Run(form);
            }
            finally
            {
                File.Delete(pidFile);
            }
        }

        private static bool IsRunning(string pidFile, Process current)
        {
            int pid;
            if (!File.Exists(pidFile) || !int.TryParse(File.ReadAllText(pidFile).Trim(), out pid) || pid == current.Id)
            {
                return false;
            }
            try
            {
                return Process.GetProcessById(pid).ProcessName == current.ProcessName;
            }
            catch (ArgumentException)
            {
                // No process has that ID any more.
                return false;
            }
        }
    }
}
