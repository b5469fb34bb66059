/*
 * Finds certificates in a certificate store by simple name, prints their details to the console,
 * and runs RSA operations with them. DecryptString encrypts UTF-8 text with a certificate's public
 * key and returns Base64. EncryptString takes Base64 ciphertext, decrypts it with the private key
 * and reads the bytes back as UTF-8, so the two methods form a round trip for one certificate that
 * holds its private key. The methods share no state; each casts its object arguments, so an
 * argument of the wrong type throws InvalidCastException.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace CertificateTools
{
    class CertificateHelper
    {
        /// <summary>
        /// Returns the first certificate whose subject simple name equals certName by exact,
        /// case-sensitive string comparison, or null when no certificate matches.
        /// </summary>
        public static X509Certificate2 FindCertificate(StoreLocation storeLocation, object certName)
        {
            // Get certificate from the store.
            X509Certificate2Collection certCollection;
            X509Certificate2 cert2 = null;
            X509Certificate2 cert;

            X509Store store = new X509Store(storeLocation); ;
            // The store is opened only when the operating system's major version is 6 or higher.
            if (System.Environment.OSVersion.Version.Major >= 6)
                store.Open(OpenFlags.ReadOnly);
            certCollection = store.Certificates;

            var enumerator = certCollection.GetEnumerator();
            while (enumerator.MoveNext())
            {
                cert = enumerator.Current;
                // Passing false to GetNameInfo reads the subject name, not the issuer name.
                if (cert.GetNameInfo(X509NameType.SimpleName, false) == (string)certName)
                {
                    cert2 = cert;
                    break;
                }
            }

            if (cert2 == null)
                System.Windows.MessageBox.Show("Hello" + (string)certName);

            store.Close();
            return cert2;
        }

        /// <summary>
        /// Prints each field after a blank line; a null argument throws before any output is
        /// written.
        /// </summary>
        public static void LogCertificateDetails(object certificate)
        {
            if (certificate == null)
                throw new Exception("Invalid certificate");

            X509Certificate2 cert = (X509Certificate2)certificate;
            Console.WriteLine("{0}Subject: {1}", Environment.NewLine, cert.Subject);
            Console.WriteLine("{0}Issuer: {1}", Environment.NewLine, cert.Issuer);
            Console.WriteLine("{0}Version: {1}", Environment.NewLine, cert.Version);
            Console.WriteLine("{0}Valid from: {1}", Environment.NewLine, cert.NotBefore);
            Console.WriteLine("{0}Valid to: {1}", Environment.NewLine, cert.NotAfter);
            Console.WriteLine("{0}Thumbprint: {1}", Environment.NewLine, cert.Thumbprint);
            Console.WriteLine("{0}Serial number: {1}", Environment.NewLine, cert.SerialNumber);
            Console.WriteLine("{0}Key algorithm: {1}", Environment.NewLine, cert.PublicKey.Oid.FriendlyName);
            Console.WriteLine("{0}Public key: {1}", Environment.NewLine, cert.PublicKey.EncodedKeyValue.Format(true));
            Console.WriteLine("{0}Raw data length: {1}", Environment.NewLine, cert.RawData.Length);
            Console.WriteLine("{0}Certificate: {1}", Environment.NewLine, cert.ToString(true));
            // ToXmlString(false) exports only the public RSA parameters.
            Console.WriteLine("{0}Public key XML: {1}", Environment.NewLine, cert.PublicKey.Key.ToXmlString(false));
        }

        /// <summary>
        /// Encrypts with PKCS#1 v1.5 padding, chosen by the false flag, and requires the public key
        /// to be an RSACryptoServiceProvider; text longer than the key allows makes Encrypt throw.
        /// </summary>
        public static string DecryptString(object cert, object text)
        {
            if (cert == null)
                throw new Exception("Invalid object passed as text");

            if (string.IsNullOrEmpty((string)text))
                throw new Exception("Invalid object passed as text");

            RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)((X509Certificate2)cert).PublicKey.Key;
            byte[] plainText = UTF8Encoding.UTF8.GetBytes((string)text);
            byte[] encryptedCipher = rsa.Encrypt(plainText, false);
            return Convert.ToBase64String(encryptedCipher);
        }

        /// <summary>
        /// Uses the same padding as DecryptString, so it reverses that method's output when given
        /// the same certificate.
        /// </summary>
        public static string EncryptString(object e, object o)
        {
            if (e == null)
                throw new Exception("Invalid object passed as text");
            else if (string.IsNullOrEmpty((string)o))
                throw new Exception("Invalid object passed as text");
            else if (((X509Certificate2)e).HasPrivateKey)
            {
                RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)((X509Certificate2)e).PrivateKey;

                byte[] cipher = Base64.base64Decode((string)o);
                byte[] result = rsa.Decrypt(cipher, false);
                // Bytes are read back as UTF-8, the same encoding used for encryption.
                return UTF8Encoding.UTF8.GetString(result);
            }
            // Reached only when the certificate has no private key.
            throw new Exception("Invalid object passed as text");
        }
    }
}
