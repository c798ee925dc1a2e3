using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace Calvirel.VelsaVex.Tests
{
    /// <summary>
    /// The tests' folder (test.runsettings points the registry and the user's folders at it).
    /// </summary>
    static class TestEnvironment
    {
        public const string KeyPath = @"Software\Calvirel\VelsaVex";
        public static readonly string Root = "/tmp/velsavex-tests";

        public const string ToyName = @"USBSTOR#Disk&Ven_Calvirel&Prod_VelsaVex#TOY1&0";
        public static readonly string Toys = Path.Combine(Root, "toys");

        static TestEnvironment()
        {
            Environment.SetEnvironmentVariable("VELSAVEX_TOY_DIR", Toys);
            foreach (TraceListener listener in Debug.Listeners)
            {
                DefaultTraceListener defaultListener = listener as DefaultTraceListener;
                if (defaultListener != null)
                {
                    defaultListener.AssertUiEnabled = false;
                }
            }
        }

        /// <summary>Unplugs every drive; with toy, plugs the toy in and returns its folder.</summary>
        public static string PlugIn(bool toy)
        {
            if (Directory.Exists(Toys))
            {
                Directory.Delete(Toys, true);
            }
            Directory.CreateDirectory(Toys);
            return toy ? Directory.CreateDirectory(Path.Combine(Toys, ToyName)).FullName : null;
        }

        /// <summary>Empties the program's registry key.</summary>
        public static RegistryKey ResetKey()
        {
            Registry.CurrentUser.DeleteSubKeyTree(KeyPath, false);
            return Registry.CurrentUser.CreateSubKey(KeyPath);
        }
    }
}
