/*
 * Finds, displays and uses X.509 certificates for RSA string encryption. A caller typically
 * obtains a certificate from GetCertificateFromStore, which returns null when nothing matches, and
 * passes it to the other methods, each of which throws on a null certificate. EncryptWithPublicKey
 * produces Base64 text that only DecryptWithPrivateKey, given a certificate holding the matching
 * private key, can turn back into the original UTF-8 string.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace CertificateTools
{
    /// <summary>
    /// RSA加密工具类
    /// </summary>
    internal class CertificateHelper
    {
        /// <summary>
        /// 从证书库中获取证书
        /// </summary>
        /// <param name="storeLocation"></param>
        /// <param name="subject"></param>
        /// <returns></returns>
        public static X509Certificate2 GetCertificateFromStore(StoreLocation storeLocation, string subject)
        {


            X509Store store = new X509Store(storeLocation);
            // The store is opened read-only, so nothing is added to or removed from it, and it
            // must be opened before Certificates is read.
            store.Open(OpenFlags.ReadOnly);

            X509Certificate2Collection collections = store.Certificates;
            X509Certificate2 certificate = null;
            foreach (X509Certificate2 cert in collections)
            {

                // The match is an exact, case-sensitive comparison against the full distinguished
                // name, so "CN=Test" does not match a certificate whose Subject is "CN=Test,
                // O=Example"; the first match in enumeration order wins.
                if (cert.Subject == subject)
                {
                    certificate = cert;
                    break;
                }
            }
            // When nothing matches, only a console line is written and null is returned, so
            // callers must check the result.
            if (certificate == null)
                Console.WriteLine("contains cert with cn of " + subject + ": ");
            store.Close();

            return certificate;
        }


        /// <summary>
        /// 打印证书信息
        /// </summary>
        /// <param name="cert"></param>
        public static void PrintCertificateDetails(X509Certificate2 cert)
        {
            if (cert == null)
                throw new Exception("无法加载证书");
            // 使用主体名
            Console.WriteLine("{0}Subject Distinguished Name: {1}", Environment.NewLine, cert.Subject);
            Console.WriteLine("{0}Issuer Distinguished Name: {1}", Environment.NewLine, cert.Issuer);
            Console.WriteLine("{0}Version: {1}", Environment.NewLine, cert.Version);
            Console.WriteLine("{0}Not Before: {1}", Environment.NewLine, cert.NotBefore);
            Console.WriteLine("{0}Not After: {1}", Environment.NewLine, cert.NotAfter);
            Console.WriteLine("{0}Thumbprint: {1}", Environment.NewLine, cert.Thumbprint);
            Console.WriteLine("{0}Serial Number: {1}", Environment.NewLine, cert.SerialNumber);
            // Prints the key algorithm's friendly name, for example "RSA", while the next line
            // prints the encoded key bytes as formatted hex.
            Console.WriteLine("{0}Public Key: {1}", Environment.NewLine, cert.PublicKey.Oid.FriendlyName);
            Console.WriteLine("{0}Public Key: {1}", Environment.NewLine, cert.PublicKey.EncodedKeyValue.Format(true));
            // Prints only the length in bytes of the DER encoding, not its contents.
            Console.WriteLine("{0}RawData: {1}", Environment.NewLine, cert.RawData.Length);
            Console.WriteLine("{0}Certificate: {1}", Environment.NewLine, cert.ToString(true));
            // Passing false to ToXmlString exports only the public parameters (modulus and
            // exponent), never the private key.
            Console.WriteLine("{0}Public Key: {1} ", Environment.NewLine, cert.PublicKey.Key.ToXmlString(false));
        }


        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="cert">证书</param>
        /// <param name="data">数据</param>
        /// <returns></returns>
        public static string EncryptWithPublicKey(X509Certificate2 cert, string data)
        {
            if (cert == null || string.IsNullOrEmpty(data))
                throw new Exception("无法加载证书");

            System.Security.Cryptography.RSACryptoServiceProvider rsa
                = (System.Security.Cryptography.RSACryptoServiceProvider)cert.PublicKey.Key;
            byte[] bytesToEncrypt = System.Text.Encoding.UTF8.GetBytes(data);
            // False selects PKCS#1 v1.5 padding rather than OAEP; with a 2048-bit key the UTF-8
            // input may be at most 256 - 11 = 245 bytes, and the 256-byte result becomes 344
            // Base64 characters.
            return Convert.ToBase64String(rsa.Encrypt(bytesToEncrypt, false));
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="cert">证书</param>
        /// <param name="data">数据</param>
        /// <returns></returns>
        public static string DecryptWithPrivateKey(X509Certificate2 cert, string data)
        {
            if (cert == null || string.IsNullOrEmpty(data))
                throw new Exception("无法加载证书");
            if (!cert.HasPrivateKey)
                throw new Exception("无法加载证书私钥");

            // The private key must also be an RSACryptoServiceProvider, or the cast throws.
            System.Security.Cryptography.RSACryptoServiceProvider rsa = (System.Security.Cryptography.RSACryptoServiceProvider)cert.PrivateKey;
            byte[] s = Convert.FromBase64String(data);
            // The padding flag must match the false used in EncryptWithPublicKey, or decryption
            // fails.
            byte[] decryptedBytes = rsa.Decrypt(s, false);
            return new System.Text.UTF8Encoding().GetString(decryptedBytes);

        }

    }

}
