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

        static TestEnvironment()
        {
            foreach (TraceListener listener in Debug.Listeners)
            {
                DefaultTraceListener defaultListener = listener as DefaultTraceListener;
                if (defaultListener != null)
                {
                    defaultListener.AssertUiEnabled = false;
                }
            }
        }

        /// <summary>Empties the program's registry key.</summary>
        public static RegistryKey ResetKey()
        {
            Registry.CurrentUser.DeleteSubKeyTree(KeyPath, false);
            return Registry.CurrentUser.CreateSubKey(KeyPath);
        }
    }
}
