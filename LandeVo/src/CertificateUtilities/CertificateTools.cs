/*
 * Finds an X.509 certificate in a certificate store by subject, prints its details and uses its
 * RSA keys to encrypt and decrypt text. The certificate returned by FindCertificateBySubject is
 * what the other three methods take as an object argument, and each casts it back to
 * X509Certificate2. EncryptWithCertificate uses the public key and returns Base64, which
 * DecryptWithCertificate turns back into text with the private key. A round trip therefore needs a
 * certificate whose private key is present and matches the public key used for encryption.
 */
using System;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace CertificateUtilities
{
    internal class CertificateTools
    {
        public static X509Certificate2 FindCertificateBySubject(StoreLocation location, object subject)
        {
            X509Store store = new X509Store(location);
            // Read-only access is enough because the store is only searched.
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2 found = null;
            X509Certificate2Enumerator enumerator = store.Certificates.GetEnumerator();
            // The loop does not stop at a match, so when several certificates share the subject,
            // the last one enumerated is returned.
            while (enumerator.MoveNext())
            {
                X509Certificate2 certificate = (X509Certificate2)enumerator.Current;
                // This is an exact, case-sensitive comparison against the whole distinguished
                // name, so "CN=Test" does not match a certificate whose subject is "CN=Test,
                // O=Example".
                if (certificate.Subject == (string)subject)
                    found = certificate;
            }
            // A miss is reported on the console and null is returned, which DumpCertificate and
            // the crypto methods reject with an exception.
            if (found == null)
            {
                Console.WriteLine("The X509Certificate " + (string)subject + " was not found.");
            }
            store.Close();
            return found;
        }
        public static void DumpCertificate(object certificate)
        {
            if (certificate == null)
                throw new Exception("No certificate was found!");
            Console.WriteLine("    Subject: {1}", Environment.NewLine, ((X509Certificate2)certificate).Subject);
            Console.WriteLine("    Issuer: {1}", Environment.NewLine, ((X509Certificate2)certificate).Issuer);
            Console.WriteLine("    Version: {1}", Environment.NewLine, ((X509Certificate2)certificate).Version);
            Console.WriteLine("    Valid Date: {1}", Environment.NewLine, ((X509Certificate2)certificate).NotBefore);
            Console.WriteLine("    Expiry Date: {1}", Environment.NewLine, ((X509Certificate2)certificate).NotAfter);
            Console.WriteLine("    Thumbprint: {1}", Environment.NewLine, ((X509Certificate2)certificate).Thumbprint);
            Console.WriteLine("    Serial Number: {1}", Environment.NewLine, ((X509Certificate2)certificate).SerialNumber);
            Console.WriteLine("    Friendly Name: {1}", Environment.NewLine, ((X509Certificate2)certificate).PublicKey.Oid.FriendlyName);
            Console.WriteLine("    Public Key String: {1}", Environment.NewLine, ((X509Certificate2)certificate).PublicKey.EncodedKeyValue.Format(true));
            Console.WriteLine("    Raw Data Length: {1}", Environment.NewLine, ((X509Certificate2)certificate).RawData.Length);
            Console.WriteLine("    Certificate to string: {1}", Environment.NewLine, ((X509Certificate2)certificate).ToString(true));
            // Passing false exports only the public parameters, the modulus and exponent, never
            // the private key.
            Console.WriteLine("    Public Key XML String: {1}", Environment.NewLine, ((X509Certificate2)certificate).PublicKey.Key.ToXmlString(false));
        }
        public static string EncryptWithCertificate(object certificate, object plainText)
        {
            if (certificate == null)
                throw new Exception("Certificate record not found!");
            if (string.IsNullOrEmpty((string)plainText))
                throw new Exception("Certificate record not found!");
            // The cast requires an RSA key of this provider type; any other key type throws
            // InvalidCastException.
            RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)((X509Certificate2)certificate).PublicKey.Key;
            // UTF-8 keeps every character, so non-ASCII text also survives the
            // round trip.
            byte[] data = System.Text.Encoding.UTF8.GetBytes((string)plainText);
            // Passing false selects PKCS#1 v1.5 padding, which DecryptWithCertificate must use as
            // well.
            return Convert.ToBase64String(rsa.Encrypt(data, false));
        }
        public static string DecryptWithCertificate(object certificate, object cipherText)
        {
            if (certificate == null)
                throw new Exception("Certificate record not found!");
            if (string.IsNullOrEmpty((string)cipherText))
                throw new Exception("Certificate record not found!");
            if (((X509Certificate2)certificate).HasPrivateKey)
            {
                RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)((X509Certificate2)certificate).PrivateKey;
                // The input must be the Base64 text from EncryptWithCertificate; malformed Base64
                // throws FormatException.
                byte[] encrypted = Convert.FromBase64String((string)cipherText);
                // Decryption throws CryptographicException if the private key does not match the
                // key that encrypted the data.
                byte[] decrypted = rsa.Decrypt(encrypted, false);
                return System.Text.Encoding.UTF8.GetString(decrypted);
            }
            else
            {
                throw new Exception("The certificate private key is not accessible or doesnt exist!");
            }
        }
    }
}
