/*
 * Encrypts and decrypts strings and byte arrays with Rijndael, using one IV for the whole class
 * and either a caller key or a default key, both set once in the static constructor. The string
 * methods add UTF-8 and Base64 conversion, while the byte methods work on raw ciphertext. Because
 * of this, EncryptString pairs with DecryptString and EncryptBytes with DecryptBytes, with the
 * same key on both sides. Each call builds its own algorithm and streams, so the two static arrays
 * are the only shared state.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace Encryption
{
    internal class StringCipher
    {
        #region Fields
        private static byte[] initializationVector;
        private static byte[] defaultKey;
        #endregion

        static StringCipher()
        {
            // With Rijndael's default 128-bit block, the IV must be 16 bytes, and any key must be
            // 16, 24 or 32 bytes. Otherwise CreateEncryptor and CreateDecryptor throw.
            initializationVector = Encoding.ASCII.GetBytes("IV_PLACEHOLDER16");
            defaultKey = Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_0123456789ABCDEF");
        }

        /// <summary>
        /// Encrypts and converts textToEncrypt to base64 string
        /// </summary>
        /// <param name="textToEncrypt">string to be encrypted</ param>
        /// <returns>Encrypted and Base64</returns >
        internal static string EncryptString(string textToEncrypt, byte[] key = null)
        {
            // Null or empty input becomes an empty string, and DecryptString maps an empty string
            // back to empty, so the round trip holds.
            if (string.IsNullOrEmpty(textToEncrypt)) return string.Empty;

            var input = Encoding.UTF8.GetBytes(textToEncrypt);

            // The defaults are CBC mode with PKCS7 padding. A 5-byte input pads to 16 bytes and
            // gives 24 Base64 characters, and a 16-byte input grows to 32 bytes.
            using var cryptography = Rijndael.Create();
            using var output = new MemoryStream();
            using var cryptoStream = new CryptoStream(output, cryptography.CreateEncryptor(key ?? defaultKey, initializationVector), CryptoStreamMode.Write);
            cryptoStream.Write(input, 0, input.Length);
            // Closing flushes the final padded block into output. Calling ToArray before this
            // would return truncated ciphertext.
            cryptoStream.Close();

            return Convert.ToBase64String(output.ToArray());
        }

        internal static byte[] EncryptBytes(byte[] source, byte[] key = null)
        {
            // Unlike EncryptString, this returns null rather than an empty value.
            if (source is null || source.Length == 0) return null;

            using var cryptography = Rijndael.Create();
            using var output = new MemoryStream();
            using var cryptoStream = new CryptoStream(output, cryptography.CreateEncryptor(key ?? defaultKey, initializationVector), CryptoStreamMode.Write);
            cryptoStream.Write(source, 0, source.Length);
            cryptoStream.Close();

            return output.ToArray();
        }

        /// <summary>
        /// Decrypts and converts textToDecrypt from base64 string to normal string
        /// </summary>
        /// <param name="textToDecrypt">string to be decrypted</param>
        /// <returns>Decrypted string</returns>

        internal static string DecryptString(string textToDecrypt, byte[] key = null)
        {
            if (string.IsNullOrEmpty(textToDecrypt)) return string.Empty;

            // Input that is not valid Base64 throws FormatException before any decryption.
            var input = Convert.FromBase64String(textToDecrypt);

            using var cryptography = Rijndael.Create();
            using var output = new MemoryStream();
            using var cryptoStream = new CryptoStream(output, cryptography.CreateDecryptor(key ?? defaultKey, initializationVector), CryptoStreamMode.Write);
            cryptoStream.Write(input, 0, input.Length);
            // A wrong key or altered ciphertext usually shows up here as a CryptographicException
            // when the padding is removed.
            cryptoStream.Close();

            return Encoding.UTF8.GetString(output.ToArray());
        }

        // Similar to the Base64 method except not in string format
        internal static byte[] DecryptBytes(byte[] source, byte[] key = null)
        {
            byte[] returnValue = null;

            if (source == null || source.Length == 0) return null;

            using (MemoryStream mem = new MemoryStream())
            {
                using (SymmetricAlgorithm cryptography = Rijndael.Create())
                {
                    using (CryptoStream cs = new CryptoStream(mem, cryptography.CreateDecryptor(key == null ? defaultKey : key, initializationVector), CryptoStreamMode.Write))
                    {
                        cs.Write(source, 0, source.Length);
                        cs.Close();
                        // The read comes after cs.Close, so mem already holds the last block with
                        // its padding stripped.
                        returnValue = mem.ToArray();
                    }
                }
            }

            return returnValue;
        }
    }
}
