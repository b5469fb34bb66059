/*
 * Encrypts and decrypts strings and byte arrays with Rijndael, using a shared IV and a default key
 * set once by the static constructor. String methods exchange UTF-8 text for Base64 ciphertext,
 * and byte methods exchange raw arrays. Every method accepts an optional key that replaces the
 * default, so decryption only succeeds with the same key used to encrypt.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;


namespace StringEncryption
{
    internal class RijndaelHelper
    {
        /// <summary>
        /// Default key, used whenever a caller passes no key; its 32 bytes select 256-bit
        /// encryption.
        /// </summary>
        private static byte[] AES_KEY;

        /// <summary>
        /// Shared IV used for every operation, so the same plaintext and key always yield the same
        /// ciphertext.
        /// </summary>
        private static byte[] AES_IV;
        internal static string EncryptString(string text, byte[] key = null)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            byte[] src;

            // Rijndael.Create defaults to a 128-bit block, CBC mode and PKCS7 padding, so a 5-byte
            // input pads to 16 bytes and encodes as 24 Base64 characters.
            using (SymmetricAlgorithm cipher = Rijndael.Create())
            {
                src = Encoding.UTF8.GetBytes(text);

                using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                {
                    using (
                        System.Security.Cryptography.CryptoStream c_stream = new System.Security.Cryptography.CryptoStream(
                                stream, cipher.CreateEncryptor(key ?? AES_KEY, AES_IV),
                                System.Security.Cryptography.CryptoStreamMode.Write))
                    {
                        c_stream.Write(src, 0, src.Length);
                        // Closing flushes the final padded block into the memory stream; reading
                        // the stream before this would miss it.
                        c_stream.Close();
                    }
                    string re = Convert.ToBase64String(stream.ToArray());
                    return re;
                }
            }
        }
        internal static byte[] EncryptBytes(byte[] data, byte[] key = null)
        {
            // Null or empty input returns null, unlike EncryptString, which returns an empty
            // string.
            if (data == null || data.Length <= 0)
                return null;

            using (SymmetricAlgorithm cipher = Rijndael.Create())
            {
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                using (
                    System.Security.Cryptography.CryptoStream c_stream = new System.Security.Cryptography.CryptoStream(
                            stream, cipher.CreateEncryptor(key ?? AES_KEY, AES_IV),
                            System.Security.Cryptography.CryptoStreamMode.Write))
                {
                    c_stream.Write(data, 0, data.Length);
                    c_stream.Close();
                    // ToArray still returns the written bytes even though closing the CryptoStream
                    // also closed the memory stream.
                    var re=stream.ToArray();
                    return re;
                }
            }
            
        }




        internal static string DecryptString(string cipherText, byte[] key = null)
        {
            if (string.IsNullOrEmpty(cipherText))
                return string.Empty;
            byte[] src = Convert.FromBase64String(cipherText);
            using (MemoryStream stream = new MemoryStream())
            using (SymmetricAlgorithm cipher = Rijndael.Create())
            {
                using (CryptoStream c_stream = new CryptoStream(stream,
                    cipher.CreateDecryptor(key ?? AES_KEY, AES_IV), CryptoStreamMode.Write))
                {
                    c_stream.Write(src, 0, src.Length);
                    // Closing strips and checks the padding; a wrong key or corrupted input
                    // usually surfaces here as a CryptographicException.
                    c_stream.Close();
                }
                // Ciphertext that decrypts to bytes that are not valid UTF-8 produces replacement
                // characters rather than an error.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
        internal static byte[] DecryptBytes(byte[] cipherText, byte[] key = null)
        {
            if (cipherText == null || cipherText.Length <= 0)
                return null;
            using (MemoryStream stream = new MemoryStream())
            using (SymmetricAlgorithm cipher = Rijndael.Create())
            {
                using (CryptoStream c_stream = new CryptoStream(stream,
                    cipher.CreateDecryptor(key ?? AES_KEY, AES_IV), CryptoStreamMode.Write))
                {
                    c_stream.Write(cipherText, 0, cipherText.Length);
                    c_stream.Close();
                }
                return stream.ToArray();


            }
        }
        /// <summary>
        /// Runs once before first use, so the default key and IV exist before any method needs
        /// them.
        /// </summary>
        static RijndaelHelper()
        {
            string k3 = "KEY_PLACEHOLDER_32_CHARACTERS___";
            string v3 = "IV_PLACEHOLDER16";

            AES_KEY = Encoding.ASCII.GetBytes(k3);
            AES_IV = Encoding.ASCII.GetBytes(v3);
        }
    }
}
