using System;
using System.Linq;
using System.Text;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace CertificateTools
{
    class CertificateHelper
    {
        public static X509Certificate2 FindCertificateBySubject(StoreLocation storeLocation, String subjectName)
        {
            // Create the certificate store.
            X509Store store = new X509Store(storeLocation);

            // Open the certificate store for reading only.
            store.Open(OpenFlags.ReadOnly);

            // Find the certificate with the subject name.
            X509Certificate2Enumerator enumerator = store.Certificates.GetEnumerator();
            // Stays null when nothing matches, which the caller receives as the not-found result.
            X509Certificate2 found = null;
            while (enumerator.MoveNext())
            {
                X509Certificate2 c = enumerator.Current;

                // Exact, case-sensitive comparison against the full distinguished name, such as
                // "CN=Display, O=Plant", so a bare common name never matches.
                if (c.Subject == subjectName)
                {
                    // The first match in store order wins; later certificates with the same
                    // subject are ignored.
                    found = c;
                    break;
                }
            }

            // Report an error if the certificate is null.
            if (found == null)
            {
                Console.WriteLine("Certificates with subject name " + subjectName + " is not installed in store.");
                store.Close();
                return null;
            }

            // Close the certificate store.
            store.Close();

            return found;
        }

        public static void PrintCertificateDetails(X509Certificate2 certificate)
        {
            // Report an error if the certificate is null.
            if (certificate == null)
            {
                throw new Exception();
            }

            Console.WriteLine("{0}Subject:{0}    {1}", Environment.NewLine, certificate.Subject);

            Console.WriteLine("{0}Issuer:{0}    {1}", Environment.NewLine, certificate.Issuer);

            Console.WriteLine("{0} Version:{0}    {1}", Environment.NewLine, certificate.Version);

            Console.WriteLine("{0}     Before:{0}    {1}", Environment.NewLine, certificate.NotBefore);

            Console.WriteLine("{0}     After:{0}    {1}", Environment.NewLine, certificate.NotAfter);

            Console.WriteLine("{0}     Thumbprint:{0}    {1}", Environment.NewLine, certificate.Thumbprint);

            Console.WriteLine(" SERIAL NUM{0}{0}\t{1}", Environment.NewLine, certificate.SerialNumber);

            Console.WriteLine("{0}Public Key:{0}    {1}", Environment.NewLine, certificate.PublicKey.Oid.FriendlyName);
            Console.WriteLine("{0}     Encoded Public Key:{0}    {1}", Environment.NewLine, certificate.PublicKey.EncodedKeyValue.Format(true));
            Console.WriteLine("{0}     Raw Data:{0}     Length {1}", Environment.NewLine, certificate.RawData.Length);
            Console.WriteLine("{0}     Raw Cert:{0}    {1}", Environment.NewLine, certificate.ToString(true));
            // ToXmlString(false) writes only the public modulus and exponent, never private
            // parameters.
            Console.WriteLine("{0}Public Key:{0}    {1}", Environment.NewLine, certificate.PublicKey.Key.ToXmlString(false));
        }

        public static string EncryptWithPublicKey(X509Certificate2 certificate, String text)
        {
            // Report an error if the certificate is null.
            if (certificate == null)
            {
                throw new Exception();
            }
            if (string.IsNullOrEmpty(text))
                throw new Exception();

            // Get the RSACryptoServiceProvider from the certificate's public key.
            RSACryptoServiceProvider csp = (RSACryptoServiceProvider)certificate.PublicKey.Key;

            // Convert the text to bytes.
            byte[] bytes = Encoding.UTF8.GetBytes(text);

            // Perform the encryption.
            byte[] newtext = csp.Encrypt(bytes, false);

            return Convert.ToBase64String(newtext);
        }

        public static String DecryptWithPrivateKey(X509Certificate2 certificate, String text)
        {
            // Report an error if the certificate is null.
            if (certificate == null)
            {
                throw new Exception();
            }
            if (string.IsNullOrEmpty(text))
                throw new Exception();

            byte[] result = null;

            // Without a private key only encryption is possible, so this falls through to the
            // exception below.
            if (certificate.HasPrivateKey)
            {
                // Get the RSACryptoServiceProvider from the certificate's private key.
                RSACryptoServiceProvider csp = (RSACryptoServiceProvider)certificate.PrivateKey;

                // Decode the Base64 text.
                byte[] newt = Convert.FromBase64String(text);

                // Perform the decryption.
                result = csp.Decrypt(newt, false);

                // Decoding must match the UTF-8 used when encrypting.
                return Encoding.UTF8.GetString(result);
            }

            throw new Exception();
        }
    }
}
