using System;
using System.Text;

namespace BrasaRio.Client.Core.Concrete.Helpers
{
    /// <summary>
    /// Base32 (RFC 4648 alphabet A-Z, 2-7) encoding of TOTP secrets, the form authenticator apps
    /// and the server take them in.
    /// </summary>
    public static class SecretEncodingHelper
    {
        private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        /// <summary>
        /// Five bits per character; with padding the text is filled with '=' to a multiple of 8.
        /// </summary>
        public static string Encode(byte[] data, bool padding)
        {
            var result = new StringBuilder((data.Length * 8 + 4) / 5 + 8);
            int buffer = 0;
            int bits = 0;

            foreach (var b in data)
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    bits -= 5;
                    result.Append(Alphabet[(buffer >> bits) & 31]);
                }
            }

            if (bits > 0)
            {
                result.Append(Alphabet[(buffer << (5 - bits)) & 31]);
            }

            while (padding && result.Length % 8 != 0)
            {
                result.Append('=');
            }

            return result.ToString();
        }

        /// <summary>
        /// Letters in either case; spaces and trailing '=' are ignored. Any other character throws
        /// FormatException.
        /// </summary>
        public static byte[] Decode(string text)
        {
            var value = text.Replace(" ", string.Empty).TrimEnd('=').ToUpperInvariant();
            var result = new byte[value.Length * 5 / 8];
            int buffer = 0;
            int bits = 0;
            int index = 0;

            foreach (var c in value)
            {
                int digit = Alphabet.IndexOf(c);
                if (digit < 0)
                {
                    throw new FormatException($"'{c}' is not a Base32 character.");
                }

                buffer = (buffer << 5) | digit;
                bits += 5;
                if (bits >= 8)
                {
                    bits -= 8;
                    result[index++] = (byte)(buffer >> bits);
                }
            }

            return result;
        }
    }
}
