/*
 * Finds a certificate in a certificate store, prints its details to the console, and encrypts or
 * decrypts short strings with its RSA key. Ciphertext moves between the two RSA methods as Base64.
 * Encryption needs only the public key, while decryption needs a certificate that holds the
 * private key.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using StringResources;

namespace Security
{
    internal class CertificateLocator
    {
        public CertificateLocator()
        {
        }

        /// <summary>
        /// Opens the store read-only and returns the first certificate whose Subject string equals
        /// the argument exactly. The argument must be the full distinguished name as Subject
        /// formats it, and the comparison is case-sensitive.
        /// </summary>
        public static X509Certificate2 FindCertificate(StoreLocation storeLocation, string issuerName)
        {
            X509Store x509Store = new X509Store(storeLocation);
            x509Store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection certificates = x509Store.Certificates;
            X509Certificate2 result = null;
            X509Certificate2Enumerator enumerator = certificates.GetEnumerator();
            while (enumerator.MoveNext())
            {
                X509Certificate2 current = enumerator.Current;
                if (current.Subject == issuerName)
                {
                    result = current;
                    break;
                }
            }

            // No match prints a message and returns null, so callers must check the result before
            // using it.
            if (result == null)
            {
                Console.WriteLine(ResourceKeys.GetString(3016) + issuerName + ResourceKeys.GetString(3066));
            }

            x509Store.Close();
            return result;
        }

        /// <summary>
        /// Throws on null. Each line passes Environment.NewLine as the first format argument and
        /// the certificate value as the second. ToXmlString(false) prints only the public key
        /// parameters.
        /// </summary>
        public static void PrintCertificateDetails(X509Certificate2 cert)
        {
            if (cert == null)
            {
                throw new Exception(ResourceKeys.GetString(3098));
            }

            Console.WriteLine(ResourceKeys.GetString(3172), Environment.NewLine, cert.Subject);
            Console.WriteLine(ResourceKeys.GetString(3212), Environment.NewLine, cert.Issuer);
            Console.WriteLine(ResourceKeys.GetString(3250), Environment.NewLine, cert.Version);
            Console.WriteLine(ResourceKeys.GetString(3290), Environment.NewLine, cert.NotBefore);
            Console.WriteLine(ResourceKeys.GetString(3336), Environment.NewLine, cert.NotAfter);
            Console.WriteLine(ResourceKeys.GetString(3384), Environment.NewLine, cert.Thumbprint);
            Console.WriteLine(ResourceKeys.GetString(3430), Environment.NewLine, cert.SerialNumber);
            Console.WriteLine(ResourceKeys.GetString(3482), Environment.NewLine, cert.PublicKey.Oid.FriendlyName);
            Console.WriteLine(ResourceKeys.GetString(3534), Environment.NewLine, cert.PublicKey.EncodedKeyValue.Format(true));
            Console.WriteLine(ResourceKeys.GetString(3594), Environment.NewLine, cert.RawData.Length);
            Console.WriteLine(ResourceKeys.GetString(3650), Environment.NewLine, cert.ToString(true));
            Console.WriteLine(ResourceKeys.GetString(3718), Environment.NewLine, cert.PublicKey.Key.ToXmlString(false));
        }

        public static string EncryptWithCertificate(X509Certificate2 cert, string plainString)
        {
            if (cert == null || string.IsNullOrEmpty(plainString))
            {
                throw new Exception(ResourceKeys.GetString(3794));
            }

            // The cast throws if the certificate's key is not an RSACryptoServiceProvider, for
            // example when the key is not RSA.
            RSACryptoServiceProvider rsacryptoServiceProvider = (RSACryptoServiceProvider)cert.PublicKey.Key;
            byte[] bytes = Encoding.UTF8.GetBytes(plainString);
            // Passing false selects PKCS#1 v1.5 padding. With a 2048-bit key the input can be at
            // most 245 bytes, and the output is 256 bytes, which is 344 Base64 characters.
            return Convert.ToBase64String(rsacryptoServiceProvider.Encrypt(bytes, false));
        }

        public static string DecryptWithCertificate(X509Certificate2 cert, string encryptedString)
        {
            if (cert == null || string.IsNullOrEmpty(encryptedString))
            {
                throw new Exception(ResourceKeys.GetString(3920));
            }

            // Decryption needs the private key, so a certificate loaded without one is rejected
            // here.
            if (!cert.HasPrivateKey)
            {
                throw new Exception(ResourceKeys.GetString(4046));
            }

            RSACryptoServiceProvider rsacryptoServiceProvider = (RSACryptoServiceProvider)cert.PrivateKey;
            byte[] inArray = Convert.FromBase64String(encryptedString);
            // The padding flag must match the one EncryptWithCertificate uses, or decryption
            // throws a CryptographicException.
            byte[] array = rsacryptoServiceProvider.Decrypt(inArray, false);
            return Encoding.UTF8.GetString(array);
        }
    }
}
