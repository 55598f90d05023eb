using System;
using System.Linq;
using System.Text;

using System.Security.Cryptography;

using System.IO;

namespace cydavia.PortalClient
{
	/// <summary>
	/// Description of Crypting.
	/// </summary>
	public class Crypting
	{
		public Crypting()
		{
		}
		
		/// <summary>
		/// Encrypts a given text with a given key
		/// </summary>
		/// <param name="Text">Text to encrypt</param>
		/// <param name="Password">Password to use for encrypting</param>
		/// <returns>Base64 encoded string</returns>
		public static string Encrypt(string Text, string Password)
		{
			// Text and password are both taken as UTF-16 bytes, two per character, so the password
			// repeats every pb.Length bytes.
			byte[] tb = System.Text.Encoding.Unicode.GetBytes(Text);
			byte[] pb = System.Text.Encoding.Unicode.GetBytes(Password);

			// pp starts at -1 so that the first increment selects password byte 0. An empty
			// password with non-empty text makes pb[0] throw.
			int pp = -1;
			for(int tp=0;tp<=tb.Length-1;tp++)
			{
				pp = pp + 1;
				if(pp > pb.Length-1)
				{
					pp = 0;
				}
				int t = tb[tp];
				int p = pb[pp];
				t = t + p;
				// Wraps by 255, not 256, and Decrypt undoes it by adding 255. Example: 200 + 100 =
				// 300 becomes 45, and Decrypt gives 45 - 100 + 255 = 200.
				if(t > 255)
				{
					t = t - 255;
				}
				tb[tp] = (byte)t;
			}
			return Convert.ToBase64String(tb);
		}
		
		/// <summary>
		/// Encrypts a string into base64
		/// </summary>
		/// <param name="Text">Inbput string</param>
		public static string String2base64(string Text)
		{
			return Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(Text));
		}

		
		/// <summary>
		/// Encrypts a string with DES/Rijandel
		/// </summary>
		/// <param name="InputText">Text to encypt</param>
		/// <param name="Password">Password to use for encrypting</param>
		public static string DESEncrypt(string InputText, string Password)
		{
			RijndaelManaged RijndaelCipher = new RijndaelManaged();
			byte[] PlainText = System.Text.Encoding.Unicode.GetBytes(InputText);

			// The salt is the password length as ASCII digits, e.g. a 12-character password gives
			// the two bytes of "12". DESDecrypt derives it the same way.
			byte[] Salt = System.Text.Encoding.ASCII.GetBytes(Password.Length.ToString());

			PasswordDeriveBytes SecretKey = new PasswordDeriveBytes(Password, Salt);

			// The key (32 bytes) is taken before the IV (16 bytes) from one derivation stream.
			// DESDecrypt must request them in the same order to get the same pair.
			ICryptoTransform Encryptor = RijndaelCipher.CreateEncryptor(SecretKey.GetBytes(32), SecretKey.GetBytes(16));
			MemoryStream memoryStream = new MemoryStream();
			CryptoStream cryptoStream = new CryptoStream(memoryStream, Encryptor, CryptoStreamMode.Write);
			cryptoStream.Write(PlainText, 0, PlainText.Length);
			// FlushFinalBlock writes the padded last block; without it the trailing bytes are
			// missing from the memory stream.
			cryptoStream.FlushFinalBlock();
			byte[] CipherBytes = memoryStream.ToArray();
			memoryStream.Close();
			cryptoStream.Close();

			string EncryptedData = Convert.ToBase64String(CipherBytes);
			
			RijndaelCipher = null;
			PlainText = null;
			Salt = null;
			SecretKey = null;
			Encryptor = null;
			memoryStream = null;
			cryptoStream = null;
			CipherBytes = null;

			return EncryptedData;
		}
		
		
		/// <summary>
		/// Decrypts a given string with a given key
		/// </summary>
		/// <param name="Text">Base64 encoded string</param>
		/// <param name="Password">Password to use for decrypting</param>
		/// <returns>Decrypted text</returns>
		public static string Decrypt(string Text, string Password)
		{
			// Text must be Base64 produced by Encrypt with the same password; invalid Base64
			// throws FormatException.
			byte[] tb = Convert.FromBase64String(Text);
			byte[] pb = System.Text.Encoding.Unicode.GetBytes(Password);

			int pp = -1;
			for(int tp=0;tp<=tb.Length-1;tp++)
			{
				pp = pp + 1;
				if(pp > pb.Length-1)
				{
					pp = 0;
				}
				int t = tb[tp];
				int p = pb[pp];
				t = t - p;
				if(t < 0)
				{
					t = t + 255;
				}
				tb[tp] = (byte)t;
			}
			return System.Text.Encoding.Unicode.GetString(tb);
		}
		
		/// <summary>
		/// Decrypts a string from base64
		/// </summary>
		/// <param name="Text">Inbput string</param>
		public static string base642String(string Text)
		{
			return System.Text.Encoding.Unicode.GetString(Convert.FromBase64String(Text));
		}

		
		/// <summary>
		/// Decrypts a given data string with a given password
		/// </summary>
		/// <param name="InputText">Base64 encoded string</param>
		/// <param name="Password">Password to use</param>
		public static string DESDecrypt(string InputText, string Password)
		{
			RijndaelManaged RijndaelCipher = new RijndaelManaged();

			byte[] EncryptedData = Convert.FromBase64String(InputText);
			byte[] Salt = System.Text.Encoding.ASCII.GetBytes(Password.Length.ToString());

			PasswordDeriveBytes SecretKey = new PasswordDeriveBytes(Password, Salt);

			ICryptoTransform Decryptor = RijndaelCipher.CreateDecryptor(SecretKey.GetBytes(32), SecretKey.GetBytes(16));
			MemoryStream memoryStream = new MemoryStream(EncryptedData);
			CryptoStream cryptoStream = new CryptoStream(memoryStream, Decryptor, CryptoStreamMode.Read);
			// Padding makes the ciphertext at least as long as the plaintext, so this buffer fits.
			// DecryptedCount cuts off the unused rest.
			byte[] PlainText = new byte[EncryptedData.Length];
			int DecryptedCount = cryptoStream.Read(PlainText, 0, PlainText.Length);
			memoryStream.Close();
			cryptoStream.Close();
			string DecryptedData = Encoding.Unicode.GetString(PlainText, 0, DecryptedCount);


			RijndaelCipher = null;
			EncryptedData = null;
			Salt = null;
			SecretKey = null;
			Decryptor = null;
			memoryStream = null;
			cryptoStream = null;
			PlainText = null;
			DecryptedCount = 0;

			return DecryptedData;
		}
	}
}
