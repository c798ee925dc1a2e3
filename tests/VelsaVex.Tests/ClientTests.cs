/*
 * Drives the client's main window by typing movie actions into its player control and asserting on
 * the calls the form sends back. Each test prepares the registry, a plugged-in toy directory or
 * App Paths keys through TestEnvironment and the registry first, and only then creates the form.
 * The form's behaviour follows that state. Tests that change form state over time wait for it with
 * DeviceTests.PumpUntil. Tests that depend on the network accept either the online or the offline
 * outcome.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using AxShockwaveFlashObjects;
using Calvirel.VelsaVex.Client;
using Calvirel.VelsaVex.Model;
using Calvirel.VelsaVex.Util;
using Microsoft.Win32;
using Xunit;
using Cursor = System.Windows.Forms.Cursor;

namespace Calvirel.VelsaVex.Tests
{
    /// <summary>
    /// Drives the client's window through the Flash stand-in, as the movie would.
    /// </summary>
    public class ClientTests
    {
        const string CodeError = "Common.ShowError(Dornedor.Win.Err.Generic, The Registration Code you entered is not valid";

        internal static MainForm Client(out AxShockwaveFlash player)
        {
            // The environment is entered before MainForm is created, so the form starts from the
            // test's registry and toy state.
            TestEnvironment.EnterAsProgram();
            MainForm form = new MainForm();
            // The player is expected to be the form's first control.
            player = (AxShockwaveFlash)form.Controls[0];
            return form;
        }

        static string Last(AxShockwaveFlash player)
        {
            // Throws IndexOutOfRangeException when no call has been made yet.
            return player.Calls[player.Calls.Length - 1];
        }

        /// <summary>An owner registered on this machine, with the hash on the toy when there is one.</summary>
        internal static void RegisterOwner(string code, string screenName, string toy)
        {
            new DorneDorRegistry().AddUser(code, screenName);
            if (toy != null)
            {
                // Writes the same SHA-1 bytes as DorneDorUser.GetHashedCode, so the toy looks
                // owned by this code.
                File.WriteAllBytes(Path.Combine(toy, "regcode.dat"), Crypto.SHA1Hash(code));
            }
        }

        static string[] StartScreen()
        {
            AxShockwaveFlash player;
            using (MainForm form = Client(out player))
            {
                // Showing the form is what produces the first screen; the calls are read before
                // the form is disposed.
                form.Show();
                return player.Calls;
            }
        }

        [Fact]
        public void FirstScreenFollowsOwnersAndTheAttachedToy()
        {
            TestEnvironment.ResetKey().Close();
            string toy = TestEnvironment.PlugIn(true);
            // A toy is attached but no owner is registered, so the first screen is the welcome
            // screen.
            Assert.Contains("Common.GoToScreen(WelcomeScreen, false)", StartScreen());

            RegisterOwner("CODEONE", "ownerone", toy);
            // The registered owner's hash matches the toy's, so the first screen is the main
            // screen.
            Assert.Contains("Common.GoToScreen(MainScreen, false)", StartScreen());

            // WriteAllBytes overwrites regcode.dat with CODETWO's hash. The key is then reset and
            // only CODEONE is registered, so the toy now holds a code unknown on this machine.
            RegisterOwner("CODETWO", "friendtwo", toy);
            TestEnvironment.ResetKey().Close();
            RegisterOwner("CODEONE", "ownerone", null);
            string[] calls = StartScreen();
            // Which outcome is expected depends on whether this machine is online when the test
            // runs.
            if (Util.Windows.IsConnectedToInternet())
            {
                Assert.Contains("Common.GoToScreen(BestFriendScreen, true)", calls);
            }
            else
            {
                Assert.Contains(calls, c => c.StartsWith("Common.ShowError(Dornedor.Win.Err.Generic, You must be connected"));
            }
        }

        [Fact]
        public void SecondStartOpensNoSecondWindow()
        {
            TestEnvironment.ResetKey().Close();
            string client = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Calvirel.VelsaVex.Client.exe");
            using (System.Diagnostics.Process first = System.Diagnostics.Process.Start("mono", "\"" + client + "\""))
            {
                try
                {
                    // The first process is given time to start up before the second one is
                    // launched.
                    System.Threading.Thread.Sleep(4000);
                    using (System.Diagnostics.Process second = System.Diagnostics.Process.Start("mono", "\"" + client + "\""))
                    {
                        // The second instance must exit on its own within 20 seconds, while the
                        // first keeps running.
                        Assert.True(second.WaitForExit(20000));
                    }
                    Assert.False(first.HasExited);
                }
                finally
                {
                    // The first instance is killed in every case so it does not outlive the test.
                    first.Kill();
                }
            }
        }

        [Fact]
        public void WelcomeFlowFollowsTheToy()
        {
            TestEnvironment.PlugIn(false);
            AxShockwaveFlash player;
            using (MainForm form = Client(out player))
            {
                player.Type("DorneDor.Screen.Welcome.Open");
                // With no toy plugged in, opening the welcome screen asks for the device to be
                // attached.
                Assert.Equal("Common.GoToScreen(AttachDeviceScreen, true)", Last(player));

                string toy = TestEnvironment.PlugIn(true);
                Assert.True(DeviceTests.PumpUntil(() => Last(player) == "Common.GoToScreen(EnableNext, true)"));
                // Deleting the directory returned by PlugIn counts as unplugging the toy, which
                // must disable the Next button again.
                Directory.Delete(toy);
                Assert.True(DeviceTests.PumpUntil(() => Last(player) == "Device.DisableNextButton()"));

                player.Type("DorneDor.Screen.Device.Connected");
                Assert.Equal("Common.GoToScreen(UserTypeScreen, true)", Last(player));

                TestEnvironment.PlugIn(true);
                player.Type("DorneDor.Screen.Welcome.Open");
                // With the toy present when the welcome screen opens, Next is enabled at once
                // without waiting for a device notice.
                Assert.Equal("Common.GoToScreen(EnableNext, true)", Last(player));
                player.Type("DorneDor.Screen.Welcome.Next");
                Assert.Equal("Common.GoToScreen(UserTypeScreen, true)", Last(player));
            }
        }

        [Fact]
        public void MainScreenGreetsANewBestFriendOnce()
        {
            string toy = TestEnvironment.PlugIn(true);
            // An empty bestfriend.dat on the toy marks a new best friend to greet.
            File.WriteAllBytes(Path.Combine(toy, "bestfriend.dat"), new byte[0]);
            AxShockwaveFlash player;
            using (MainForm form = Client(out player))
            {
                player.Type("DorneDor.Screen.Main.Open");
                player.Type("DorneDor.Screen.Main.Open");
                // Opening the main screen twice greets only once, because the marker file is
                // deleted after the first greeting; the main screen is still shown both times.
                Assert.Equal(1, player.Calls.Count(c => c == "Main.GreetingBestFriend()"));
                Assert.Equal(2, player.Calls.Count(c => c == "Common.GoToScreen(MainScreen, false)"));
                Assert.False(File.Exists(Path.Combine(toy, "bestfriend.dat")));
            }
        }

        [Fact]
        public void FriendScreenAsksForTheFriendsToyOrTheNetwork()
        {
            TestEnvironment.PlugIn(false);
            AxShockwaveFlash player;
            using (MainForm form = Client(out player))
            {
                player.Type("DorneDor.Screen.Friend.Open");
                Assert.Equal("Common.GoToScreen(AttachFriendDeviceScreen, true)", Last(player));

                TestEnvironment.PlugIn(true);
                player.Type("DorneDor.Screen.Friend.Open");
                // With the toy attached, the result depends on the network. Offline, the error is
                // followed by a return to the main screen.
                if (Util.Windows.IsConnectedToInternet())
                {
                    Assert.Equal("Common.GoToScreen(BestFriendScreen, true)", Last(player));
                }
                else
                {
                    Assert.Contains(player.Calls, c => c.StartsWith("Common.ShowError(Dornedor.Win.Err.Generic, You must be connected"));
                    Assert.Equal("Common.GoToScreen(MainScreen, false)", Last(player));
                }
            }
        }

        [Theory]
        [InlineData("DorneDor.Screen.Main.LaunchWMP", "wmplayer.exe", "Please install Windows Media Player")]
        [InlineData("DorneDor.Screen.Options.LaunchArcobat", "AcroRd32.exe", "Please install Adobe Reader")]
        public void ProgramsStartFromAppPaths(string action, string program, string error)
        {
            string key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + program;
            // Passing false means a missing key raises no error, so the first action always finds
            // no registered program.
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
            AxShockwaveFlash player;
            using (MainForm form = Client(out player))
            {
                player.Type(action);
                Assert.Contains(player.Calls, c => c.StartsWith("Common.ShowError(Dornedor.Win.Err.Generic, " + error));

                string marker = Path.Combine(TestEnvironment.Root, program + ".ran");
                using (RegistryKey appKey = Registry.LocalMachine.CreateSubKey(key))
                {
                    // The key's default value names the program that the client should start. Once
                    // started, that program creates the marker file, which shows it was launched.
                    appKey.SetValue("", TestEnvironment.Program(program, marker));
                }
                player.Type(action);
                Assert.True(DeviceTests.PumpUntil(() => File.Exists(marker)));
            }
        }

        [Fact]
        public void OptionsOpenAndCloseAndUnknownActionsAreReported()
        {
            AxShockwaveFlash player;
            using (MainForm form = Client(out player))
            {
                player.Type("DorneDor.Screen.Options.Open");
                Assert.Equal("Options.OpenOptionsScreen()", Last(player));
                player.Type("DorneDor.Screen.Options.Close");
                Assert.Equal("Options.CloseOptionsScreen()", Last(player));
                player.Type("DorneDor.Screen.NoSuchAction");
                // Any action the form does not know is reported as an unexpected error rather than
                // being ignored.
                Assert.StartsWith("Common.ShowError(Dornedor.Win.Err.Unexpected, ", Last(player));
            }
        }

        [Fact]
        public void WindowHelpAndAboutActions()
        {
            AxShockwaveFlash player;
            using (MainForm form = Client(out player))
            {
                form.Show();
                // The cursor is placed 40 x 30 inside the form's corner. After five steps of 20 x
                // 16, the cursor has moved 100 x 80, and the form must keep the same 40 x 30
                // offset from it.
                Size grab = new Size(40, 30);
                Point start = form.Location + grab;
                Cursor.Position = start;
                player.Type("BGrils.Application.BeginClickMove");
                for (int step = 1; step <= 5; step++)
                {
                    Cursor.Position = start + new Size(20 * step, 16 * step);
                    Stopwatch pause = Stopwatch.StartNew();
                    DeviceTests.PumpUntil(() => pause.ElapsedMilliseconds > 100);
                }
                Assert.True(DeviceTests.PumpUntil(() => form.Location == Cursor.Position - grab), "at " + form.Location);
                player.Type("BGrils.Application.EndClickMove");
                Point dropped = form.Location;
                // After EndClickMove, moving the cursor another 50 x 50 must leave the form where
                // it was dropped.
                Cursor.Position += new Size(50, 50);
                Stopwatch after = Stopwatch.StartNew();
                DeviceTests.PumpUntil(() => after.ElapsedMilliseconds > 300);
                Assert.Equal(dropped, form.Location);

                player.Type("DorneDor.Application.Help");
                Assert.Equal("Application.OpenHelpScreen()", Last(player));

                string about = null;
                // The timer ticks on this thread's message loop. That lets it find the About
                // window, record its title and close it, even while player.Type has not yet
                // returned.
                System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer();
                closer.Interval = 200;
                closer.Tick += delegate
                {
                    foreach (System.Windows.Forms.Form open in System.Windows.Forms.Application.OpenForms)
                    {
                        if (open is AboutForm)
                        {
                            about = open.Text;
                            open.Close();
                            return;
                        }
                    }
                };
                closer.Start();
                player.Type("DorneDor.Screen.Options.About");
                closer.Dispose();
                Assert.StartsWith("About ", about);
            }
        }

        [Theory]
        [InlineData("DorneDor.Screen.UserType.SubmitNew", "ABCDE")]
        [InlineData("DorneDor.Screen.UserType.SubmitOld", "ABCDE")]
        [InlineData("DorneDor.Screen.UserType.SubmitNew", "ABCD")]
        public void MistypedRegistrationCodeIsRefused(string action, string lastPart)
        {
            AxShockwaveFlash player;
            using (MainForm form = Client(out player))
            {
                // Fills every registration field with valid-looking values, so only the four code
                // parts decide whether the code is refused.
                foreach (string line in new[] { "Registration.GetRegCode1=ABCDE", "Registration.GetRegCode2=12345",
                    "Registration.GetRegCode3=FGHIJ", "Registration.GetRegCode4=" + lastPart,
                    "Registration.GetScreenName=ownerone", "Registration.GetPassword=secret1",
                    "Registration.GetConfirmPwd=secret1", "Registration.GetAnswer=blue",
                    "Registration.GetQuestion=1", "Registration.GetAge=1" })
                {
                    player.Type(line);
                }
                player.Type(action);
                // Each of the three cases (new owner, existing owner, and a shorter fourth part)
                // must end with the invalid-code error.
                Assert.StartsWith(CodeError, Last(player));
            }
        }
    }
}
