/*
 * Encrypts and decrypts short strings with a certificate's RSA key, and finds certificates by
 * subject in a Windows certificate store. A caller typically gets a certificate from
 * FindCertificate and passes it to EncryptData, which returns Base64 ciphertext. Later it passes
 * the same certificate, with its private key, and that Base64 string to DecryptData.
 * LogRequestDetails writes certificate properties to the console. The class holds no state, and
 * every method is static.
 */
using System;
using System.Text;
using System.ServiceModel;
using System.Windows.Forms;
using System.ComponentModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Management;
using NORDEVIAServiceCMS.MSZWSSOCMS;
using Utilities.WEB_Security;
using NORDEVIA.Classes;
namespace CertificateCrypto
{
    internal class CertificateCipher
    {
        /// <summary>
        /// Throws on null; a non-null argument that is not an X509Certificate2 fails at the cast
        /// with InvalidCastException.
        /// </summary>
        public static void LogRequestDetails(object certificate)
        {
            if (certificate == null)
            {
                throw (new Exception("Code:M0P88J\nLocation:KW_63kFf5U.lV60ugBv1H"));
            }
            else
            {
                X509Certificate2 cert = (X509Certificate2)certificate;
                Console.WriteLine("Code:87925J\nLocation:FDgaj45CHd.nkvno2RPs", Environment.NewLine, cert.Subject);
                Console.WriteLine("Code:54821N\nLocation:FDgaj45CHd.VfpRMx0xh", Environment.NewLine, cert.Issuer);
                Console.WriteLine("Code:71721Q\nLocation:FDgaj45CHd.kg7PLTqGu", Environment.NewLine, cert.Version);
                Console.WriteLine("Code:81604T\nLocation:FDgaj45CHd.mtsgAWPj0", Environment.NewLine, cert.NotBefore);
                Console.WriteLine("Code:20655H\nLocation:FDgaj45CHd.SCZfdp7PH", Environment.NewLine, cert.NotAfter);
                Console.WriteLine("Code:S57244L\nLocation:FDgaj45CHd.YVH3B3qoZ", Environment.NewLine, cert.Thumbprint);
                Console.WriteLine("Code:D74479B41\nLocation:FDgaj45CHd.zEwvth5Bg", Environment.NewLine, cert.SerialNumber);
                Console.WriteLine("Code:92559U\nLocation:FDgaj45CHd.nfetj9nqD", Environment.NewLine, cert.PublicKey.Oid.FriendlyName);
                Console.WriteLine("Code:32667B\nLocation:FDgaj45CHd.OrlqhvLip", Environment.NewLine, cert.PublicKey.EncodedKeyValue.Format(true));
                Console.WriteLine("Code:40318K\nLocation:FDgaj45CHd.Rq7mW2vXa", Environment.NewLine, cert.RawData.Length);
                Console.WriteLine("Code:58204P\nLocation:FDgaj45CHd.Tb3kLw9Qe", Environment.NewLine, cert.ToString(true));
                // ToXmlString(false) exports only the public parameters (modulus and exponent),
                // never the private key.
                Console.WriteLine("Code:63917C\nLocation:FDgaj45CHd.Hn6vZp2Ys", Environment.NewLine, cert.PublicKey.Key.ToXmlString(false));
                return;
            }
        }
        public static string EncryptData(object certificate, object text)
        {
            if (certificate == null)
            {
                throw (new Exception("Code:O7246L\nLocation:LJzb7LD5Cv.hK25LawBF"));
            }
            // A null text also lands here, since (string)null passes the cast and counts as empty;
            // a non-string argument throws InvalidCastException instead.
            if (string.IsNullOrEmpty((string)text))
            {
                throw (new Exception("Code:O7246L\nLocation:LJzb7LD5Cv.hK25LawBF"));
            }
            // The public key is enough to encrypt; the cast fails if the key is not an
            // RSACryptoServiceProvider.
            RSACryptoServiceProvider provider = (RSACryptoServiceProvider)((X509Certificate2)certificate).PublicKey.Key;
            // Encoding.Default is the machine's code page, so DecryptData must decode with the
            // same encoding or non-ASCII characters may come back different.
            byte[] bytes = Encoding.Default.GetBytes((string)text);
            // false selects PKCS#1 v1.5 padding, which caps input at key bytes minus 11: a
            // 2048-bit key takes at most 256 − 11 = 245 bytes, and longer text makes Encrypt
            // throw.
            return Convert.ToBase64String(provider.Encrypt(bytes, false));
        }
        public static string DecryptData(object certificate, object text)
        {
            byte[] decrypted;
            if (certificate == null)
            {
                throw (new Exception("Code:H7290K\nLocation:A0CntUA1wP.QEyb7WQ29"));
            }
            if (string.IsNullOrEmpty((string)text))
            {
                throw (new Exception("Code:H7290K\nLocation:A0CntUA1wP.QEyb7WQ29"));
            }
            X509Certificate2 cert = (X509Certificate2)certificate;
            // Decryption needs the private key; checking first gives a distinct error before the
            // cast or Decrypt can fail.
            if (!cert.HasPrivateKey)
            {
                throw (new Exception("Code:L5078Z\nLocation:A0CntUA1wP.vnAbs7OpY"));
            }
            RSACryptoServiceProvider provider = (RSACryptoServiceProvider)cert.PrivateKey;
            byte[] encrypted = Convert.FromBase64String((string)text);
            // The padding flag must match EncryptData's false; a mismatch or the wrong key makes
            // Decrypt throw CryptographicException.
            decrypted = provider.Decrypt(encrypted, false);
            return Encoding.Default.GetString(decrypted);
        }
        public static X509Certificate2 FindCertificate(StoreLocation location, object subject)
        {
            // With no store name given, this opens the Personal (My) store at the chosen location.
            X509Store store = new X509Store(location);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection certificates = store.Certificates;
            X509Certificate2 found = null;
            foreach (X509Certificate2 certificate in certificates)
            {
                // Exact, case-sensitive match on the whole distinguished name, such as "CN=Server,
                // O=Example"; the first match wins.
                if (certificate.Subject == (string)subject)
                {
                    found = certificate;
                    break;
                }
            }
            if (found == null)
            {
                // With no match, null is returned, so callers must check it before encrypting,
                // which throws on a null certificate.
                Console.WriteLine("Code:66579H\nLocation:Wam3E42e51.TammOey0" + (string)subject + "Code:19929T" + "\n");
            }
            store.Close();
            return found;
        }
    }
}
