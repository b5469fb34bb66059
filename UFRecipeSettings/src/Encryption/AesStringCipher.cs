/*
 * Encrypts and decrypts strings and byte arrays with a Rijndael algorithm in its default CBC mode
 * with PKCS7 padding. The key and IV are loaded once from ByteCipher by the static constructor.
 * Callers may pass their own key, but the shared IV is always used. Strings go through UTF-8,
 * ciphertext and Base64, and Decrypt reverses that chain, so Encrypt output decrypts only with the
 * same key. Each call creates and disposes its own algorithm instance; the static key and IV are
 * the only shared state.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Encryption
{
    internal class AesStringCipher
    {
        /// <summary>
        /// Set once by the static constructor; no method accepts a different IV.
        /// </summary>
        private static byte[] IV;
        private static byte[] KEY;

        /// <summary>
        /// Recomputed on every get. Because the key and IV are fixed, each get yields the same
        /// Base64 text.
        /// </summary>
        private string Unchecked => AesStringCipher.Encrypt(App.Security.ByteCipher.LoadEncryptedString(1018));

        private string Checked => AesStringCipher.Encrypt(App.Security.ByteCipher.LoadEncryptedString(1044));

        /// <summary>
        /// A non-null b replaces KEY, and a null or empty a returns an empty string. For example,
        /// "hello" is 5 bytes, which padding fills to one 16-byte block and 24 Base64 characters.
        /// </summary>
        internal static string Encrypt(string a, byte[] b = null)
        {
            if (!(!string.IsNullOrEmpty(a)))
            {
                return string.Empty;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(a);
            SymmetricAlgorithm symmetricAlgorithm = Rijndael.Create();
            try
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, symmetricAlgorithm.CreateEncryptor(b ?? KEY, IV), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(bytes, 0, bytes.Length);
                        // Closing flushes the final padded block into memoryStream; reading
                        // ToArray before this would lose it.
                        cryptoStream.Close();
                        return Convert.ToBase64String(memoryStream.ToArray());
                    }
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
        /// Same as Encrypt but on raw bytes with no Base64 step. Null or empty input returns null
        /// rather than an empty array.
        /// </summary>
        internal static byte[] EncryptBytes(byte[] input, byte[] k = null)
        {
            if (input == null || input.Length == 0)
            {
                return null;
            }

            SymmetricAlgorithm symmetricAlgorithm = Rijndael.Create();
            try
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, symmetricAlgorithm.CreateEncryptor(k ?? KEY, IV), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(input, 0, input.Length);
                        cryptoStream.Close();
                        return memoryStream.ToArray();
                    }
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
        /// Ciphertext is written into a decryptor and the plaintext collects in stream. A wrong key
        /// or altered data usually fails the padding check and throws CryptographicException when
        /// the crypto stream closes.
        /// </summary>
        internal static string Decrypt(string a, byte[] b = null)
        {
            if (!(!string.IsNullOrEmpty(a)))
            {
                return string.Empty;
            }
            byte[] array = Convert.FromBase64String(a);
            string @string;
            using (MemoryStream stream = new MemoryStream())
            {
                SymmetricAlgorithm symmetricAlgorithm = Rijndael.Create();
                try
                {
                    using (CryptoStream cryptoStream = new CryptoStream((Stream)stream, symmetricAlgorithm.CreateDecryptor(b ?? KEY, IV), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(array, 0, array.Length);
                        cryptoStream.Close();
                    }
                }
                finally
                {
                    if (symmetricAlgorithm != null)
                    {
                        ((IDisposable)symmetricAlgorithm).Dispose();
                    }
                }
                // Read only after the crypto stream has closed, so the last block is included with
                // its padding removed.
                @string = Encoding.UTF8.GetString(stream.ToArray());
            }
            return @string;
        }

        /// <summary>
        /// Null and empty input both return null, through different branches.
        /// </summary>
        internal static byte[] DecryptBytes(byte[] input, byte[] k = null)
        {
            if (input != null)
            {
                if (input.Length == 0)
                {
                    return null;
                }
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    SymmetricAlgorithm symmetricAlgorithm = Rijndael.Create();
                    try
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, symmetricAlgorithm.CreateDecryptor(k ?? KEY, IV), CryptoStreamMode.Write))
                        {
                            cryptoStream.Write(input, 0, input.Length);
                            cryptoStream.Close();
                            // The Close above has already flushed and unpadded the last block, so
                            // ToArray holds the full plaintext.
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
            }
            return null;
        }

        /// <summary>
        /// Runs once before the class is first used. The ASCII byte counts of the two loaded
        /// strings set the IV and key sizes. An invalid size shows up as an exception at the first
        /// CreateEncryptor or CreateDecryptor call.
        /// </summary>
        static AesStringCipher()
        {
            IV = Encoding.ASCII.GetBytes(App.Security.ByteCipher.LoadEncryptedString(1064));
            KEY = Encoding.ASCII.GetBytes(App.Security.ByteCipher.LoadEncryptedString(1100));
        }
    }
}
