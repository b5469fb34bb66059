/*
 * Finds an X.509 certificate in a store by its exact subject string, prints the certificate's
 * fields to the console, and uses its RSA keys to turn a UTF-8 string into Base64 ciphertext and
 * back. FindCertificate supplies the certificate that the other methods take.
 * DecryptWithPrivateKey needs a certificate that carries its private key. It reads text from
 * EncryptWithPublicKey because both methods share the UTF-8 encoding, the Base64 format and the
 * padding flag.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace App.Certificates
{
	internal class CertificateHelper
	{
		/// <summary>Gets the specified certificate</summary>
		public static X509Certificate2 FindCertificate(StoreLocation strLoc, string subjectName)
		{
			// Get Instance of Cert Store
			X509Store store = new X509Store(strLoc);
			store.Open(OpenFlags.ReadOnly);

			X509Certificate2 cert=null;

			// Get certificate
			foreach (X509Certificate2 c in store.Certificates)
			{
				// The comparison is exact and case-sensitive against the full distinguished name,
				// such as "CN=Example, O=Org". The first match in store order wins, so when two
				// certificates share a subject, the one the store lists first is returned.
				if (c.Subject == subjectName)
				{
					cert = c;
					break;
				}
			}
			store.Close();

			// A miss is only reported on the console and null is returned, so callers must check
			// the result; the other methods here throw on a null certificate.
			if (cert == null)
			{
				Console.WriteLine("Error: Certificate "+subjectName+" not found.");
			}

			return cert;
		}

        public static void PrintCertificateDetails(X509Certificate2 cert)
        {
            if (cert == null)
            {
                throw new Exception("Certificat is null");
            }
            // Each label is written after Environment.NewLine, so every field appears after a
            // blank line.
            Console.WriteLine("{0}Subject: {1}", Environment.NewLine,cert.Subject);
            Console.WriteLine("{0}Issuer: {1}", Environment.NewLine,cert.Issuer);
            Console.WriteLine("{0}Version: {1}", Environment.NewLine, cert.Version);
            Console.WriteLine("{0}Valid Date: {1}", Environment.NewLine, cert.NotBefore);
            Console.WriteLine("{0}Expiry Date: {1}", Environment.NewLine, cert.NotAfter);
            Console.WriteLine("{0}Thumbprint: {1}", Environment.NewLine, cert.Thumbprint);
            Console.WriteLine("{0}Serial Number: {1}", Environment.NewLine, cert.SerialNumber);
            Console.WriteLine("{0}Friendly Name: {1}", Environment.NewLine, cert.PublicKey.Oid.FriendlyName);
            Console.WriteLine("{0}Public Key Format: {1}", Environment.NewLine, cert.PublicKey.EncodedKeyValue.Format(true));
            Console.WriteLine("{0}Raw Data Length: {1}", Environment.NewLine, cert.RawData.Length);
            Console.WriteLine("{0}Certificate to string: {1}", Environment.NewLine, cert.ToString(true));
            // Passing false exports only the public RSA parameters to XML.
            Console.WriteLine("{0}Certificate to XML String: {1}", Environment.NewLine, cert.PublicKey.Key.ToXmlString(false));
        }

        /// <summary>
        /// A null certificate or empty text is rejected first. One Encrypt call handles a single
        /// RSA block, so the UTF-8 byte length must fit within the key size minus padding.
        /// </summary>
        public static string EncryptWithPublicKey(X509Certificate2 pk, string unsignedWord)
        {
            if (pk == null || string.IsNullOrEmpty(unsignedWord))
            {
                throw new Exception("The input is invalid");
            }

            // The cast throws InvalidCastException unless the public key is an
            // RSACryptoServiceProvider. The false passed to Encrypt below selects PKCS#1 v1.5
            // padding rather than OAEP, and DecryptWithPrivateKey must pass the same flag.
            RSACryptoServiceProvider pubRSA = (RSACryptoServiceProvider)pk.PublicKey.Key;
            // get normal byte array of the string
            byte[] data = System.Text.Encoding.UTF8.GetBytes(unsignedWord);

            // encrypt
            byte[] enc = pubRSA.Encrypt(data, false);

            // convert encrypted to base64 encoded string for transmission
            return Convert.ToBase64String(enc);
        }

        public static string DecryptWithPrivateKey(X509Certificate2 pk, string encData)
        {
            if (pk == null || string.IsNullOrEmpty(encData))
            {
                throw new Exception("Certificate is invalid");
            }

            // This check comes before the cast because a certificate loaded without its private
            // key has no PrivateKey to cast.
            if (!pk.HasPrivateKey)
            {
                throw new Exception("Can't decrypt since we don't have the private key!");
            }

            RSACryptoServiceProvider privRSA = (RSACryptoServiceProvider)pk.PrivateKey;

            // convert from base64
            byte[] data = Convert.FromBase64String(encData);

            // decrypt
            byte[] dec = privRSA.Decrypt(data, false);

            // Decoding as UTF-8 mirrors EncryptWithPublicKey, and the ciphertext must come from
            // the matching public key for Decrypt to succeed.
            return System.Text.Encoding.UTF8.GetString(dec);
        }

    }
}
