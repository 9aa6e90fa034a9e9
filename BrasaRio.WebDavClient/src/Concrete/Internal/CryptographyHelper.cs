/*
 * Produces hash strings: an MD5 hex checksum of stream content, and a salted SHA-1 password string
 * with a fixed prefix. Each SaltedPassword call draws fresh random salt, so the same input gives a
 * different result every time.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace BrasaRio.WebDavClient.Concrete.Internal
{
	public class CryptographyHelper
	{
		private const string PasswordDm01 = "DM01";
		private const int SaltLength = 16;

		internal string Checksum(System.IO.Stream content)
		{
			using (MD5 md5 = MD5.Create())
			{
				// Rewinds the stream before hashing, so the stream must be seekable; the result is
				// 32 lowercase hex characters.
				content.Position = 0;
				byte[] bytes = md5.ComputeHash(content);
				var sb = new StringBuilder();
				foreach (byte b in bytes)
				{
					sb.Append(b.ToString("x2"));
				}
				return sb.ToString();
			}
		}

		internal string SaltedPassword(string raw)
		{
			byte[] salt = new byte[SaltLength];
			using (var random = RandomNumberGenerator.Create())
			{
				random.GetBytes(salt);
			}
			byte[] rawBytes = Encoding.UTF8.GetBytes(raw);
			// Layout before encoding: one byte holding the salt length (16), then the 16 salt
			// bytes, then the 20-byte SHA-1 of the salt followed by the UTF-8 password, 37 bytes
			// in all.
			byte[] checksumWithoutPrefix = new byte[1 + SaltLength];
			checksumWithoutPrefix[0] = SaltLength;
			Buffer.BlockCopy(salt, 0, checksumWithoutPrefix, 1, salt.Length);
			byte[] rawWithSalt = new byte[salt.Length + rawBytes.Length];
			Buffer.BlockCopy(salt, 0, rawWithSalt, 0, salt.Length);
			Buffer.BlockCopy(rawBytes, 0, rawWithSalt, salt.Length, rawBytes.Length);
			using (var sha1 = new SHA1Managed())
			{
				byte[] hashBytes = sha1.ComputeHash(rawWithSalt);
				byte[] checksumWithoutPrefixAndNewSalt = new byte[checksumWithoutPrefix.Length + hashBytes.Length];
				Buffer.BlockCopy(checksumWithoutPrefix, 0, checksumWithoutPrefixAndNewSalt, 0, checksumWithoutPrefix.Length);
				Buffer.BlockCopy(hashBytes, 0, checksumWithoutPrefixAndNewSalt, checksumWithoutPrefix.Length, hashBytes.Length);
				var saltedBased64Coded = Convert.ToBase64String(checksumWithoutPrefixAndNewSalt);
				// 37 bytes encode to 52 Base64 characters ending in "=="; trimming the padding
				// leaves 50 characters after the 4-character prefix.
				return PasswordDm01 + saltedBased64Coded.TrimEnd('=');
			}
		}
	}
}
