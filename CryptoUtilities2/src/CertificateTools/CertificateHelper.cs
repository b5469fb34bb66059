/*
 * Looks up, prints and uses X.509 certificates, with RSA encryption and decryption of UTF-8 text.
 * FindCertificateBySubject returns a certificate from a machine or user store, or null.
 * PrintCertificate writes that certificate's fields to the console. EncryptWithPublicKey and
 * DecryptWithPrivateKey are a pair: the first produces Base64 ciphertext with the certificate's
 * public key, and the second reverses it with the private key. Both must use the same padding flag
 * for the round trip to work.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Collections;

namespace CertificateTools
{
    class CertificateHelper
    {
        /// <summary>
        /// Returns the first certificate whose Subject matches exactly, or null after printing a
        /// message when none matches; passing that null on to PrintCertificate or the crypto
        /// methods makes them throw.
        /// </summary>
        public static X509Certificate2 FindCertificateBySubject(StoreLocation storeLocation, string subject)
        {
            // The StoreLocation-only constructor opens the personal ("My") store at that location,
            // and ReadOnly is enough because nothing is added or removed.
            X509Store store = new X509Store(storeLocation);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection certificates = store.Certificates;
            X509Certificate2 foundCertificate = null;
            IEnumerator enumerator = certificates.GetEnumerator();
            while (enumerator.MoveNext())
            {
                X509Certificate2 current = (X509Certificate2)enumerator.Current;
                // Plain string equality on the formatted distinguished name is case-sensitive and
                // whole-string, so "CN=Test" does not match "cn=test" or "CN=Test, O=Org".
                if (current.Subject == subject)
                {
                    foundCertificate = current;
                    break;
                }
            }

            store.Close();
            if (foundCertificate != null)
            {
                return foundCertificate;
            }

            Console.WriteLine("Certificate was not found in the " + subject + " store.");
            return null;
        }

        public static void PrintCertificate(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                throw new Exception("A null certificate argument was received.");
            }

            // The {0} slot inserts a newline, so each value prints on its own line beneath its
            // label.
            Console.WriteLine("Subject:{0}{1}", Environment.NewLine, certificate.Subject);
            Console.WriteLine("Issuer:{0}{1}", Environment.NewLine, certificate.Issuer);
            Console.WriteLine("Version:{0}{1}", Environment.NewLine, certificate.Version);
            Console.WriteLine("Valid Date:{0}{1}", Environment.NewLine, certificate.NotBefore);
            Console.WriteLine("Expiry Date:{0}{1}", Environment.NewLine, certificate.NotAfter);
            Console.WriteLine("Thumbprint:{0}{1}", Environment.NewLine, certificate.Thumbprint);
            Console.WriteLine("Serial Number:{0}{1}", Environment.NewLine, certificate.SerialNumber);
            // This is the friendly name of the public key's algorithm OID, for example "RSA", not
            // the certificate's own FriendlyName property.
            Console.WriteLine("Friendly Name:{0}{1}", Environment.NewLine, certificate.PublicKey.Oid.FriendlyName);
            Console.WriteLine("Public Key Format:{0}{1}", Environment.NewLine, certificate.PublicKey.EncodedKeyValue.Format(true));
            Console.WriteLine("RawData Length:{0}{1}", Environment.NewLine, certificate.RawData.Length);
            Console.WriteLine("Certificate to string:{0}{1}", Environment.NewLine, certificate.ToString(true));
            // Passing false to ToXmlString exports only the public modulus and exponent, never
            // private parameters.
            Console.WriteLine("Certificate to XML String:{0}{1}", Environment.NewLine, certificate.PublicKey.Key.ToXmlString(false));
        }

        public static string EncryptWithPublicKey(X509Certificate2 certificate, string text)
        {
            if (certificate == null)
            {
                throw new Exception("A x509Certficate2 object  is required to encrypt the data.");
            }

            if (string.IsNullOrEmpty(text))
            {
                throw new Exception("A x509Certficate2 object  is required to encrypt the data.");
            }

            // The key is cast to RSACryptoServiceProvider, and Encrypt with false uses PKCS#1 v1.5
            // padding. That padding caps the input at the modulus size minus 11 bytes: with a
            // 2048-bit key (256 bytes), at most 245 UTF-8 bytes can be encrypted, and longer text
            // throws CryptographicException.
            RSACryptoServiceProvider rSACryptoService = (RSACryptoServiceProvider)certificate.PublicKey.Key;
            byte[] bytesToEncrypt = System.Text.Encoding.UTF8.GetBytes(text);
            return Convert.ToBase64String(rSACryptoService.Encrypt(bytesToEncrypt, false));
        }

        public static string DecryptWithPrivateKey(X509Certificate2 certificate, string encryptedText)
        {
            if (certificate == null)
            {
                throw new Exception("A x509 cert wich contains the private key is required to encrypt the data.");
            }

            if (string.IsNullOrEmpty(encryptedText))
            {
                throw new Exception("A x509 cert wich contains the private key is required to encrypt the data.");
            }

            // HasPrivateKey is checked before PrivateKey is read, so a certificate holding only a
            // public key fails here with a clear message.
            if (!certificate.HasPrivateKey)
            {
                throw new Exception("x509 cert with a private key is required.");
            }

            RSACryptoServiceProvider rSACryptoServiceProvider = (RSACryptoServiceProvider)certificate.PrivateKey;
            byte[] bytesToDecrypt = System.Convert.FromBase64String(encryptedText);
            // The false flag must match the one used in EncryptWithPublicKey; a different padding
            // or a key from another certificate makes Decrypt throw CryptographicException.
            byte[] decrypted = rSACryptoServiceProvider.Decrypt(bytesToDecrypt, false);
            return System.Text.Encoding.UTF8.GetString(decrypted);
        }
    }
}
