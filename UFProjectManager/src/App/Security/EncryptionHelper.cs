/*
 * Encrypts and decrypts byte arrays and strings with Rijndael, using one static IV and one static
 * default key that the static constructor sets before first use. Each method makes a new cipher,
 * writes its input through a write-mode CryptoStream into a MemoryStream, and closes that stream
 * before reading the result. The string methods wrap this with UTF-8 and Base64, so DecryptString
 * can only read EncryptString output made with the same key.
 */
namespace App.Security
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    internal class EncryptionHelper
    {

        /// <summary>
        /// No code changes these after the static constructor runs, so the same key and input
        /// always give the same ciphertext.
        /// </summary>
        private static Byte[] IV;
        private static Byte[] salt;
        /// <summary>
        /// Null or empty data returns null. A key from the caller replaces the default key, but the
        /// IV never changes.
        /// </summary>
        internal static byte[] EncryptBytes(byte[] data, byte[] key = null)
        {
            if ((data == null) || (data.Length == 0))
                return null;
            byte[] encryptedData = null;

            using (var cypher = Rijndael.Create())
                try
                {
                    using (var fStream = new MemoryStream())
                    {

                        using (var cStream = new CryptoStream(fStream, cypher.CreateEncryptor(key ?? salt, IV), CryptoStreamMode.Write))
                        {
                            cStream.Write(data, 0, data.Length);

                            // Closing writes the last padded block into fStream, and reading
                            // before this would lose it. With the default 16-byte block and PKCS7
                            // padding, 5 input bytes give 16 output bytes and 16 give 32.
                            cStream.Close();
                            encryptedData = fStream.ToArray();
                        }
                    }
                }
                finally
                {
                    if (cypher != null)
                        ((IDisposable)cypher).Dispose();
                }
            return encryptedData;

        }
        /// <summary>
        /// Unlike EncryptBytes, null or empty text returns string.Empty, not null.
        /// </summary>
        internal static string EncryptString(string plainText, byte[] key = null)
        {
            if (string.IsNullOrEmpty(plainText))
                return string.Empty;
            byte[] plainBytes = System.Text.Encoding.UTF8.GetBytes(plainText);

            using (var cypher = Rijndael.Create())
                try
                {
                    using (MemoryStream fsCrypt = new MemoryStream())
                    {
                        using (CryptoStream cStream = new CryptoStream(fsCrypt, cypher.CreateEncryptor(key ?? salt, IV), CryptoStreamMode.Write))
                        {
                            cStream.Write(plainBytes, 0, plainBytes.Length);
                            cStream.Close();
                            return Convert.ToBase64String(fsCrypt.ToArray());
                        }
                    }
                }
                finally
                {
                    if (cypher != null)
                        ((IDisposable)cypher).Dispose();
                }
        }
        /// <summary>
        /// Needs the same key, or the same default key, that encrypted the data.
        /// </summary>
        internal static byte[] DecryptBytes(byte[] data, byte[] key = null)
        {
            if ((data == null) || (data.Length == 0))
                return null;
            byte[] decryptedData = null;

            using (var cypher = Rijndael.Create())
                try
                {
                    using (var fStream = new MemoryStream())
                    {

                        using (var cStream = new CryptoStream(fStream, cypher.CreateDecryptor(key ?? salt, IV), CryptoStreamMode.Write))
                        {
                            cStream.Write(data, 0, data.Length);
                            // Closing decrypts the last block and removes the padding, so a wrong
                            // key or damaged data usually throws CryptographicException here.
                            // ToArray still works on fStream after this closes it.
                            cStream.Close();
                            decryptedData = fStream.ToArray();
                        }
                    }
                }
                finally
                {
                    if (cypher != null)
                        ((IDisposable)cypher).Dispose();
                }
            return decryptedData;

        }

        internal static string DecryptString(string data, byte[] key = null)
        {

            // Declare fields
            Byte[] cipherBytes = null;
            // Check input
            if (string.IsNullOrEmpty(data))
                return string.Empty;
            // Text that is not valid Base64 throws FormatException here, before any decryption.
            cipherBytes = Convert.FromBase64String(data);
            // Declare cypher instance
            using (var cypher = Rijndael.Create())
                try
                {
                    using (MemoryStream fStream = new MemoryStream())
                    {

                        using (CryptoStream cStream = new CryptoStream(fStream, cypher.CreateDecryptor(key ?? salt, IV), CryptoStreamMode.Write))
                        {
                            cStream.Write(cipherBytes, 0, cipherBytes.Length);

                            cStream.Close();
                          return Encoding.UTF8.GetString(fStream.ToArray());  
                        }
                    }
                }
                finally
                {
                    if (cypher != null)
                        ((IDisposable)cypher).Dispose();
                }
        }
        /// <summary>
        /// The ASCII byte count of each literal sets the key and IV lengths, and these must be
        /// sizes Rijndael accepts or creating the encryptor throws.
        /// </summary>
        static EncryptionHelper()
        {
            salt = Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_");

            IV = Encoding.ASCII.GetBytes("IV_PLACEHOLDER__");
        }
    }
}
