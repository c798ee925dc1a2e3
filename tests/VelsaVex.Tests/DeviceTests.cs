/*
 * Checks that DorneDorDeviceFactory finds only toy drives, that a found device keeps its hash and
 * best friend flag as files in the toy's folder, and that a window registered through Util.Windows
 * hears toys arrive and leave. Toys are plugged in and out by creating and deleting folders
 * through TestEnvironment.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Calvirel.VelsaVex.Model;
using Calvirel.VelsaVex.Util;
using Xunit;

namespace Calvirel.VelsaVex.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void FactoryFindsTheToyAndNotOtherDrives()
        {
            TestEnvironment.PlugIn(false);
            // Directory.Delete without recursion only succeeds on an empty folder, so
            // PlugIn(false) must leave Toys empty; Load is then checked to return nothing, not
            // fail, when the folder is gone.
            Directory.Delete(TestEnvironment.Toys);
            Assert.Empty(DorneDorDeviceFactory.Load());
            TestEnvironment.PlugIn(false);
            Assert.Empty(DorneDorDeviceFactory.Load());
            // A USB storage entry from another vendor and product must not be taken for a toy.
            Directory.CreateDirectory(Path.Combine(TestEnvironment.Toys, @"USBSTOR#Disk&Ven_Other&Prod_Stick#X9&0"));
            Assert.Empty(DorneDorDeviceFactory.Load());

            string toy = Path.Combine(TestEnvironment.Toys, TestEnvironment.ToyName);
            Directory.CreateDirectory(toy);
            IBGirlsDevice[] devices = DorneDorDeviceFactory.Load();
            Assert.Single(devices);
            // LogicalDrive ends in a separator; both sides go through GetFullPath so the separator
            // style does not matter.
            Assert.Equal(Path.GetFullPath(toy + "/"), Path.GetFullPath(devices[0].GetDevice().LogicalDrive));

            // A drive whose path is longer than the first buffer the mount points are asked into.
            string deep = Path.Combine(TestEnvironment.Root, new string('d', 200), new string('d', 200),
                new string('d', 200), new string('d', 200), new string('d', 200), TestEnvironment.ToyName);
            // Load follows VELSAVEX_TOY_DIR, so pointing it at the deep folder's parent makes that
            // toy the only one; the finally block points it back at Toys for the other tests.
            Environment.SetEnvironmentVariable("VELSAVEX_TOY_DIR", Path.GetDirectoryName(deep));
            try
            {
                Directory.CreateDirectory(deep);
                // Here the path is compared without normalising, so the whole long path must come
                // back intact.
                Assert.Equal(deep + "/", DorneDorDeviceFactory.Load()[0].GetDevice().LogicalDrive);
            }
            finally
            {
                Environment.SetEnvironmentVariable("VELSAVEX_TOY_DIR", TestEnvironment.Toys);
            }
        }

        [Fact]
        public void ToyKeepsTheHashAndTheBestFriendFlag()
        {
            string toy = TestEnvironment.PlugIn(true);
            IBGirlsDevice device = DorneDorDeviceFactory.Load()[0];
            Assert.False(device.IsRegistered);
            Assert.Empty(device.HashCode);

            byte[] hash = Crypto.SHA1Hash("CODEONE");
            device.WriteHashCode(hash);
            Assert.True(File.Exists(Path.Combine(toy, "regcode.dat")));
            Assert.True(device.IsRegistered);
            // A fresh Load reads the hash back, so it was kept in regcode.dat and not only in the
            // object.
            Assert.Equal(hash, DorneDorDeviceFactory.Load()[0].HashCode);

            Assert.False(device.IsNewBestFriendExist);
            device.SetBestFriend();
            Assert.True(File.Exists(Path.Combine(toy, "bestfriend.dat")));
            Assert.True(device.IsNewBestFriendExist);
            device.ResetBestFriend();
            Assert.False(device.IsNewBestFriendExist);
        }

        class Listener : Form
        {
            public string Last;

            protected override void WndProc(ref Message m)
            {
                // Only device-change messages about USB devices set Last; every message still
                // reaches base.WndProc.
                if (m.Msg == 0x0219)
                {
                    MessageHelper wm = new MessageHelper(m);
                    if (wm.IsUsbDeviceType)
                    {
                        Last = wm.IsArrivalMessage ? "arrival" : wm.IsRemovalMessage ? "removal" : "other";
                    }
                }
                base.WndProc(ref m);
            }
        }

        internal static bool PumpUntil(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Pumps messages every 20 ms for up to 10 seconds so notifications reach the window;
            // done is checked once more at the end so a late success still counts.
            while (!done() && watch.ElapsedMilliseconds < 10000)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return done();
        }

        [Fact]
        public void RegisteredWindowHearsToysComeAndGo()
        {
            TestEnvironment.PlugIn(false);
            using (Listener window = new Listener())
            {
                Util.Windows.RegisterWindowsForUsbDeviceNotification(window);
                string toy = TestEnvironment.PlugIn(true);
                Assert.True(PumpUntil(() => window.Last == "arrival"));
                Directory.Delete(toy);
                Assert.True(PumpUntil(() => window.Last == "removal"));
            }
        }
    }
}
