/*
 * Checks Crypto.ValidateRegistrationCode on mistyped codes, Error.Translate's lookup of error
 * codes, and Crypto.BytesEqual on hashes.
 */
using Calvirel.VelsaVex.Util;
using Xunit;

namespace Calvirel.VelsaVex.Tests
{
    public class UtilTests
    {
        [Theory]
        [InlineData("ABCDE12345FGHIJ6789")]     // a character short
        [InlineData("ABCDE12345FGHIJ67890Z")]   // a character too many
        [InlineData("ABCDE-2345FGHIJ67890")]    // a character outside the code's alphabet
        [InlineData("ABCDE12345FGHIJ67890")]    // wrong check character
        [InlineData("00000000000000000001")]    // wrong check character
        [InlineData(null)]
        public void MistypedRegistrationCodeIsRefused(string code)
        {
            // A null code returns false instead of throwing.
            Assert.False(Crypto.ValidateRegistrationCode(code));
        }

        [Fact]
        public void TranslateTrimsAndIgnoresCaseAndMapsUnknownCodes()
        {
            // Lookup trims the code and ignores case, so both forms give the same text.
            Assert.Equal(Error.Translate("code.invalid.error"), Error.Translate("  Code.Invalid.ERROR "));
            Assert.NotEqual(Error.Translate("code.invalid.error"), Error.Translate("login.fail.error"));
            // An empty or unknown code gets a fallback text that is not empty and differs from the
            // text for unexpected.error.
            Assert.Equal(Error.Translate("no.such.code"), Error.Translate(""));
            Assert.NotEqual(Error.Translate("no.such.code"), Error.Translate("unexpected.error"));
            Assert.False(string.IsNullOrEmpty(Error.Translate("no.such.code")));
        }

        [Fact]
        public void HashesCompareByContent()
        {
            Assert.True(Crypto.BytesEqual(Crypto.SHA1Hash("code"), Crypto.SHA1Hash("code")));
            Assert.False(Crypto.BytesEqual(Crypto.SHA1Hash("code"), Crypto.SHA1Hash("Code")));
            // Comparison is by content, a one-letter case change alters the hash, and null gives
            // false.
            Assert.False(Crypto.BytesEqual(Crypto.SHA1Hash("code"), null));
        }
    }
}
