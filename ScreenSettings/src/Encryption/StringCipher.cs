/*
 * Runs Rijndael in its default configuration (128-bit blocks, CBC mode, PKCS7 padding) over
 * strings or byte arrays, with one class-wide IV and a default key used whenever the caller passes
 * null. String methods take UTF-8 text in and return Base64, while the byte methods skip Base64. A
 * value decrypts only with the same key and through the decrypt method that matches its encrypt
 * method.
 */
namespace Encryption
{
	using System;
	using System.IO;
	using System.Security.Cryptography;
	using System.Text;

	internal class StringCipher
	{
		/// <summary>
		/// Shared by every call, so the same plaintext under the same key always yields the same
		/// ciphertext; its ASCII bytes must be exactly 16 long or creating the transform throws.
		/// </summary>
		private static byte[] InitializationVector = Encoding.ASCII.GetBytes(StringTable.Initializer.y3clw3LGu(5578));

		/// <summary>
		/// Its ASCII length must be a valid Rijndael key size of 16, 24 or 32 bytes.
		/// </summary>
		private static byte[] DefaultKey = Encoding.ASCII.GetBytes(StringTable.Initializer.y3clw3LGu(5614));

		internal static string EncryptToBase64(string plainText, byte[] key = null)
		{
			// Null or empty input maps to an empty string, and DecryptFromBase64 maps empty back
			// to empty.
			if (string.IsNullOrEmpty(plainText))
			{
				return string.Empty;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(plainText);
			SymmetricAlgorithm symmetricAlgorithm = Rijndael.Create();
			try
			{
				using (MemoryStream memoryStream = new MemoryStream())
				{
					CryptoStream cryptoStream = new CryptoStream(memoryStream, symmetricAlgorithm.CreateEncryptor(key ?? StringCipher.DefaultKey, StringCipher.InitializationVector), CryptoStreamMode.Write);
					cryptoStream.Write(bytes, 0, bytes.Length);
					// Closing flushes the final padded block into memoryStream, and ToArray still
					// works after the stream is closed; output rounds up to the next 16-byte
					// multiple, so 5 bytes give 16 and 16 bytes give 32.
					cryptoStream.Close();
					return Convert.ToBase64String(memoryStream.ToArray());
				}
			}
			finally
			{
				if (symmetricAlgorithm != null)
				{
					((IDisposable)symmetricAlgorithm).Dispose();
				}
			}
		}

		/// <summary>
		/// Null or empty data returns null rather than an empty array, and DecryptBytes does the
		/// same.
		/// </summary>
		internal static byte[] EncryptBytes(byte[] data, byte[] key = null)
		{
			if (data == null || data.Length == 0)
			{
				return null;
			}
			SymmetricAlgorithm symmetricAlgorithm = Rijndael.Create();
			try
			{
				using (MemoryStream memoryStream = new MemoryStream())
				{
					CryptoStream cryptoStream = new CryptoStream(memoryStream, symmetricAlgorithm.CreateEncryptor(key ?? StringCipher.DefaultKey, StringCipher.InitializationVector), CryptoStreamMode.Write);
					cryptoStream.Write(data, 0, data.Length);
					cryptoStream.Close();
					return memoryStream.ToArray();
				}
			}
			finally
			{
				if (symmetricAlgorithm != null)
				{
					((IDisposable)symmetricAlgorithm).Dispose();
				}
			}
		}

		internal static string DecryptFromBase64(string cipherText, byte[] key = null)
		{
			if (string.IsNullOrEmpty(cipherText))
			{
				return string.Empty;
			}
			byte[] array = Convert.FromBase64String(cipherText);
			using (MemoryStream memoryStream = new MemoryStream())
			{
				SymmetricAlgorithm symmetricAlgorithm = Rijndael.Create();
				try
				{
					CryptoStream cryptoStream = new CryptoStream(memoryStream, symmetricAlgorithm.CreateDecryptor(key ?? StringCipher.DefaultKey, StringCipher.InitializationVector), CryptoStreamMode.Write);
					cryptoStream.Write(array, 0, array.Length);
					// Close processes the last block and removes the padding; a wrong key or
					// altered data can throw CryptographicException here when the padding check
					// fails.
					cryptoStream.Close();
				}
				finally
				{
					if (symmetricAlgorithm != null)
					{
						((IDisposable)symmetricAlgorithm).Dispose();
					}
				}
				// The plaintext is read only after the decryptor has been closed, because the
				// final block is not written until then.
				return Encoding.UTF8.GetString(memoryStream.ToArray());
			}
		}

		internal static byte[] DecryptBytes(byte[] data, byte[] key = null)
		{
			if (data == null || data.Length == 0)
			{
				return null;
			}
			byte[] result;
			MemoryStream memoryStream = null;
			try
			{
				memoryStream = new MemoryStream();
				SymmetricAlgorithm symmetricAlgorithm = Rijndael.Create();
				try
				{
					CryptoStream cryptoStream = new CryptoStream(memoryStream, symmetricAlgorithm.CreateDecryptor(key ?? StringCipher.DefaultKey, StringCipher.InitializationVector), CryptoStreamMode.Write);
					cryptoStream.Write(data, 0, data.Length);
					cryptoStream.Close();
				}
				finally
				{
					if (symmetricAlgorithm != null)
					{
						((IDisposable)symmetricAlgorithm).Dispose();
					}
				}
				// Copied out before the finally block disposes the stream.
				result = memoryStream.ToArray();
			}
			finally
			{
				if (memoryStream != null)
				{
					((IDisposable)memoryStream).Dispose();
				}
			}
			return result;
		}
	}
}
