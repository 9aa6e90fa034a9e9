using System.IO;
using System.Text;

namespace BrasaRio.Client.Helpers
{
    /// <summary>
    /// Tells whether a file is text, and in which encoding, from its first bytes.
    /// </summary>
    public static class TextFileEncodingDetector
    {
        private const int SampleSize = 64 * 1024;

        /// <summary>
        /// The encoding named by the byte-order mark; without one UTF-8 when the bytes are valid
        /// UTF-8, else the system's ANSI code page. Null when the file looks binary (control
        /// characters other than tab, line and page breaks), or cannot be read.
        /// </summary>
        public static Encoding DetectTextFileEncoding(string path)
        {
            byte[] sample;
            try
            {
                using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                sample = new byte[(int)System.Math.Min(SampleSize, stream.Length)];
                var read = 0;
                while (read < sample.Length && stream.Read(sample, read, sample.Length - read) is var n && n > 0)
                    read += n;
            }
            catch (IOException)
            {
                return null;
            }

            if (StartsWith(sample, 0xEF, 0xBB, 0xBF))
                return Encoding.UTF8;
            if (StartsWith(sample, 0xFF, 0xFE, 0x00, 0x00))
                return Encoding.UTF32;
            if (StartsWith(sample, 0xFF, 0xFE))
                return Encoding.Unicode;
            if (StartsWith(sample, 0xFE, 0xFF))
                return Encoding.BigEndianUnicode;

            foreach (var b in sample)
                if (b < 0x20 && b != '\t' && b != '\n' && b != '\r' && b != '\f')
                    return null;

            return IsUtf8(sample) ? new UTF8Encoding(false) : Encoding.Default;
        }

        private static bool StartsWith(byte[] bytes, params byte[] prefix)
        {
            if (bytes.Length < prefix.Length)
                return false;
            for (var i = 0; i < prefix.Length; i++)
                if (bytes[i] != prefix[i])
                    return false;
            return true;
        }

        /// <summary>
        /// A sequence cut off by the end of the sample still counts as UTF-8.
        /// </summary>
        private static bool IsUtf8(byte[] bytes)
        {
            for (var i = 0; i < bytes.Length; i++)
            {
                var b = bytes[i];
                var following = b < 0x80 ? 0 : (b & 0xE0) == 0xC0 ? 1 : (b & 0xF0) == 0xE0 ? 2 : (b & 0xF8) == 0xF0 ? 3 : -1;
                if (following < 0)
                    return false;
                for (var j = 1; j <= following && i + j < bytes.Length; j++)
                    if ((bytes[i + j] & 0xC0) != 0x80)
                        return false;
                i += following;
            }

            return true;
        }
    }
}
