/*
 * Finds a certificate in an X509 store by exact subject match, prints its details to the console,
 * and uses its RSA keys to encrypt and decrypt short UTF-8 strings. A certificate returned by
 * FindCertificateBySubject, which may be null, is meant to be passed to PrintCertificate,
 * EncryptWithCertificate or DecryptWithCertificate, and each of these throws when given null.
 * Encryption uses the public key with PKCS#1 v1.5 padding and returns Base64, and decryption
 * reverses both steps and needs the private key. All methods are static and share no state.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace CertificateUtilities
{
    internal class CertificateHelper
    {
        // this method retrieves a certificate by the location, name and certificate store location  
        public static X509Certificate2 FindCertificateBySubject(StoreLocation location, string subjectName)
        {
            X509Certificate2 certificate = null;
            // The StoreLocation-only constructor opens the personal ("My") store at that location.
            X509Store store = new X509Store(location);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection certificates = store.Certificates;
            certificate = null;
            foreach (X509Certificate2 x509 in certificates)
            {
                // The comparison is exact and case-sensitive against the full distinguished name,
                // so "CN=Example" does not match "CN=Example, O=Unit". When several certificates
                // match, the first one in store order wins.
                if (x509.Subject == subjectName)
                {
                    certificate = x509;
                    break;
                }
            }

            // A missing certificate gives only a console warning and a null return, so callers
            // must check for null.
            if (certificate == null)
            {
                System.Console.WriteLine($"Warning: Certificate with SubjectName={subjectName} not found.");
            }
            store.Close();
            return certificate;
        }

        // this method will output the details of a certificate you pass to it  
        public static void PrintCertificate(X509Certificate2 certIn)
        {
            if (certIn == null)
            {
                throw new Exception("A x509 certificate is required");
            }

            System.Console.WriteLine("Subject:\n{0}{1}", Environment.NewLine, certIn.Subject);
            System.Console.WriteLine("Issuer:\n{0}{1}", Environment.NewLine, certIn.Issuer);
            System.Console.WriteLine("Version:\n{0}{1}", Environment.NewLine, certIn.Version);
            System.Console.WriteLine("ValidFrom:\n{0}{1}", Environment.NewLine, certIn.NotBefore);
            System.Console.WriteLine("ValidTo:\n{0}{1}", Environment.NewLine, certIn.NotAfter);
            System.Console.WriteLine("Thumbprint:\n{0}{1}", Environment.NewLine, certIn.Thumbprint);
            System.Console.WriteLine("SerialNumber:\n{0}{1}", Environment.NewLine, certIn.SerialNumber);
            // This is the friendly name of the public key algorithm's OID, such as "RSA", not the
            // certificate's own FriendlyName.
            System.Console.WriteLine("FriendlyName:\n{0}{1}", Environment.NewLine, certIn.PublicKey.Oid.FriendlyName);
            System.Console.WriteLine("Public Key Format:\n{0}{1}", Environment.NewLine, certIn.PublicKey.EncodedKeyValue.Format(true));
            System.Console.WriteLine("Raw Data Length:\n{0}{1}", Environment.NewLine, certIn.RawData.Length);
            System.Console.WriteLine("Certificate:\n{0}The string representation: {1}", Environment.NewLine, certIn.ToString(true));
            // Passing false limits the exported XML to the public key parameters.
            System.Console.WriteLine("Public Key:\n{0}{1}", Environment.NewLine, certIn.PublicKey.Key.ToXmlString(false));
        }

        // this method uses the Public key of the certificate for encryption 
        public static string EncryptWithCertificate(X509Certificate2 cert, string input)
        {
            if (cert == null)
                throw new Exception("A x509 certificate and a text value for encrypting are required");

            if (string.IsNullOrEmpty(input))
                throw new Exception("A x509 certificate and a text value for encrypting are required");

            // The cast throws InvalidCastException when the key object is not an
            // RSACryptoServiceProvider, for example when the key is not RSA.
            RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)cert.PublicKey.Key;
            // Passing false selects PKCS#1 v1.5 padding, which caps the input at the key size
            // minus 11 bytes. With a 2048-bit key, 256 - 11 = 245 UTF-8 bytes is the limit, and
            // the 256-byte result becomes 344 Base64 characters.
            byte[] encryptedData = rsa.Encrypt(Encoding.UTF8.GetBytes(input), false);

            return Convert.ToBase64String(encryptedData);

        }

        // this method uses the Private key of the certificate for decryption 
        public static string DecryptWithCertificate(X509Certificate2 cert, string inputencryptedtext)
        {
            if (cert == null)
                throw new Exception("A x509 certificate and a text value for decrypting are required");

            if (string.IsNullOrEmpty(inputencryptedtext))
                throw new Exception("A x509 certificate and a text value for decrypting are required");

            // This check runs before the cast so that a certificate holding only a public key
            // fails with a clear message.
            if (!cert.HasPrivateKey)
                throw new Exception("A x509 certificate is required to decrypt");

            RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)cert.PrivateKey;
            byte[] encryptedData = Convert.FromBase64String(inputencryptedtext);
            // The padding flag must match the one used in EncryptWithCertificate. Data encrypted
            // with another key pair raises CryptographicException here.
            byte[] data = rsa.Decrypt(encryptedData, false);

            return Encoding.UTF8.GetString(data);
        }
    }
}
