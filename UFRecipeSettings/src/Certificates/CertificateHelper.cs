/*
 * Looks up an X.509 certificate in a store by its exact subject string, writes its fields to the
 * console, and uses its RSA key pair to turn strings into Base64 ciphertext and back.
 * FindCertificate supplies the certificate the other methods take. EncryptWithCertificate needs
 * only the public key, while DecryptWithCertificate also requires HasPrivateKey. Text travels as
 * UTF-8 bytes, then RSA with PKCS#1 v1.5 padding (the false fOAEP argument), then Base64. The
 * static methods share no state.
 */
using System;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace Certificates
{
    class CertificateHelper
    {
        /// <summary>
        /// Returns the first certificate in enumeration order whose Subject equals certSubjectName
        /// by ordinal string comparison, so "CN=Foo" does not match "CN=Foo, O=Bar". With no match
        /// it writes a console message built around the name and returns null, so callers must
        /// check. The finally closes the store on both the early return and the not-found path.
        /// </summary>
        public static X509Certificate2 FindCertificate(StoreLocation certstoreLocation, string certSubjectName)
        {
            X509Certificate2 certificateFromStore;
            X509Store x509Store = new X509Store(certstoreLocation);
            try
            {
                x509Store.Open(OpenFlags.ReadOnly);
                X509Certificate2Enumerator enumerator = x509Store.Certificates.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    X509Certificate2 current = enumerator.Current;
                    if (current.Subject != certSubjectName)
                    {
                        continue;
                    }
                    certificateFromStore = current;
                    return certificateFromStore;
                }
                Console.WriteLine(App.Security.ByteCipher.LoadEncryptedString(1168) + certSubjectName + App.Security.ByteCipher.LoadEncryptedString(1218));
                certificateFromStore = null;
            }
            finally
            {
                x509Store.Close();
            }
            return certificateFromStore;
        }

        /// <summary>
        /// Each line passes Environment.NewLine and one field value as the two format arguments to
        /// a format string loaded from ByteCipher. A null certificate throws instead of printing.
        /// </summary>
        public static void DisplayCertificate(X509Certificate2 cert)
        {
            if (cert != null)
            {
                Console.WriteLine(App.Security.ByteCipher.LoadEncryptedString(1324), (object)Environment.NewLine, (object)cert.Subject);
                Console.WriteLine(App.Security.ByteCipher.LoadEncryptedString(1364), (object)Environment.NewLine, (object)cert.Issuer);
                Console.WriteLine(App.Security.ByteCipher.LoadEncryptedString(1402), (object)Environment.NewLine, (object)cert.Version);
                Console.WriteLine(App.Security.ByteCipher.LoadEncryptedString(1442), (object)Environment.NewLine, (object)cert.NotBefore);
                Console.WriteLine(App.Security.ByteCipher.LoadEncryptedString(1488), (object)Environment.NewLine, (object)cert.NotAfter);
                Console.WriteLine(App.Security.ByteCipher.LoadEncryptedString(1536), (object)Environment.NewLine, (object)cert.Thumbprint);
                Console.WriteLine(App.Security.ByteCipher.LoadEncryptedString(1582), (object)Environment.NewLine, (object)cert.SerialNumber);
                Console.WriteLine(App.Security.ByteCipher.LoadEncryptedString(1634), (object)Environment.NewLine, (object)cert.PublicKey.Oid.FriendlyName);
                Console.WriteLine(App.Security.ByteCipher.LoadEncryptedString(1686), (object)Environment.NewLine, (object)cert.PublicKey.EncodedKeyValue.Format(true));
                Console.WriteLine(App.Security.ByteCipher.LoadEncryptedString(1746), (object)Environment.NewLine, (object)cert.RawData.Length);
                Console.WriteLine(App.Security.ByteCipher.LoadEncryptedString(1802), (object)Environment.NewLine, (object)cert.ToString(true));
                // ToXmlString(false) exports only the public parameters, so no private key
                // material is printed.
                Console.WriteLine(App.Security.ByteCipher.LoadEncryptedString(1870), (object)Environment.NewLine, (object)cert.PublicKey.Key.ToXmlString(false));
                return;
            }
            throw new Exception(App.Security.ByteCipher.LoadEncryptedString(1250));
        }

        public static string EncryptWithCertificate(X509Certificate2 cert, string stringToEncrypt)
        {
            if (cert != null && !string.IsNullOrEmpty(stringToEncrypt))
            {
                // The cast assumes an RSA key; a certificate with another key type fails here with
                // InvalidCastException.
                RSACryptoServiceProvider rSACryptoServiceProvider = (RSACryptoServiceProvider)cert.PublicKey.Key;
                byte[] bytes = Encoding.UTF8.GetBytes(stringToEncrypt);
                // PKCS#1 v1.5 limits the plaintext to the key size in bytes minus 11. For a
                // 2048-bit key that is 245 UTF-8 bytes. The ciphertext is always 256 bytes for
                // that key, which gives 344 Base64 characters.
                string base64String = Convert.ToBase64String(rSACryptoServiceProvider.Encrypt(bytes, false));
                return base64String;
            }
            // A null certificate and a null or empty string both throw here.
            throw new Exception(App.Security.ByteCipher.LoadEncryptedString(1946));
        }

        public static string DecryptWithCertificate(X509Certificate2 cert, string stringToDecrypt)
        {
            // Null or empty input is checked before the private key, so each case raises its own
            // message.
            if (cert != null && !string.IsNullOrEmpty(stringToDecrypt))
            {
                if (!cert.HasPrivateKey)
                {
                    throw new Exception(App.Security.ByteCipher.LoadEncryptedString(2198));
                }
            }
            else
            {
                throw new Exception(App.Security.ByteCipher.LoadEncryptedString(2072));
            }
            // Input must be Base64 as produced by EncryptWithCertificate; other text throws
            // FormatException.
            byte[] bytes = Convert.FromBase64String(stringToDecrypt);
            RSACryptoServiceProvider rSACryptoServiceProvider = (RSACryptoServiceProvider)cert.PrivateKey;
            byte[] bytes2 = rSACryptoServiceProvider.Decrypt(bytes, false);
            return Encoding.UTF8.GetString(bytes2);
        }
    }
}
