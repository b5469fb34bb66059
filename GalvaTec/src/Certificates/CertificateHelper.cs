using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace Certificates
{
    class CertificateHelper
    {
        public static X509Certificate2 GetCertificateFromStore(StoreLocation certificateLocation, string certificateSubject)
        {
            ///<Summary>
            /// Load the certificate from the certificate store.
            ///</Summary>
            X509Store store = new X509Store(certificateLocation);

            ///<Summary>
            /// Attempt to open the store with the ReadOnly flag.
            ///</Summary>
            store.Open(OpenFlags.ReadOnly);

            ///<Summary>
            /// Find the certificate that matches the SubjectName we're looking for.
            ///</Summary>

            X509Certificate2Collection storeCertificates = store.Certificates;
            X509Certificate2 foundCertificate = null;
            X509Certificate2Enumerator foundCertificates = storeCertificates.GetEnumerator();

            ///<summary>
            /// Go through the collection of certificates in the given store, 
            /// until the certificate whose Subject matches the string passed 
            /// into the application is found.
            ///</summary>
            while (foundCertificates.MoveNext())
            {
                X509Certificate2 currentCertificate = foundCertificates.Current;

                if (currentCertificate.Subject == certificateSubject)
                {
                    foundCertificate = currentCertificate;
                    break;
                }
            }

            ///<summary>
            /// If the certificate we are looking for is not found then it writes the following message.
            ///</summary>
            if (foundCertificate == null)
            {
                Console.WriteLine("The certificate " + certificateSubject + " could not be found.");
            }

            store.Close();

            return foundCertificate;
        }

        public static void PrintCertificateDetails(X509Certificate2 certificate)
        {
            if (certificate == null)
                throw new Exception("Certificate Can not be null");
            Console.WriteLine(Environment.NewLine + "Subject:{1}", Environment.NewLine, certificate.Subject);
            Console.WriteLine(Environment.NewLine + "Issuer:{1}", Environment.NewLine, certificate.Issuer);
            Console.WriteLine(Environment.NewLine + "Version:{1}", Environment.NewLine, certificate.Version);
            Console.WriteLine(Environment.NewLine + "NotBefore{1}", Environment.NewLine, certificate.NotBefore);
            Console.WriteLine(Environment.NewLine + "NotAfter{1}", Environment.NewLine, certificate.NotAfter);
            Console.WriteLine(Environment.NewLine + "Thumbprint{1}", Environment.NewLine, certificate.Thumbprint);
            Console.WriteLine(Environment.NewLine + "SerialNumber{1}", Environment.NewLine, certificate.SerialNumber);
            Console.WriteLine(Environment.NewLine + "FriendlyName{1}", Environment.NewLine, certificate.PublicKey.Oid.FriendlyName);
            do
            {
                Console.WriteLine(Environment.NewLine + "Public Key: {1}", Environment.NewLine, certificate.PublicKey.EncodedKeyValue.Format(true));
            }
            while (false);
            Console.WriteLine(Environment.NewLine + "RawData{1}", Environment.NewLine, certificate.RawData.Length);
            Console.WriteLine(Environment.NewLine + "ToString(true){1}", Environment.NewLine, certificate.ToString(true));
            Console.WriteLine(Environment.NewLine + "PublicKey.Key.ToXmlString(false){1}", Environment.NewLine, certificate.PublicKey.Key.ToXmlString(false));
        }

        public static String EncryptWithCertificate(X509Certificate2 cert, string textToEncrypt)
        {
            if (cert == null || String.IsNullOrEmpty(textToEncrypt))
            {
                throw new Exception("Encryption Error: Encryprtion certificate is null please asnure if you have right thumbprint or subject");
            }

            ///<Summary>
            ///Casting the Key dirctly to a RSACryptoServiceProvider as the RSA algorithm is used.
            ///(X509Certificate2 cert).
            ///<Summary>
            RSACryptoServiceProvider publicRSA = (RSACryptoServiceProvider)cert.PublicKey.Key;

            //Use Encoding class to transform the textToEncrypt string into a byte[].
            var byteText = System.Text.Encoding.UTF8.GetBytes(textToEncrypt);

            //Call the 'Encrypt' method, passing in the ecryption data which will return a byte[].
            var encryptedData = publicRSA.Encrypt(byteText, false);

            return Convert.ToBase64String(encryptedData);

        }
        public static string DecryptWithCertificate(X509Certificate2 cert, String textToDecrypt)
        {
            if (cert == null || String.IsNullOrEmpty(textToDecrypt))
                throw new Exception("Decryption Error: Decryption certificate is null please asnure if you have right thumbprint or subject");
            if (!(cert.HasPrivateKey))
                throw new Exception("Decryption Error: Cretificate doesn't have private key and therefore can't be used for decryption");

            RSACryptoServiceProvider privateRSA = (RSACryptoServiceProvider)cert.PrivateKey;

            byte[] byteEncryptedData = Convert.FromBase64String(textToDecrypt);

            byte[] byteDataToDecrypt = privateRSA.Decrypt((byteEncryptedData), false);


            return new UTF8Encoding().GetString(byteDataToDecrypt);
        }
    }
}
