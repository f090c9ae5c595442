/*
 * Encrypts and decrypts strings with AES in CBC mode with PKCS7 padding, using a 128-bit block, a
 * 256-bit key given as UTF-8 text and Base64 ciphertext. decodePassword runs Decrypt with the
 * built-in key and the invitation text as the IV. It trims trailing whitespace from the result and
 * returns an empty string when anything throws.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace myEncrypter
{
	class myAes256CbcEncrypter
	{
		const string str_AES_Key_256 = "REPLACE_WITH_32_CHAR_AES256_KEY!";

		public static string decodePassword(string strEncoded, string strInvitation)
		{
			string strPassword = "";

			try
			{
				strPassword = Decrypt(strEncoded, strInvitation, str_AES_Key_256);
				strPassword = strPassword.TrimEnd();
			}
			catch (Exception)
			{

			}

			return strPassword;
		}

		/// <summary>
		/// The IV and key strings must encode to 16 and 32 UTF-8 bytes, or setting them throws.
		/// Disposing the StreamWriter flushes the final padded block before ms.ToArray reads it.
		/// </summary>
		public static string Encrypt(string text, string iv, string key)
		{
			string cryptText;

			using (var rijn = new RijndaelManaged())
			{
				rijn.BlockSize = 128;
				rijn.KeySize = 256;
				rijn.Mode = CipherMode.CBC;
				rijn.Padding = PaddingMode.PKCS7;

				rijn.IV = Encoding.UTF8.GetBytes(iv);
				rijn.Key = Encoding.UTF8.GetBytes(key);

				var encryptor = rijn.CreateEncryptor(rijn.Key, rijn.IV);
				using (var ms = new MemoryStream())
				using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
				{
					using (var sw = new StreamWriter(cs))
						sw.Write(text);
					cryptText = Convert.ToBase64String(ms.ToArray());
				}
			}

			return cryptText;
		}

		public static string Decrypt(string cipher, string iv, string key)
		{
			using (var rijn = new RijndaelManaged())
			{
				rijn.BlockSize = 128;
				rijn.KeySize = 256;
				rijn.Mode = CipherMode.CBC;
				rijn.Padding = PaddingMode.PKCS7;

				// The IV text is copied into a zeroed 16-byte array, so a shorter IV ends in zero
				// bytes and one longer than 16 bytes throws.
				byte[] byteIV256 = new byte[16];
				byte[] IV32 = Encoding.UTF8.GetBytes(iv);

				for (var i = 0; i < IV32.Length; i++)
				{
					byteIV256[i] = IV32[i];
				}

				rijn.IV = byteIV256;

				rijn.Key = Encoding.UTF8.GetBytes(key);

				var decryptor = rijn.CreateDecryptor(rijn.Key, rijn.IV);

				string plainText = string.Empty;
				using (var ms = new MemoryStream(Convert.FromBase64String(cipher)))
				using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
				{
					using (var sr = new StreamReader(cs))
					{
						// ReadLine stops at the first line break, so only the first line of the
						// plaintext is returned.
						plainText = sr.ReadLine();
					}

				}

				return plainText;
			}
		}
	}
}
