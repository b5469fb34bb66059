using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace Encryption
{
	public class RijndaelCipher
	{
		// The names the other parts' copies of this cipher gave the same operations.
		public static string EncryptString(string plainText, byte[] key = null) => EncryptText(plainText, key);
		public static string DecryptString(string cypherText, byte[] key = null) => DecryptText(cypherText, key);
		public static string EncryptToBase64(string plainText, byte[] key = null) => EncryptText(plainText, key);
		public static string DecryptFromBase64(string cypherText, byte[] key = null) => DecryptText(cypherText, key);
		public static string Encrypt(string plainText, byte[] key = null) => EncryptText(plainText, key);
		public static string Decrypt(string cypherText, byte[] key = null) => DecryptText(cypherText, key);

		private static byte[] InitializationVector = Encoding.ASCII.GetBytes("IV_PLACEHOLDER16");

		private static byte[] DefaultKey = Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_0123456789ABCDEF");

		/// <summary>
		/// Gets the encrypted value used to indicate that the item is unchecked.
		/// </summary>
		private string Unchecked
		{
			get
			{
				return RijndaelCipher.EncryptText("✘", null);
			}
		}

		/// <summary>
		/// Gets the encrypted value used to indicate that the item is checked.
		/// </summary>
		private string Checked
		{
			get
			{
				return RijndaelCipher.EncryptText("✔", null);
			}
		}

		/// <summary>
		/// Encrypts the text.
		/// </summary>
		/// <param name="plainText">Data to Encrypt.</param>
		/// <param name="key">Key used to encrypt; the built-in key when null.</param>
		/// <returns>
		/// Returns encrypted string result.
		/// </returns>
		public static string EncryptText(string plainText, byte[] key = null)
		{
			if (string.IsNullOrEmpty(plainText))
			{
				return string.Empty;
			}
			string result;
			byte[] array = Encoding.UTF8.GetBytes(plainText);
			using (SymmetricAlgorithm symmetricAlgorithm = Rijndael.Create())
			{
				using (MemoryStream memoryStream = new MemoryStream())
				{
					using (CryptoStream cryptoStream = new CryptoStream(memoryStream, symmetricAlgorithm.CreateEncryptor((key == null) ? RijndaelCipher.DefaultKey : key, RijndaelCipher.InitializationVector), CryptoStreamMode.Write))
					{
						cryptoStream.Write(array, 0, array.Length);
						cryptoStream.Close();
						result = Convert.ToBase64String(memoryStream.ToArray());
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Encrypts the specified cypher data.
		/// </summary>
		/// <param name="cypherData">The cypher data to encrypt.</param>
		/// <param name="key">The key used to encrypt; the built-in key when null.</param>
		/// <returns>Returns encrypted data.</returns>
		public static byte[] EncryptBytes(byte[] cypherData, byte[] key = null)
		{
			if (cypherData == null || cypherData.Length == 0)
			{
				return null;
			}
			byte[] result;
			using (SymmetricAlgorithm symmetricAlgorithm = Rijndael.Create())
			{
				using (MemoryStream memoryStream = new MemoryStream())
				{
					using (CryptoStream cryptoStream = new CryptoStream(memoryStream, symmetricAlgorithm.CreateEncryptor((key == null) ? RijndaelCipher.DefaultKey : key, RijndaelCipher.InitializationVector), CryptoStreamMode.Write))
					{
						cryptoStream.Write(cypherData, 0, cypherData.Length);
						cryptoStream.Close();
						result = memoryStream.ToArray();
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Decrypts the specified cypher text.
		/// </summary>
		/// <param name="cypherText">The cypher text to decrypt.</param>
		/// <param name="key">The key used to decrypt the cypher text; the built-in key when null.</param>
		/// <returns>Returns decrypted text.</returns>
		public static string DecryptText(string cypherText, byte[] key = null)
		{
			if (string.IsNullOrEmpty(cypherText))
			{
				return string.Empty;
			}
			byte[] buffer = Convert.FromBase64String(cypherText);
			MemoryStream memoryStream = new MemoryStream();
			string @string;
			using (memoryStream)
			{
				using (SymmetricAlgorithm symmetricAlgorithm = Rijndael.Create())
				{
					using (CryptoStream cryptoStream = new CryptoStream(memoryStream, symmetricAlgorithm.CreateDecryptor((key == null) ? RijndaelCipher.DefaultKey : key, RijndaelCipher.InitializationVector), CryptoStreamMode.Write))
					{
						cryptoStream.Write(buffer, 0, buffer.Length);
						cryptoStream.Close();
						@string = Encoding.UTF8.GetString(memoryStream.ToArray());
					}
				}
			}
			return @string;
		}

		/// <summary>
		/// Decrypts the specified cypher data.
		/// </summary>
		/// <param name="cypherData">The cypher data to decrypt.</param>
		/// <param name="key">The key used to decrypt the cypher; the built-in key when null.</param>
		/// <returns>Returns decrypted data.</returns>
		public static byte[] DecryptBytes(byte[] cypherData, byte[] key = null)
		{
			if (cypherData == null || cypherData.Length == 0)
			{
				return null;
			}
			byte[] result;
			using (MemoryStream memoryStream = new MemoryStream())
			{
				using (SymmetricAlgorithm symmetricAlgorithm = Rijndael.Create())
				{
					using (CryptoStream cryptoStream = new CryptoStream(memoryStream, symmetricAlgorithm.CreateDecryptor((key == null) ? RijndaelCipher.DefaultKey : key, RijndaelCipher.InitializationVector), CryptoStreamMode.Write))
					{
						cryptoStream.Write(cypherData, 0, cypherData.Length);
						cryptoStream.Close();
					}
				}
				result = memoryStream.ToArray();
			}
			return result;
		}
	}
}
