/*
 * Encrypts and decrypts strings and byte arrays with Rijndael, using a class-wide key and a fixed
 * IV unless the caller passes its own key. String methods go UTF-8 to cipher to Base64 and back;
 * byte methods work on raw arrays. Each call builds its own algorithm and streams, sharing only
 * the static key and IV.
 */
namespace CryptoHelpers {
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// 实用函数
    /// </summary>
    internal class RijndaelCipher {

        #region internal static string EncryptToBase64(string, byte[]) 加密

        /// <summary>
        /// With the IV fixed, a given plaintext and key always give the same ciphertext.
        /// </summary>
        private static byte[] iv = Encoding.ASCII.GetBytes("REPLACE_WITH_IV_");
        private static byte[] key = Encoding.ASCII.GetBytes("REPLACE_WITH_KEY");

        /// <summary>
        /// 加密
        /// </summary>
        internal static string EncryptToBase64(string plainText, byte[] decodingKey = null) {

            if (string.IsNullOrEmpty(plainText)) return string.Empty;

            var plainBytes = Encoding.UTF8.GetBytes(plainText);

            var cipherText = string.Empty;
            using (var symmetricKey = Rijndael.Create()) {
                using (var ms = new MemoryStream()) {
                    // Rijndael.Create defaults to a 128-bit block, CBC mode and PKCS7 padding; the
                    // key must be 128, 192 or 256 bits and the IV one block long, or
                    // CreateEncryptor throws.
                    using (var cs = new CryptoStream(ms, symmetricKey.CreateEncryptor(decodingKey ?? key, iv), CryptoStreamMode.Write)) {
                        cs.Write(plainBytes, 0, plainBytes.Length);
                        // Closing flushes the final padded block into ms, which ToArray can still
                        // read after the close. A 5-byte plaintext pads to one 16-byte block, 24
                        // Base64 characters; a 16-byte one gains a full padding block, giving 32
                        // bytes and 44 characters.
                        cs.Close();
                        cipherText = Convert.ToBase64String(ms.ToArray());
                    }
                }
            }
            return cipherText;
        }

        #endregion

        #region internal static string DecryptFromBase64(string, byte[]) 解密

        /// <summary>
        /// 解密
        /// </summary>
        internal static string DecryptFromBase64(string cipherText, byte[] decodingKey = null) {

            // Null or empty input gives an empty string, whereas the byte methods return null.
            if (string.IsNullOrEmpty(cipherText)) return string.Empty;

            // Throws FormatException if the text is not valid Base64.
            var cipherBytes = Convert.FromBase64String(cipherText);
            var plainText = string.Empty;
            using (var symmetricKey = Rijndael.Create()) {
                using (var ms = new MemoryStream()) {
                    using (var cs = new CryptoStream(ms, symmetricKey.CreateDecryptor(decodingKey ?? key, iv), CryptoStreamMode.Write)) {
                        cs.Write(cipherBytes, 0, cipherBytes.Length);
                        // Padding is checked as the last block is flushed, so a wrong key or
                        // damaged data usually throws CryptographicException here.
                        cs.Close();
                        plainText = Encoding.UTF8.GetString(ms.ToArray());
                    }
                }
            }
            return plainText;
        }

        #endregion

        #region internal static byte[] EncryptBytes(byte[], byte[]) 加密

        /// <summary>
        /// 加密
        /// </summary>
        internal static byte[] EncryptBytes(byte[] src, byte[] decodingKey = null) {
            // Null or empty input returns null rather than an empty array.
            if (src == null || src.Length == 0) return null;

            SymmetricAlgorithm symmetricKey = Rijndael.Create();
            MemoryStream ms = new MemoryStream();
            byte[] cipherText;
            try {
                using (var cs = new CryptoStream(ms, symmetricKey.CreateEncryptor(decodingKey ?? key, iv), CryptoStreamMode.Write)) {
                    cs.Write(src, 0, src.Length);
                    cs.Close();
                    cipherText = ms.ToArray();
                }
            }
            finally {
                // Stream and algorithm are disposed even when encryption throws, as a using block
                // would.
                ms?.Dispose();
                symmetricKey?.Dispose();
            }
            return cipherText;
        }

        #endregion

        #region internal static byte[] DecryptBytes(byte[], byte[]) 解密

        /// <summary>
        /// 解密
        /// </summary>
        internal static byte[] DecryptBytes(byte[] cipherBytes, byte[] decodingKey = null) {
            if (cipherBytes == null || cipherBytes.Length == 0) return null;

            SymmetricAlgorithm symmetricKey = Rijndael.Create();
            MemoryStream ms = new MemoryStream();
            byte[] plainText;
            try {
                // Output length is the input length minus the padding stripped on close.
                using (var cs = new CryptoStream(ms, symmetricKey.CreateDecryptor(decodingKey ?? key, iv), CryptoStreamMode.Write)) {
                    cs.Write(cipherBytes, 0, cipherBytes.Length);
                    cs.Close();
                    plainText = ms.ToArray();
                }
            }
            finally {
                ms?.Dispose();
                symmetricKey?.Dispose();
            }
            return plainText;
        }

        #endregion

        #region private string Checked & Unchecked

        /// <summary>
        /// 加密字符串：pwd
        /// </summary>
        private string Unchecked => EncryptToBase64("pwd");

        /// <summary>
        /// 加密字符串：pwdCheck
        /// </summary>
        private string Checked => EncryptToBase64("pwdCheck");

        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public RijndaelCipher() {
        }
    }
}
