/*
 * Encrypts and decrypts strings and byte arrays symmetrically with Rijndael, using the static
 * _salt as the key unless the caller passes one, and always using the fixed _vector as the IV. The
 * string pair converts UTF-8 to ciphertext to Base64 and back, while the byte pair skips the
 * encoding. Each call creates a fresh algorithm and pushes all input through a write-mode
 * CryptoStream into a MemoryStream. Decryption only succeeds with the same key that was used to
 * encrypt.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Encryption
{
    /// <summary> Encryption/Decryption (AES)</summary>
    internal class EncryptionHelper
    {

        #region Private Properties

        /// <summary>
        /// Rijndael keys must be 16, 24 or 32 bytes, and any salt passed to the methods replaces
        /// this key under the same rule. The IV must match the default 16-byte block size.
        /// </summary>
        private static byte[] _salt = Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_");
        private static byte[] _vector = Encoding.ASCII.GetBytes("IV_PLACEHOLDER__");

        /// <summary>
        /// Because the key and IV are fixed, each access yields the same ciphertext, so the result
        /// can be compared with previously stored encrypted values.
        /// </summary>
        private string Checked { get { return Encrypt("Checked"); } }
        private string Unchecked { get { return Encrypt("Unchecked"); } }

        #endregion Private Properties

        #region Public Methods

        /// <summary> STRING Decryption</summary>
        /// <param name="text">Text to decrypt</param>
        /// <param name="salt">Salt if any</param>
        /// <returns></returns>
        internal static string Decrypt(string text, byte[] salt = null)
        {
            // Null or empty input short-circuits to an empty string, so Decrypt and Encrypt map
            // empty to empty.
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            byte[] encryptedBytes = Convert.FromBase64String(text);

            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (SymmetricAlgorithm aes = Rijndael.Create())
                {
                    // The algorithm defaults to CBC mode with PKCS7 padding. A wrong key or
                    // corrupted data usually surfaces as a CryptographicException when the padding
                    // is checked on close.
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, aes.CreateDecryptor(salt ?? _salt, _vector), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(encryptedBytes, 0, encryptedBytes.Length);
                        // Closing flushes the final block and strips the padding.
                        // MemoryStream.ToArray still works after the stream has been closed.
                        cryptoStream.Close();
                    }

                    return Encoding.UTF8.GetString(memoryStream.ToArray());
                }
            }
        }

        /// <summary> STRING Encryption</summary>
        /// <param name="text">Text to encrypt</param>
        /// <param name="salt">Salt if any</param>
        /// <returns></returns>
        internal static string Encrypt(string text, byte[] salt = null)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            byte[] plainBytes = Encoding.UTF8.GetBytes(text);

            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (SymmetricAlgorithm aes = Rijndael.Create())
                {
                    // For example, "Checked" is 7 UTF-8 bytes, which is padded to one 16-byte
                    // block and becomes 24 Base64 characters.
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, aes.CreateEncryptor(salt ?? _salt, _vector), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(plainBytes, 0, plainBytes.Length);
                        cryptoStream.Close();
                    }

                    return Convert.ToBase64String(memoryStream.ToArray());
                }
            }
        }
        /// <summary>OBJECT Decryption </summary>
        /// <param name="array">Bytes array to decrypt</param>
        /// <param name="salt">Salt if any</param>
        /// <returns></returns>
        internal static byte[] Decrypt(byte[] array, byte[] salt = null)
        {
            // Unlike the string overload, null or empty input returns null rather than an empty
            // result.
            if (array == null || array.Length == 0)
                return null;
            using (MemoryStream ms = new MemoryStream())
            {
                using (SymmetricAlgorithm aes = Rijndael.Create())
                {
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(salt ?? _salt, _vector), CryptoStreamMode.Write))
                    {
                        cs.Write(array, 0, array.Length);
                        cs.Close();
                    }
                    return ms.ToArray();
                }
            }
        }

        /// <summary>OBJECT Encryption</summary>
        /// <param name="array">Bytes array to encrypt</param>
        /// <param name="salt">Salt if any</param>
        /// <returns></returns>
        internal static byte[] Encrypt(byte[] array, byte[] salt = null)
        {
            // Any non-empty input grows to the next multiple of 16 bytes, and an exact multiple
            // gains a whole extra block of padding.
            if (array == null || array.Length == 0)
                return null;
            byte[] encrypted;
            using (MemoryStream ms = new MemoryStream())
            {
                using (SymmetricAlgorithm aes = Rijndael.Create())
                {
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(salt ?? _salt, _vector), CryptoStreamMode.Write))
                    {
                        cs.Write(array, 0, array.Length);
                        cs.Close();
                    }
                    // This copy is taken after the CryptoStream has closed, so it includes the
                    // final padded block.
                    encrypted = ms.ToArray();
                }
            }
            return encrypted;
        }

        #endregion Public Methods
    }
}
