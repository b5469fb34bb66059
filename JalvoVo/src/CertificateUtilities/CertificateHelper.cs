/*
 * Finds an X.509 certificate by exact subject name in the personal store of a given location,
 * prints its details to the console, and does RSA encryption and decryption with its keys. A
 * certificate from FindCertificateBySubject is meant to feed the other methods.
 * EncryptWithPublicKey turns a string into Base64 text. DecryptWithPrivateKey turns that text back
 * into the string, given a certificate that holds the matching private key. The methods share no
 * state.
 */
using System;

namespace CertificateUtilities
{
    class CertificateHelper
    {
        public static System.Security.Cryptography.X509Certificates.X509Certificate2 FindCertificateBySubject(System.Security.Cryptography.X509Certificates.StoreLocation storeLocation, string subjectName)
        {
            // The one-argument constructor opens the personal ("My") store at that location, and
            // read-only access is enough because nothing is added or removed.
            System.Security.Cryptography.X509Certificates.X509Store x509Store = new System.Security.Cryptography.X509Certificates.X509Store(storeLocation);
            x509Store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
            System.Security.Cryptography.X509Certificates.X509Certificate2 result = null;
            foreach (System.Security.Cryptography.X509Certificates.X509Certificate2 x509Certificate in x509Store.Certificates)
            {
                // Subject is the full distinguished name, so the match is exact and
                // case-sensitive: "CN=Test, O=Org" does not match "CN=Test". The first match in
                // store order wins.
                if (x509Certificate.Subject == subjectName)
                {
                    result = x509Certificate;
                    break;
                }
            }
            // A miss is printed to the console and null is returned rather than thrown, so callers
            // must check the result before passing it on.
            if (result == null)
            {
                Console.WriteLine("CryptographyUtility KHO>UP0F~WW*@~RL$=J`{^4~}*VQM@0 " + subjectName + " CryptographyUtility TB*O$:?LL6R64c#(2_|+t.CR`;3DK/p$^%##");
            }
            x509Store.Close();
            return result;
        }
        public static void DumpCertificateInfo(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                throw new Exception("CryptographyUtility ~tK4J~]UqJ2(#$Qh+b7hW1]=AL?8G,`\"Aa-1'1#K-&");
            }
            // Each value is preceded by an extra newline, so a blank line separates the entries.
            Console.WriteLine("{0}Subject: {1}", Environment.NewLine, certificate.Subject);
            Console.WriteLine("{0}Issuer: {1}", Environment.NewLine, certificate.Issuer);
            Console.WriteLine("{0}Version: {1}", Environment.NewLine, certificate.Version);
            Console.WriteLine("{0}Valid From: {1}", Environment.NewLine, certificate.NotBefore);
            Console.WriteLine("{0}Valid To: {1}", Environment.NewLine, certificate.NotAfter);
            Console.WriteLine("{0}Thumbprint: {1}", Environment.NewLine, certificate.Thumbprint);
            Console.WriteLine("{0}Serial Number: {1}", Environment.NewLine, certificate.SerialNumber);
            Console.WriteLine("{0}Friendly Name: {1}", Environment.NewLine, certificate.PublicKey.Oid.FriendlyName);
            Console.WriteLine("{0}Public Key Format: {1}", Environment.NewLine, certificate.PublicKey.EncodedKeyValue.Format(true));
            Console.WriteLine("{0}Raw Data Length: {1}", Environment.NewLine, certificate.RawData.Length);
            Console.WriteLine("{0}Certificate to string: {1}", Environment.NewLine, certificate.ToString(true));
            // ToXmlString(false) exports only the public RSA parameters, never the private key.
            Console.WriteLine("{0}Certificate to XML String: {1}", Environment.NewLine, certificate.PublicKey.Key.ToXmlString(false));
        }
        public static string EncryptWithPublicKey(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, string plainText)
        {
            if (certificate == null || string.IsNullOrEmpty(plainText))
            {
                throw new Exception("CryptographyUtility ~Ck=*1{K6YT<b/^bO[Exa(hp_h<Y[<=[]/sX;NB`(1p");
            }
            // The cast requires an RSA key, so a certificate with another key type throws
            // InvalidCastException here.
            System.Security.Cryptography.RSACryptoServiceProvider rsa = (System.Security.Cryptography.RSACryptoServiceProvider)certificate.PublicKey.Key;
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            // Passing false selects PKCS#1 v1.5 padding, which caps the input at the key size in
            // bytes minus 11. With a 2048-bit key that is 245 UTF-8 bytes, and longer text throws
            // CryptographicException. The ciphertext is always the key size, 256 bytes, which
            // gives 344 Base64 characters.
            return Convert.ToBase64String(rsa.Encrypt(bytes, false));
        }

        public static string DecryptWithPrivateKey(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, string cipherText)
        {
            if (certificate == null || string.IsNullOrEmpty(cipherText))
            {
                throw new Exception("CryptographyUtility &Ly_[\"}J4r+0m,p,GbP~~'SNy-V0n^K<{9WU~Iq7L%");
            }
            // This check makes a certificate without a private key fail here rather than when
            // PrivateKey is read and cast.
            if (!certificate.HasPrivateKey)
            {
                throw new Exception("CryptographyUtility ]2/2TkP$;N0Ztat+R[@N0I5nWnS^ym:l^:Y N<4`_5L");
            }
            System.Security.Cryptography.RSACryptoServiceProvider rsa = (System.Security.Cryptography.RSACryptoServiceProvider)certificate.PrivateKey;
            byte[] bytes = Convert.FromBase64String(cipherText);
            // The padding flag must match the false used by EncryptWithPublicKey. A different key
            // pair or altered ciphertext throws CryptographicException.
            byte[] bytes2 = rsa.Decrypt(bytes, false);
            return System.Text.Encoding.UTF8.GetString(bytes2);
        }
    }
}
