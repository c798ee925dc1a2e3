/*
 * Drives the client's MainForm through its Flash player: Type sends a screen command or a field
 * value, and Calls records each call the client makes back, so the tests assert on those strings.
 * The registration server script is started on Port only where a step needs it.
 */
using System.IO;
using System.Linq;
using AxShockwaveFlashObjects;
using Calvirel.VelsaVex.Client;
using Xunit;

namespace Calvirel.VelsaVex.Tests
{
    /// <summary>
    /// New user and best friend reach the registration service stand-in through the client.
    /// </summary>
    public class RegistrationTests
    {
        const int Port = 8731;

        [Fact]
        public void NewUserScreenGetsAgeGroupsAndQuestionsFromTheService()
        {
            AxShockwaveFlash player;
            // No server is running yet, so the first attempt must end in the WsFail error.
            using (MainForm form = ClientTests.Client(out player))
            {
                player.Type("DorneDor.Screen.UserType.New");
                Assert.True(DeviceTests.PumpUntil(() => player.Calls.Contains(
                    "Common.ShowError(Dornedor.Win.Err.WsFail, An error occurred while calling Registration Config service.)")), string.Join("\n", player.Calls));

                // The server stops when this block ends; the later checks only read recorded
                // calls.
                using (TestEnvironment.StartServer("registration/server.py", Port))
                {
                    player.Type("DorneDor.Screen.UserType.New");
                    Assert.True(DeviceTests.PumpUntil(() => player.Calls.Contains("Common.GoToScreen(NewUserScreen, true)")));
                }
                Assert.Contains("Registration.AddAgeGroup(2, 9 to 12)", player.Calls);
                Assert.Equal(3, player.Calls.Count(c => c.StartsWith("Registration.AddAgeGroup(")));
                Assert.Equal(3, player.Calls.Count(c => c.StartsWith("Registration.AddQuestion(")));
            }
        }

        [Fact]
        public void BestFriendIsMadeOnceThroughTheService()
        {
            string toy = TestEnvironment.PlugIn(true);
            string flag = Path.Combine(toy, "bestfriend.dat");
            AxShockwaveFlash player;
            using (TestEnvironment.StartServer("registration/server.py", Port))
            using (MainForm form = ClientTests.Client(out player))
            {
                // Input checks run before any request, so their errors are already the last call
                // and need no pumping.
                player.Type("Registration.GetScreenName=short");
                player.Type("Registration.GetPassword=secret1");
                player.Type("BestFriend.GetFriendScreenName=friendtwo");
                player.Type("DorneDor.Screen.Friend.Submit");
                Assert.StartsWith("Common.ShowError(Dornedor.Win.Err.Input, Your This Name should be", player.Calls.Last());

                // A valid name still fails until RegisterOwner has run for the toy.
                player.Type("Registration.GetScreenName=ownerone");
                player.Type("DorneDor.Screen.Friend.Submit");
                Assert.StartsWith("Common.ShowError(Dornedor.Win.Err.Input, This function is not available.", player.Calls.Last());

                ClientTests.RegisterOwner("CODETWO", "friendtwo", toy);
                player.Type("DorneDor.Screen.Friend.Submit");
                // After registration the submit reaches the service, and the greeting screen comes
                // only once its reply is handled.
                Assert.True(DeviceTests.PumpUntil(() => player.Calls.Contains("Common.GoToScreen(Greeting, true)")), string.Join("\n", player.Calls));
                Assert.Contains("BestFriend.SetGreetingMessage(ownerone, friendtwo)", player.Calls);
                Assert.True(File.Exists(flag));

                // With the flag file gone, a second submit is still refused by the service and no
                // flag is written, so the pairing is not judged by the file alone.
                File.Delete(flag);
                player.Type("DorneDor.Screen.Friend.Submit");
                Assert.True(DeviceTests.PumpUntil(() => player.Calls.Last().StartsWith(
                    "Common.ShowError(Dornedor.Win.Err.Generic, You and this friend are already Best Friends.")));
                Assert.False(File.Exists(flag));
            }
        }
    }
}
