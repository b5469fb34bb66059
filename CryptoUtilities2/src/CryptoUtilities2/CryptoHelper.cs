/*
 * Encrypts and decrypts strings and byte arrays with Rijndael, using one static IV and a default
 * key, both read once from decrypted resource strings. Callers may pass their own key, which
 * replaces only the key and never the IV. The string methods convert with UTF-8 and Base64, while
 * the byte methods take and return raw bytes. Ciphertext decrypts only through the matching
 * Decrypt method with the same key, because every call shares the IV.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace CryptoUtilities2
{
    class CryptoHelper
    {
        private string Unchecked { get => EncryptString(CryptoUtilities.HashUtilities.GetDecryptedResourceString(1146).ToString()); }

        private string Checked { get => EncryptString(CryptoUtilities.HashUtilities.GetDecryptedResourceString(1172).ToString()); }


        /// <summary>
        /// Filled once, when the type is first used, and shared by every call. ASCII turns each
        /// character into one byte. Rijndael's default 128-bit block needs a 16-byte IV, and any
        /// other length makes CreateEncryptor or CreateDecryptor throw.
        /// </summary>
        private static byte[] initializationVector = Encoding.ASCII.GetBytes(CryptoUtilities.HashUtilities.GetDecryptedResourceString(1192).ToString());

        /// <summary>
        /// Used whenever the key argument is null. Rijndael accepts 16, 24 or 32 bytes, and other
        /// lengths throw when the transform is created.
        /// </summary>
        private static byte[] defaultKey = Encoding.ASCII.GetBytes(CryptoUtilities.HashUtilities.GetDecryptedResourceString(1228).ToString());

        /// <summary>
        /// Null or empty text returns string.Empty rather than ciphertext. Otherwise the default
        /// CBC mode with PKCS7 padding rounds output up to whole 16-byte blocks: 5 UTF-8 bytes give
        /// 16 cipher bytes (24 Base64 characters), and exactly 16 bytes give 32, because a full
        /// padding block is added.
        /// </summary>
        internal static string EncryptString(string text, byte[] key = null)
        {
            if (!string.IsNullOrEmpty(text))
            {
                byte[] plainBytes = Encoding.UTF8.GetBytes(text);
                System.IO.MemoryStream outputStream = new System.IO.MemoryStream();
                using (outputStream)
                {
                    System.Security.Cryptography.SymmetricAlgorithm algorithm = Rijndael.Create();
                    using (algorithm)
                    {
                        System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(outputStream, algorithm.CreateEncryptor(key ?? defaultKey, initializationVector), System.Security.Cryptography.CryptoStreamMode.Write);
                        cryptoStream.Write(plainBytes, 0, plainBytes.Length);
                        // Closing the CryptoStream writes the final padded block. ToArray is read
                        // after this because a MemoryStream still returns its contents once
                        // closed; reading it earlier would miss the last block.
                        cryptoStream.Close();
                        byte[] encryptedBytes = outputStream.ToArray();
                        string result = Convert.ToBase64String(encryptedBytes);
                        return result;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Null or empty input returns null, unlike EncryptString, which returns an empty string.
        /// </summary>
        internal static byte[] EncryptBytes(byte[] data, byte[] key = null)
        {
            System.Security.Cryptography.SymmetricAlgorithm algorithm = Rijndael.Create();
            using (algorithm)
            {
                if (!(data != null))
                {
                    return null;
                }
                else if (!(data.Length > 0))
                {
                    return null;
                }
                System.IO.MemoryStream outputStream = new System.IO.MemoryStream();
                using (outputStream)
                {
                    System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(outputStream, algorithm.CreateEncryptor(key ?? defaultKey, initializationVector), System.Security.Cryptography.CryptoStreamMode.Write);
                    cryptoStream.Write(data, 0, data.Length);
                    cryptoStream.Close();
                    byte[] encryptedBytes = outputStream.ToArray();
                    return encryptedBytes;
                }
            }
        }

        /// <summary>
        /// Reverses EncryptString. The key must be the same one used for encryption, or null on
        /// both sides to use defaultKey.
        /// </summary>
        internal static string DecryptString(string encryptedText, byte[] key = null)
        {
            if (!string.IsNullOrEmpty(encryptedText))
            {
                // Text that is not valid Base64 throws FormatException here, before any decryption
                // happens.
                byte[] encryptedBytes = Convert.FromBase64String(encryptedText);
                System.IO.MemoryStream outputStream = new System.IO.MemoryStream();
                using (outputStream)
                {
                    System.Security.Cryptography.SymmetricAlgorithm algorithm = Rijndael.Create();
                    using (algorithm)
                    {
                        System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(outputStream, algorithm.CreateDecryptor(key ?? defaultKey, initializationVector), System.Security.Cryptography.CryptoStreamMode.Write);
                        cryptoStream.Write(encryptedBytes, 0, encryptedBytes.Length);
                        // Close removes the PKCS7 padding, so a wrong key or altered ciphertext
                        // usually fails here with CryptographicException rather than returning
                        // garbage.
                        cryptoStream.Close();
                        string result = Encoding.UTF8.GetString(outputStream.ToArray());
                        return result;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Reverses EncryptBytes with the same key rule, returning null for null or empty input.
        /// </summary>
        internal static byte[] DecryptBytes(byte[] data, byte[] key = null)
        {
            if (data != null)
            {
                if (data.Length > 0)
                {
                    System.IO.MemoryStream outputStream = new System.IO.MemoryStream();
                    using (outputStream)
                    {
                        System.Security.Cryptography.SymmetricAlgorithm algorithm = Rijndael.Create();
                        using (algorithm)
                        {
                            System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(outputStream, algorithm.CreateDecryptor(key ?? defaultKey, initializationVector), System.Security.Cryptography.CryptoStreamMode.Write);
                            cryptoStream.Write(data, 0, data.Length);
                            cryptoStream.Close();
                            byte[] decryptedBytes = outputStream.ToArray();
                            return decryptedBytes;
                        }
                    }
                }
            }
            return null;
        }
    }
}
