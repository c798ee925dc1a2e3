/*
 * Checks that a running Tray starts the program at the registry's InstallPath when a toy arrives,
 * and writes a trace line naming the path when that program is missing. Trace output is gathered
 * by Lines so failures show it.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Calvirel.VelsaVex.Tests
{
    public class TrayTests
    {
        class Lines : TraceListener
        {
            public string Text = "";
            public override void Write(string message) { Text += message; }
            public override void WriteLine(string message) { Text += message + "\n"; }
        }

        [Fact]
        public void ToyArrivalStartsTheInstalledClientOrReportsItMissing()
        {
            // The toy starts unplugged so that the tray sees its arrival.
            TestEnvironment.PlugIn(false);
            string marker = Path.Combine(TestEnvironment.Root, "client.ran");
            using (RegistryKey key = TestEnvironment.ResetKey())
            {
                // The program made by TestEnvironment.Program creates marker when run, which is
                // how the test sees that it started.
                key.SetValue("InstallPath", TestEnvironment.Program("client.sh", marker));
            }
            Lines trace = new Lines();
            System.Diagnostics.Trace.Listeners.Add(trace);
            try
            {
                using (Tray.Tray tray = new Tray.Tray())
                {
                    string toy = TestEnvironment.PlugIn(true);
                    Assert.True(DeviceTests.PumpUntil(() => File.Exists(marker)), "not started: " + trace.Text);

                    Directory.Delete(toy);
                    string missing = Path.Combine(TestEnvironment.Root, "missing", "Calvirel.VelsaVex.Client.exe");
                    using (RegistryKey key = TestEnvironment.ResetKey())
                    {
                        key.SetValue("InstallPath", missing);
                    }
                    Stopwatch unplugged = Stopwatch.StartNew();
                    // Pumps for over 600 ms with the toy removed before plugging it back in; the
                    // result of PumpUntil is not needed here.
                    DeviceTests.PumpUntil(() => unplugged.ElapsedMilliseconds > 600);
                    Directory.CreateDirectory(toy);
                    Assert.True(DeviceTests.PumpUntil(() => trace.Text.Contains("Fail to locate " + missing)), "not reported: " + trace.Text);
                }
            }
            finally
            {
                // Removing the listener keeps it from gathering trace output of later tests.
                System.Diagnostics.Trace.Listeners.Remove(trace);
            }
        }
    }
}
