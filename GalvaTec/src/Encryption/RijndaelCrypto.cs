/*
 * Encrypts and decrypts strings and byte arrays with a Rijndael cipher built from the fixed byte
 * arrays below. An optional iv argument replaces passwordInitVector, and decrypting needs the same
 * iv that was used to encrypt. String methods work on UTF-8 text and Base64 ciphertext; byte
 * methods take and return raw bytes.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Encryption
{
    class RijndaelCrypto
    {
        const string EncryptionKey = "#$%^^alldjiei$%9`~#r%jtjjjs(_)4444666tjdmdmn$$@!$";
        /// <summary>
        /// The ASCII bytes of EncryptionKey are passed as the second argument of every
        /// CreateEncryptor and CreateDecryptor call here.
        /// </summary>
        static byte[] abc = Encoding.ASCII.GetBytes(EncryptionKey);
        /// <summary>
        /// Used as the first argument of those calls whenever the caller's iv is null.
        /// </summary>
        static byte[] passwordInitVector = System.Text.Encoding.ASCII.GetBytes("HCl61405");
        /// <summary>
        /// Both properties run Encrypt on a constant string each time they are read, using the
        /// default passwordInitVector.
        /// </summary>
        private string Unchecked { get { return Encrypt("g8FoQHbDiDw="); } }
        private string Checked { get { return Encrypt("L2AzBG4CIG8="); } }

        internal static string Encrypt(string encryptString, byte[] iv = null)
        {
            if (!string.IsNullOrEmpty(encryptString))
            {
                byte[] clearBytes = Encoding.UTF8.GetBytes(encryptString);
                using (Rijndael encryptor = Rijndael.Create())
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // CreateEncryptor takes the key first and the IV second, so iv (or
                        // passwordInitVector) fills the key slot and abc fills the IV slot.
                        using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateEncryptor(iv ?? passwordInitVector, abc), CryptoStreamMode.Write))
                        {
                            cs.Write(clearBytes, 0, clearBytes.Length);
                            // Closing the CryptoStream writes the final padded block into ms;
                            // ToArray before this would miss it.
                            cs.Close();
                        }
                        return Convert.ToBase64String(ms.ToArray());
                    }
                }
            }
            else
            {
                // Null or empty input gives an empty string, not an exception.
                return string.Empty;
            }
        }
        /// <summary>
        /// Null or empty input returns null here, not an empty array.
        /// </summary>
        internal static byte[] EncryptBytes(byte[] clearBytes, byte[] iv = null)
        {
            if (clearBytes != null && clearBytes.Length > 0)
            {
                using (Rijndael encryptor = Rijndael.Create())
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateEncryptor(iv ?? passwordInitVector, abc), CryptoStreamMode.Write))
                        {
                            cs.Write(clearBytes, 0, clearBytes.Length);
                            cs.Close();
                        }
                        return ms.ToArray();
                    }
                }
            }
            else
            {
                return null;
            }
        }

        internal static string Decrypt(string decryptString, byte[] iv = null)
        {
            if (!string.IsNullOrEmpty(decryptString))
            {
                using (Rijndael decryptor = Rijndael.Create())
                {
                    using (MemoryStream ms = new MemoryStream())
                    {

                        // Throws FormatException if the input is not valid Base64.
                        byte[] cipherBytes = Convert.FromBase64String(decryptString);
                        using (CryptoStream cs = new CryptoStream(ms, decryptor.CreateDecryptor(iv ?? passwordInitVector, abc), CryptoStreamMode.Write))
                        {
                            cs.Write(cipherBytes, 0, cipherBytes.Length);
                            cs.Close();
                        }
                        // The bytes are read as UTF-8, matching how Encrypt turned the text into
                        // bytes.
                        return Encoding.UTF8.GetString(ms.ToArray());

                    }
                }
            }
            else
            {
                return string.Empty;
            }

        }

        internal static byte[] DecryptBytes(byte[] cipherBytes, byte[] iv = null)
        {
            if (cipherBytes != null)
            {
                using (Rijndael decryptor = Rijndael.Create())
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // An empty array returns null, the same result as a null array.
                        if (cipherBytes.Length == 0)
                        {
                            return null;
                        }
                        using (CryptoStream cs = new CryptoStream(ms, decryptor.CreateDecryptor(iv ?? passwordInitVector, abc), CryptoStreamMode.Write))
                        {
                            cs.Write(cipherBytes, 0, cipherBytes.Length);
                            cs.Close();
                        }
                        return ms.ToArray();

                    }
                }
            }
            else
            {
                return null;
            }
        }
    }
}
