/*
 * Reads a whole stream into memory and XORs each byte with a repeating key, so the same call both
 * encrypts and decrypts.
 */
namespace BrasaRio.Client.Helpers;

using System.IO;

public class LicenseDecryptor
{
    /// <summary>
    /// Reads from the current position to the end in 16 KB chunks and does not dispose the source
    /// stream.
    /// </summary>
    private static byte[] GetStreamContent(Stream stream)
    {
        const int mSize = 16384;
        var buffer = new byte[mSize];
        using (var memoryStream = new MemoryStream())
        {
            int count;
            while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                memoryStream.Write(buffer, 0, count);
            }

            return memoryStream.ToArray();
        }
    }

    public static Stream EncryptDecrypt(Stream stream, byte[] keys)
    {
        var inputBytes = GetStreamContent(stream);
        var outBytes = new byte[inputBytes.Length];

        var inputIndex = 0;
        var keyIndex = 0;
        foreach (var t in inputBytes)
        {
            // With a 3-byte key, input byte 4 uses keys[1]; an empty key throws on any non-empty
            // input.
            outBytes[keyIndex++] = (byte)(t ^ keys[inputIndex]);
            inputIndex++;
            // ReSharper disable once InvertIf
            if (inputIndex >= keys.Length)
            {
                inputIndex = 0;
            }
        }

        return new MemoryStream(outBytes);
    }
}
