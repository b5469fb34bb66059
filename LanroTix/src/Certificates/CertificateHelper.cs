/*
 * Finds a certificate in a certificate store by exact subject match, prints its fields to the
 * console, and uses its RSA keys to encrypt and decrypt strings. FindCertificateBySubject returns
 * null when nothing matches, and PrintCertificate and both cipher methods throw on a null
 * certificate, so callers must check the lookup result. EncryptWithCertificate needs only the
 * public key and turns UTF-8 text into Base64 ciphertext. RSADecrypt reverses this and needs the
 * private key and the same padding choice.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Certificates
{
    /// <summary>Certificates validations</summary>
    internal class CertificateHelper
    {
        #region Public Methods

        /// <summary>Find Certificates by certificate subject name</summary>
        /// <param name="storeLoc"></param>
        /// <param name="subjectName"></param>
        /// <returns></returns>
        public static X509Certificate2 FindCertificateBySubject(StoreLocation storeLoc, string subjectName)
        {
            // This constructor opens the personal ("My") store at the given location, either the
            // current user or the local machine.
            X509Store store = new X509Store(storeLoc);

            store.Open(OpenFlags.ReadOnly);

            X509CertificateCollection certificates = store.Certificates;
            X509Certificate2 ret = null;

            // The match is an exact, case-sensitive comparison against the full distinguished
            // name, for example "CN=Server, O=Org", so a bare common name never matches. If
            // several certificates share a subject, the first one enumerated wins.
            foreach (X509Certificate2 cert in certificates)
            {
                if (cert.Subject == subjectName)
                {
                    ret = cert;
                    break;
                }
            }

            // A miss only prints a message and returns null, and PrintCertificate throws when
            // given that null.
            if (ret == null)
                Console.WriteLine("Certificate with subject '" + subjectName + "' not found");

            store.Close();

            return ret;
        }

        /// <summary>Print certificate data</summary>
        /// <param name="c">Certificate</param>
        public static void PrintCertificate(X509Certificate2 c)
        {
            if (c == null)
                throw new Exception("Null Certificate");

            Console.WriteLine($"{Environment.NewLine}Subject:{Environment.NewLine}   {c.Subject}");
            Console.WriteLine($"{Environment.NewLine}Issuer:{Environment.NewLine}   {c.Issuer}");
            Console.WriteLine($"{Environment.NewLine}Version:{Environment.NewLine}   {c.Version}");
            Console.WriteLine($"{Environment.NewLine}Valid Date:{Environment.NewLine}   {c.NotBefore}");
            Console.WriteLine($"{Environment.NewLine}Expiry Date:{Environment.NewLine}   {c.NotAfter}");
            Console.WriteLine($"{Environment.NewLine}Thumbprint:{Environment.NewLine}   {c.Thumbprint}");
            Console.WriteLine($"{Environment.NewLine}Serial Number:{Environment.NewLine}   {c.SerialNumber}");
            Console.WriteLine($"{Environment.NewLine}Friendly Name: {Environment.NewLine}   {c.PublicKey.Oid.FriendlyName}");
            // Format(true) renders the encoded key bytes as hex spread over several lines.
            Console.WriteLine($"{Environment.NewLine}Public Key Format:{Environment.NewLine}   {c.PublicKey.EncodedKeyValue.Format(true)}");
            Console.WriteLine($"{Environment.NewLine}Raw Data Length:{Environment.NewLine}   {c.RawData.Length}");
            Console.WriteLine($"{Environment.NewLine}Certificate to string:{Environment.NewLine}   {c.ToString(true)}");
            // Passing false to ToXmlString exports only the public parameters, the modulus and the
            // exponent.
            Console.WriteLine($"{Environment.NewLine}Certificate to XML String:{Environment.NewLine}   {c.PublicKey.Key.ToXmlString(false)}");
        }

        /// <summary>OBJECT Encryption using RSA</summary>
        /// <param name="cert">Certificate</param>
        /// <param name="text">Text to encrypt</param>
        /// <returns></returns>
        public static string EncryptWithCertificate(X509Certificate2 cert, string text)
        {
            if (cert == null)
            {
                throw new Exception("Error: Null certificate");
            }

            if (string.IsNullOrEmpty(text))
            {
                throw new Exception("Error: Null certificate");
            }

            // The cast throws InvalidCastException when the key object is not an
            // RSACryptoServiceProvider.
            RSACryptoServiceProvider csp = (RSACryptoServiceProvider)cert.PublicKey.Key;

            byte[] encryptedMessage = System.Text.Encoding.UTF8.GetBytes(text);

            // Passing false selects PKCS#1 v1.5 padding, which limits input to the key size minus
            // 11 bytes. For a 2048-bit key that is 256 − 11 = 245 UTF-8 bytes, and the output is
            // always 256 bytes, or 344 Base64 characters.
            return Convert.ToBase64String(csp.Encrypt(encryptedMessage, false));
        }

        /// <summary> OBJECT Decryption using RSA</summary>
        /// <param name="cert">Private key certificate</param>
        /// <param name="text">Text to decrypt</param>
        /// <returns></returns>
        public static string RSADecrypt(X509Certificate2 cert, string text)
        {
            if (cert == null)
            {
                throw new Exception("Error: Null certificate");
            }

            if (string.IsNullOrEmpty(text))
            {
                throw new Exception("Error: Null certificate");
            }

            // Decryption needs the private key, so a certificate holding only a public key is
            // rejected here, before the cast.
            if (!cert.HasPrivateKey)
            {
                throw new Exception("Error: No private key");
            }

            RSACryptoServiceProvider csp = (RSACryptoServiceProvider)cert.PrivateKey;

            // The text must be Base64 output from EncryptWithCertificate. Other input throws
            // FormatException.
            byte[] decryptedMessage = Convert.FromBase64String(text);

            // The padding flag must match the false used in EncryptWithCertificate, or Decrypt
            // throws CryptographicException.
            var originalMessage = csp.Decrypt(decryptedMessage, false);

            return System.Text.Encoding.UTF8.GetString(originalMessage);
        }
        #endregion Public Methods
    }
}
