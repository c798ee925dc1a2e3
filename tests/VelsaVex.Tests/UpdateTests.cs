/*
 * Checks the update path: Updater asks the update server script on Port which installers it
 * offers, the server lists the VelsaVexSetup files in the folder made by Installers, and the
 * registry Version is the installed one. Updates are started through the client's Flash player or
 * at start from the DoUpdate flag, and errors end up in message boxes gathered by
 * TestEnvironment.MessageBoxes or in the player's calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using AxShockwaveFlashObjects;
using Calvirel.VelsaVex.Client;
using Calvirel.VelsaVex.Model;
using Calvirel.VelsaVex.Updater;
using Microsoft.Win32;
using Xunit;

namespace Calvirel.VelsaVex.Tests
{
    public class UpdateTests
    {
        const int Port = 8732;
        const string Url = "http://127.0.0.1:8732/autoupdate/AutoUpdate.asp";

        /// <summary>
        /// Gives each test an empty installers folder, so no version offered by an earlier test is
        /// still served.
        /// </summary>
        static string Installers()
        {
            string folder = Path.Combine(TestEnvironment.Root, "installers");
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void UpdateIsNeededForANewerMinorVersionOrSmallChangeOnly()
        {
            using (RegistryKey key = TestEnvironment.ResetKey())
            {
                key.SetValue("Version", "1.2.3");
            }
            string folder = Installers();
            using (TestEnvironment.StartServer("update/server.py", Port, folder))
            {
                // Version 1.2.3 against nothing offered, then 1.2.9 and 1.3.0: a newer small
                // change or minor version is needed.
                Assert.False(new Updater.Updater(Url).IsUpdateNeeded);
                File.WriteAllText(Path.Combine(folder, "VelsaVexSetup-1.2.9.exe"), "");
                Assert.True(new Updater.Updater(Url).IsUpdateNeeded);
                File.WriteAllText(Path.Combine(folder, "VelsaVexSetup-1.3.0.exe"), "");
                Assert.True(new Updater.Updater(Url).IsUpdateNeeded);
                // A major version is a new full installer, which the patcher does not fetch.
                File.WriteAllText(Path.Combine(folder, "VelsaVexSetup-2.0.0.exe"), "");
                // 1.2.9 and 1.3.0 are still offered, yet the answer turns false, so the newest
                // offered version decides.
                Assert.False(new Updater.Updater(Url).IsUpdateNeeded);
            }
        }

        [Fact]
        public void ASmallChangeIsDownloadedAndInstalled()
        {
            using (RegistryKey key = TestEnvironment.ResetKey())
            {
                key.SetValue("Version", "1.0.0");
                key.SetValue("InstallPath", Path.Combine(TestEnvironment.Root, "Calvirel.VelsaVex.Client.exe"));
            }
            string folder = Installers();
            // The built installer is offered as 1.0.1, one small change above the installed 1.0.0.
            File.Copy(TestEnvironment.Stub("installer/bin/Debug/net48/VelsaVexSetup.exe"), Path.Combine(folder, "VelsaVexSetup-1.0.1.exe"));
            AxShockwaveFlash player;
            using (TestEnvironment.StartServer("update/server.py", Port, folder))
            using (TestEnvironment.MessageBoxes boxes = new TestEnvironment.MessageBoxes())
            using (MainForm form = ClientTests.Client(out player))
            {
                player.Type("DorneDor.Application.Update");
                // The update counts as done once the registry reads 1.0.1; on timeout the message
                // box texts are shown.
                Assert.True(DeviceTests.PumpUntil(() => new DorneDorRegistry().Version == "1.0.1"), string.Join("\n", boxes.Texts));
                // The download thread then quits with Application.ExitThread: take it here.
                Stopwatch after = Stopwatch.StartNew();
                DeviceTests.PumpUntil(() => after.ElapsedMilliseconds > 1000);
            }
        }

        [Fact]
        public void UpdateAtStartShowsItsErrorsInMessageBoxes()
        {
            string folder = Installers();
            // Offered by the server, but not a file it can send.
            Directory.CreateDirectory(Path.Combine(folder, "VelsaVexSetup-1.1.0.exe"));
            AxShockwaveFlash player;
            using (TestEnvironment.MessageBoxes boxes = new TestEnvironment.MessageBoxes())
            {
                // First with no server, then with one: each run starts the client with DoUpdate
                // set, which starts an update at start.
                foreach (bool serverUp in new[] { false, true })
                {
                    using (RegistryKey key = TestEnvironment.ResetKey())
                    {
                        key.SetValue("Version", "1.0.0");
                        key.SetValue("DoUpdate", 1);
                    }
                    // A null resource is allowed in using and is simply not disposed, so the first
                    // run has no server.
                    using (IDisposable server = serverUp ? TestEnvironment.StartServer("update/server.py", Port, folder) : null)
                    using (MainForm form = ClientTests.Client(out player))
                    {
                        // The client clears DoUpdate at start whether or not the update worked.
                        Assert.False(new DorneDorRegistry().DoUpdate);
                    }
                }
                System.Windows.Forms.Application.DoEvents();
                // Three boxes in all: the first is the unreachable server, the third the failed
                // download; the second is not checked.
                Assert.True(3 == boxes.Texts.Count, string.Join("\n", boxes.Texts));
                Assert.StartsWith("Cannot reach VelsaVex update server.", boxes.Texts[0]);
                Assert.Equal("Failed to download update.", boxes.Texts[2]);
            }
        }

        [Fact]
        public void DownloaderSavesTheInstallerInTheUpdateFolder()
        {
            string folder = Installers();
            File.WriteAllText(Path.Combine(folder, "VelsaVexSetup-1.1.0.exe"), "installer");
            // The update folder is deleted first, so the downloader must make it itself.
            string updates = Path.Combine(TestEnvironment.Root, "update");
            if (Directory.Exists(updates))
            {
                Directory.Delete(updates, true);
            }
            using (TestEnvironment.StartServer("update/server.py", Port, folder))
            {
                FileDownloader downloader = new FileDownloader("http://127.0.0.1:8732/files/VelsaVexSetup-1.1.0.exe", updates);
                // StartDownload runs on its own thread and Join waits for it to end.
                Thread download = new Thread(downloader.StartDownload);
                download.Start();
                download.Join();
                // The downloader ends its thread with Application.ExitThread, which Mono posts
                // as a quit to this thread's windows: take it before the next dialog does.
                System.Windows.Forms.Application.DoEvents();
                Assert.True(downloader.m_isDownloadSuccessful);
            }
            // The saved file must hold exactly what the server folder held.
            Assert.Equal("installer", File.ReadAllText(Path.Combine(updates, "VelsaVexSetup-1.1.0.exe")));
        }

        [Fact]
        public void UpdateWithTheServerDownShowsTheServersError()
        {
            using (RegistryKey key = TestEnvironment.ResetKey())
            {
                key.SetValue("Version", "1.0.0");
            }
            AxShockwaveFlash player;
            using (MainForm form = ClientTests.Client(out player))
            {
                player.Type("DorneDor.Application.Update");
                // Without a server the error is shown before Type returns, so the last call is
                // checked at once.
                Assert.StartsWith("Common.ShowError(Dornedor.Win.Warn.Generic, Cannot reach VelsaVex update server.", player.Calls[player.Calls.Length - 1]);
            }
        }
    }
}
