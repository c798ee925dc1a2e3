using AxShockwaveFlashObjects;
using Calvirel.VelsaVex.Interop;
using Xunit;

namespace Calvirel.VelsaVex.Tests
{
    public class FlashStandInTests
    {
        [Fact]
        public void TypedLinesAnswerGettersAndRaiseActions()
        {
            AxShockwaveFlash player = new AxShockwaveFlash();
            string request = null;
            player.FlashCall += (s, e) => request = e.request;

            player.Type("Registration.GetScreenName=ownerone");
            player.Type("Registration.GetAge=3");
            Assert.Null(request);
            player.Type("DorneDor.Screen.Welcome.Open");
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml(request);
            Assert.Equal("DorneDor.Screen.Welcome.Open",
                doc.SelectSingleNode("/invoke/arguments/array/property[@id='2']/array/property[@id='0']").InnerText);

            Assert.Equal("ownerone", new FlashTypedApi<string, StringMessage>("Registration.GetScreenName").Invoke(player));
            Assert.Equal(3, new FlashTypedApi<int, NumberMessage>("Registration.GetAge").Invoke(player));
            Assert.Equal("", new FlashTypedApi<string, StringMessage>("Registration.GetPassword").Invoke(player));
            FlashVoidApi go = new FlashVoidApi("Common.GoToScreen");
            go.DefineStringArgument("MainScreen");
            go.DefineBooleanArgument(true);
            go.Invoke(player);
            Assert.Equal("Common.GoToScreen(MainScreen, true)", player.Calls[player.Calls.Length - 1]);
        }
    }
}
