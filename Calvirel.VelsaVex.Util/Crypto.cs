using System;
using System.Security.Cryptography;
using System.Text;

namespace Calvirel.VelsaVex.Util
{
    public static class Crypto
    {
        /// <summary>
        /// Characters a registration code is made of; a character's value is its place here.
        /// </summary>
        private const string CODE_ALPHABET = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const int CODE_LENGTH = 20;

        /// <summary>
        /// The SHA-1 of the code's UTF-8 bytes: the hash written to the toy and kept for its owner.
        /// </summary>
        public static byte[] SHA1Hash(string code)
        {
            using (SHA1 sha = SHA1.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(code));
            }
        }

        public static bool BytesEqual(byte[] a, byte[] b)
        {
            if (a == null || b == null || a.Length != b.Length)
            {
                return false;
            }
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Protects the UTF-16 bytes of the text for the current user, so that what is traced can
        /// be read back only by that user.
        /// </summary>
        public static byte[] Encrypt(string text)
        {
            return ProtectedData.Protect(Encoding.Unicode.GetBytes(text), null, DataProtectionScope.CurrentUser);
        }

        /// <summary>
        /// A code is 20 characters of CODE_ALPHABET (either case). The last one is the check
        /// character: the sum of each of the first nineteen values times its position (1 to 19),
        /// modulo 36, is the check character's value.
        /// </summary>
        public static bool ValidateRegistrationCode(string code)
        {
            if (code == null || code.Length != CODE_LENGTH)
            {
                return false;
            }
            string upper = code.ToUpperInvariant();
            int sum = 0;
            for (int i = 0; i < CODE_LENGTH - 1; i++)
            {
                int value = CODE_ALPHABET.IndexOf(upper[i]);
                if (value < 0)
                {
                    return false;
                }
                sum += value * (i + 1);
            }
            return CODE_ALPHABET.IndexOf(upper[CODE_LENGTH - 1]) == sum % CODE_ALPHABET.Length;
        }
    }
}
