/*
 * Checks that DorneDorRegistry stores owners with their registration codes and reads and clears
 * the DoUpdate flag, using a key emptied by TestEnvironment.ResetKey.
 */
using System.Linq;
using Calvirel.VelsaVex.Model;
using Calvirel.VelsaVex.Util;
using Xunit;

namespace Calvirel.VelsaVex.Tests
{
    public class ModelTests
    {
        [Fact]
        public void OwnersAreAddedAndLoadedBackWithTheToysHash()
        {
            // The key itself isn't needed, only the reset, so it is closed at once.
            TestEnvironment.ResetKey().Close();
            DorneDorRegistry registry = new DorneDorRegistry();
            Assert.Empty(registry.Load());

            registry.AddUser("CODEONE", "ownerone");
            registry.AddUser("CODETWO", "ownertwo");
            IBGirlsUser[] users = registry.Load();
            Assert.Equal(2, users.Length);
            IBGirlsUser one = users.Single(u => u.ScreenName == "ownerone");
            Assert.Equal("CODEONE", one.RegCode);
            // GetHashedCode gives the SHA-1 of the stored code, the same hash DeviceTests writes
            // to a toy.
            Assert.Equal(Crypto.SHA1Hash("CODEONE"), one.GetHashedCode());
        }

        [Fact]
        public void UpdateFlagIsReadAndReset()
        {
            using (var key = TestEnvironment.ResetKey())
            {
                Assert.False(new DorneDorRegistry().DoUpdate);
                key.SetValue("DoUpdate", 1);
            }
            Assert.True(new DorneDorRegistry().DoUpdate);
            // ResetDoUpdate writes to the registry: a new instance reads false.
            new DorneDorRegistry().ResetDoUpdate();
            Assert.False(new DorneDorRegistry().DoUpdate);
        }
    }
}
