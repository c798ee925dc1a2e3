// Stand-in for the product's installer, which cannot be had here. It copies nothing; it records,
// where the program reads them, what the installer would: the client's full path (InstallPath)
// and the version it installs (Version). The version is the one in its file name
// (VelsaVexSetup-1.1.0.exe installs 1.1.0; 1.0.0 when the name has none).
//
// Usage: mono VelsaVexSetup.exe [CLIENT_EXE]   (without it, the recorded InstallPath is kept)
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Win32;

static class Setup
{
    static int Main(string[] args)
    {
        Match version = Regex.Match(Path.GetFileName(Assembly.GetEntryAssembly().Location), @"-(\d+\.\d+\.\d+)\.exe$", RegexOptions.IgnoreCase);
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Calvirel\VelsaVex"))
        {
            if (args.Length > 0)
            {
                key.SetValue("InstallPath", Path.GetFullPath(args[0]));
            }
            if (key.GetValue("InstallPath") == null)
            {
                Console.Error.WriteLine("usage: VelsaVexSetup.exe CLIENT_EXE");
                return 1;
            }
            key.SetValue("Version", version.Success ? version.Groups[1].Value : "1.0.0");
            Console.WriteLine("Installed VelsaVex {0} at {1}", key.GetValue("Version"), key.GetValue("InstallPath"));
        }
        return 0;
    }
}
