/*
 * Encrypts and decrypts strings and byte arrays with Rijndael. The static constructor sets a fixed
 * initialization vector and a default key once, and the default key is used whenever the caller
 * passes no key. The string methods go through UTF-8 and Base64, so DecryptString reads the output
 * of EncryptString; the byte methods pair the same way on raw bytes. Each call creates a fresh
 * Rijndael instance and writes the input through a CryptoStream into a MemoryStream. Decryption
 * needs the same key that was used to encrypt.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;


namespace App.Cryptography
{
    class StringCipher
    {

        /// <summary>
        /// Every call in both directions shares this vector, so the same input and key always give
        /// the same output.
        /// </summary>
        private static readonly byte[] initVectorBytes;
        /// <summary>
        /// This value is passed as the key wherever keyBytes is null.
        /// </summary>
        private static readonly byte[] saltValueBytes;

        //Salt Key
        static StringCipher()
        {
            // CreateEncryptor and CreateDecryptor reject an IV whose length differs from the block
            // size, which is 128 bits for the Rijndael.Create default.
            initVectorBytes = Encoding.ASCII.GetBytes("IV_PLACEHOLDER16");
            // The length must be a valid Rijndael key size of 16, 24 or 32 bytes, or creating the
            // transform throws; the same rule applies to any keyBytes a caller passes.
            saltValueBytes = Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_0123456789ABCDEF");
        }


        //encrypt data
        internal static string EncryptString(string SData, byte[] keyBytes = null)
        {
            // Null and empty input both give an empty string rather than ciphertext.
            if (string.IsNullOrEmpty(SData))
                return string.Empty;


            byte[] dataByy = Encoding.UTF8.GetBytes(SData);

            using (Rijndael symmetric = Rijndael.Create())
            {
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, symmetric.CreateEncryptor(keyBytes ?? saltValueBytes, initVectorBytes), CryptoStreamMode.Write))
                    {
                        csEncrypt.Write(dataByy, 0, dataByy.Length);
                        // Close flushes the final padded block into msEncrypt, and
                        // MemoryStream.ToArray still works after the stream closes. For example,
                        // "hello" is 5 bytes, padded to one 16-byte block, which encodes as 24
                        // Base64 characters.
                        csEncrypt.Close();
                        return Convert.ToBase64String(msEncrypt.ToArray());
                    }
                }
            }
        }

        //Encrypt(byte[] array)
        internal static byte[] EncryptBytes(byte[] dataByte, byte[] keyBytes = null)
        {
            // Missing input returns null here, not an empty value as EncryptString does.
            if (dataByte == null || dataByte.Length == 0)
                return null;

            byte[] rData;

            using (Rijndael symmetric = Rijndael.Create())
            {
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, symmetric.CreateEncryptor(keyBytes ?? saltValueBytes, initVectorBytes), CryptoStreamMode.Write))
                    {
                        csEncrypt.Write(dataByte, 0, dataByte.Length);
                        csEncrypt.Close();
                        // The result is copied out before the using blocks dispose the streams.
                        rData = msEncrypt.ToArray();
                    }
                }
            }

            return rData;

        }

        //decrypt data
        internal static string DecryptString(string EData, byte[] keyBytes = null)
        {
            if (string.IsNullOrEmpty(EData))
                return string.Empty;

            // This throws FormatException when the text isn't valid Base64.
            byte[] dataBytes = Convert.FromBase64String(EData);

            using (Rijndael symmetric = Rijndael.Create())
            {
                using (MemoryStream msDecrypt = new MemoryStream())
                {
                    // Decryption also writes through the stream: ciphertext goes in and plaintext
                    // collects in msDecrypt.
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, symmetric.CreateDecryptor(keyBytes ?? saltValueBytes, initVectorBytes), CryptoStreamMode.Write))
                    {
                        csDecrypt.Write(dataBytes, 0, dataBytes.Length);
                        // Close processes the last block and removes its padding, so a wrong key
                        // or damaged ciphertext typically throws CryptographicException here.
                        csDecrypt.Close();
                        return Encoding.UTF8.GetString(msDecrypt.ToArray());
                    }
                }
            }
        }

        //Decrypt(byte[] array)
        internal static byte[] DecryptBytes(byte[] dataByte, byte[] keyBytes = null)
        {
            if (dataByte == null || dataByte.Length == 0)
                return null;

            byte[] rData = null;

            using (Rijndael symmetric = Rijndael.Create())
            {
                // The finally block below disposes this stream rather than a using statement, with
                // the same lifetime.
                MemoryStream msDecrypt = new MemoryStream();
                try
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, symmetric.CreateDecryptor(keyBytes ?? saltValueBytes, initVectorBytes), CryptoStreamMode.Write))
                    {
                        csDecrypt.Write(dataByte, 0, dataByte.Length);
                        csDecrypt.Close();
                        rData = msDecrypt.ToArray();
                    }
                }
                finally
                {
                    msDecrypt.Dispose();

                }
            }

            return rData;
        }
    }
}
