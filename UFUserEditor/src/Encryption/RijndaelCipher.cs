/*
 * Encrypts and decrypts strings and byte arrays with Rijndael, using an IV and a fallback key that
 * the static constructor reads once from resource strings as ASCII bytes. The string methods turn
 * UTF-8 text into Base64 ciphertext and back, and the byte methods work on raw arrays. Each call
 * creates its own Rijndael instance and writes through a CryptoStream into a MemoryStream. The
 * buffer is read only after the CryptoStream has been closed. A null key argument always falls
 * back to the default key, so anything encrypted with a given key must be decrypted with that same
 * key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using StringResources;

namespace Encryption
{
    internal class RijndaelCipher
    {
        /// <summary>
        /// Shared by every call. Its length must equal the block size, which is 16 bytes for the
        /// default 128-bit Rijndael block, or CreateEncryptor and CreateDecryptor throw.
        /// </summary>
        private static byte[] iv;

        /// <summary>
        /// Used whenever a caller passes a null key. ASCII gives one byte per character, so the
        /// resource string must have 16, 24 or 32 characters to form a valid key length.
        /// </summary>
        private static byte[] defaultKey;

        /// <summary>
        /// Runs once, before the type is first used, so both fields are set before any encrypt or
        /// decrypt call reads them.
        /// </summary>
        static RijndaelCipher()
        {
            iv = Encoding.ASCII.GetBytes(ResourceKeys.GetString(2912));
            defaultKey = Encoding.ASCII.GetBytes(ResourceKeys.GetString(2948));
        }

        public RijndaelCipher()
        {
        }

        /// <summary>
        /// Returns the same Base64 text on every call, because the key and IV never change between
        /// calls.
        /// </summary>
        private string Unchecked
        {
            get
            {
                return EncryptToBase64(ResourceKeys.GetString(2866), null);
            }
        }

        private string Checked
        {
            get
            {
                return EncryptToBase64(ResourceKeys.GetString(2892), null);
            }
        }

        /// <summary>
        /// Encodes the text as UTF-8, encrypts it and returns Base64. Null or empty input returns
        /// an empty string instead of ciphertext, and DecryptFromBase64 maps an empty string back
        /// to empty. With the default PKCS7 padding, 5 input bytes become 16 cipher bytes, which is
        /// 24 Base64 characters. Exactly 16 input bytes become 32 cipher bytes, because a full
        /// padding block is added.
        /// </summary>
        internal static string EncryptToBase64(string obj, byte[] key = null)
        {
            if (string.IsNullOrEmpty(obj))
            {
                return string.Empty;
            }

            byte[] bytes = Encoding.UTF8.GetBytes(obj);
            SymmetricAlgorithm rijndael = Rijndael.Create();
            try
            {
                MemoryStream memoryStream = new MemoryStream();
                try
                {
                    CryptoStream cryptoStream = new CryptoStream(memoryStream, rijndael.CreateEncryptor(key ?? defaultKey, iv), CryptoStreamMode.Write);
                    cryptoStream.Write(bytes, 0, bytes.Length);
                    // Closing flushes the final padded block into memoryStream, so reading the
                    // buffer before this would lose that block. ToArray still works after the
                    // close has also closed memoryStream.
                    cryptoStream.Close();
                    return Convert.ToBase64String(memoryStream.ToArray());
                }
                finally
                {
                    if (memoryStream != null)
                    {
                        ((IDisposable)memoryStream).Dispose();
                    }
                }
            }
            finally
            {
                if (rijndael != null)
                {
                    ((IDisposable)rijndael).Dispose();
                }
            }
        }

        /// <summary>
        /// Works like EncryptToBase64 on raw bytes with no Base64 step. Null or empty input returns
        /// null rather than an empty array.
        /// </summary>
        internal static byte[] EncryptBytes(byte[] obj, byte[] key = null)
        {
            if (obj == null || obj.Length == 0)
            {
                return null;
            }

            SymmetricAlgorithm rijndael = Rijndael.Create();
            try
            {
                MemoryStream memoryStream = new MemoryStream();
                try
                {
                    CryptoStream cryptoStream = new CryptoStream(memoryStream, rijndael.CreateEncryptor(key ?? defaultKey, iv), CryptoStreamMode.Write);
                    cryptoStream.Write(obj, 0, obj.Length);
                    cryptoStream.Close();
                    return memoryStream.ToArray();
                }
                finally
                {
                    if (memoryStream != null)
                    {
                        ((IDisposable)memoryStream).Dispose();
                    }
                }
            }
            finally
            {
                if (rijndael != null)
                {
                    ((IDisposable)rijndael).Dispose();
                }
            }
        }

        /// <summary>
        /// Reverses EncryptToBase64 and needs the same key. Text that is not valid Base64 throws a
        /// FormatException. A wrong key or altered ciphertext usually surfaces as a
        /// CryptographicException when the padding is checked.
        /// </summary>
        internal static string DecryptFromBase64(string obj, byte[] key = null)
        {
            if (string.IsNullOrEmpty(obj))
            {
                return string.Empty;
            }

            byte[] inArray = Convert.FromBase64String(obj);
            MemoryStream memoryStream = new MemoryStream();
            try
            {
                SymmetricAlgorithm rijndael = Rijndael.Create();
                try
                {
                    CryptoStream cryptoStream = new CryptoStream(memoryStream, rijndael.CreateDecryptor(key ?? defaultKey, iv), CryptoStreamMode.Write);
                    cryptoStream.Write(inArray, 0, inArray.Length);
                    // The final block is decrypted and its padding is checked here. This must
                    // finish before memoryStream is read below.
                    cryptoStream.Close();
                }
                finally
                {
                    if (rijndael != null)
                    {
                        ((IDisposable)rijndael).Dispose();
                    }
                }

                // The plaintext is already in memoryStream, so disposing the algorithm first does
                // not affect this read.
                return Encoding.UTF8.GetString(memoryStream.ToArray());
            }
            finally
            {
                if (memoryStream != null)
                {
                    ((IDisposable)memoryStream).Dispose();
                }
            }
        }

        /// <summary>
        /// Reverses EncryptBytes with the same key. Null or empty input returns null.
        /// </summary>
        internal static byte[] DecryptBytes(byte[] obj, byte[] key = null)
        {
            if (obj == null || obj.Length == 0)
            {
                return null;
            }

            MemoryStream memoryStream = new MemoryStream();
            try
            {
                SymmetricAlgorithm rijndael = Rijndael.Create();
                try
                {
                    CryptoStream cryptoStream = new CryptoStream(memoryStream, rijndael.CreateDecryptor(key ?? defaultKey, iv), CryptoStreamMode.Write);
                    cryptoStream.Write(obj, 0, obj.Length);
                    cryptoStream.Close();
                }
                finally
                {
                    if (rijndael != null)
                    {
                        ((IDisposable)rijndael).Dispose();
                    }
                }

                // The decrypted bytes stay readable even though the closed CryptoStream also
                // closed memoryStream.
                return memoryStream.ToArray();
            }
            finally
            {
                if (memoryStream != null)
                {
                    ((IDisposable)memoryStream).Dispose();
                }
            }
        }
    }
}
