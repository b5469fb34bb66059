namespace App.Certificates
{
    using System;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;


    internal class CertificateHelper
    {
        //
        // This function attempts to locate a cert with 
        // a given Subject name by searching the Personal
        // store of the given store location.
        //
        public static X509Certificate2 FindCertificateBySubject(StoreLocation StoreLocation, string SubjectName)
        {
            // Create a store instance.
            X509Store store = new X509Store(StoreLocation);

            // Open the X509 store.
            store.Open(OpenFlags.ReadOnly);

            // Get certificates collection.
            X509Certificate2Collection CertsInTheStore = store.Certificates;

            //Initialize certificate enumerator.
            X509Certificate2Enumerator CertEnumerator = CertsInTheStore.GetEnumerator();

            // Initialize X509Certificate2 object to null.
            X509Certificate2 foundCertificate = null;

            // Loop through all certificates in the store until
            // we get to the end of the collection or until we find
            // a cert with the given subject name.
            while (CertEnumerator.MoveNext())
            {
                // Get the current certificate.
                X509Certificate2 currentCert = CertEnumerator.Current;

                // If a cert with SubjectName has been found, stop looking.
                if (currentCert.Subject == SubjectName)
                {
                    // Set foundCertificate to the matching cert.
                    foundCertificate = currentCert;

                    // If a cert was found, exit the loop.
                    break;
                }
            }


            // If no cert with the given subject name was found,
            // display an error message.
            if (foundCertificate == null)
            {
                Console.WriteLine("A cert with a subject of " + SubjectName + " could not be found.");
            }

            // Close the store.
            store.Close();

            // Return the found cert, or null if none was found.
            return foundCertificate;
        }

        //
        // This function writes the details of a given
        // certificate to the console.
        //
        public static void PrintCertificateDetails(X509Certificate2 ResultCertificate)
        {

            if (ResultCertificate != null)
            {
                // Display the certificate subject name.
                Console.WriteLine("{0}SUBJECT: {1}", Environment.NewLine, ResultCertificate.Subject);

                // Display the issuer name of the found certificate.
                Console.WriteLine("{0}ISSUER: {1}", Environment.NewLine, ResultCertificate.Issuer);

                // Display Certifcate Version.
                Console.WriteLine("{0}CERTIFICATEVERSION: {1}", Environment.NewLine, ResultCertificate.Version);

                // Display the NotBefore issue Date.
                Console.WriteLine("{0}NOTBEFORE: {1}", Environment.NewLine, ResultCertificate.NotBefore);

                // Display the NotAfter Issue Date.
                Console.WriteLine("{0}NOTAFTER: {1}", Environment.NewLine, ResultCertificate.NotAfter);

                // Display the certificate thumbprint.
                Console.WriteLine("{0}THUMBPRINT: {1}", Environment.NewLine, ResultCertificate.Thumbprint);

                // Display the serial number.
                Console.WriteLine("{0}SERIALNUMBER: {1}", Environment.NewLine, ResultCertificate.SerialNumber);

                // Display the PublicKey algorithm name.
                Console.WriteLine("{0}PUBLICKEY: {1}", Environment.NewLine, ResultCertificate.PublicKey.Oid.FriendlyName);

                // Display the PublicKey Value.
                Console.WriteLine("{0}PUBLICKEY: {1}", Environment.NewLine, ResultCertificate.PublicKey.EncodedKeyValue.Format(true));

                // Display the RawData.
                Console.WriteLine("{0}RAWDATALENGTH: {1}", Environment.NewLine, ResultCertificate.RawData.Length);

                // Display the RawData.
                Console.WriteLine("{0}RAWDATASTRING: {1}", Environment.NewLine, ResultCertificate.ToString(true));

                // Display the PublicKey Value.
                Console.WriteLine("{0}PUBLICKEY: {1}", Environment.NewLine, ResultCertificate.PublicKey.Key.ToXmlString(false));

            }
            else
            {
                throw new Exception("emsdk.DPRySpcIP.failed");
            }
        }

        public static string EncryptWithCertificate(X509Certificate2 ResultCertificate, string plaintext)
        {
            // Encrypt a string using RSA.
            // The string is encrypted using the public key from the certificate.
            if (ResultCertificate == null)
                throw new Exception("emsdk.uhoKQr68h.cert.invalid");
            if (string.IsNullOrEmpty(plaintext))
                throw new Exception("emsdk.uhoKQr68h.cert.invalid");


            Byte[] arrayBytes = Encoding.UTF8.GetBytes(plaintext);
            RSACryptoServiceProvider rsaCsp = (RSACryptoServiceProvider)ResultCertificate.PublicKey.Key;

                return Convert.ToBase64String(rsaCsp.Encrypt(arrayBytes, false));
        }

        public static string DecryptWithCertificate(X509Certificate2 ResultCertificate, string ciphertext)
        {

            if (ResultCertificate == null)
                throw new Exception("emsdk.m9HXMaIxt.cert.invalid");
            if (string.IsNullOrEmpty(ciphertext))
                throw new Exception("emsdk.m9HXMaIxt.cert.invalid");
            // To decrypt the string, get the RSA private key 
            // from the certificate. 

            if (!ResultCertificate.HasPrivateKey)
                throw new Exception("emsdk.m9HXMaIxt.key.invalid");

            // Get the key.
            RSACryptoServiceProvider rsaCsp = (RSACryptoServiceProvider)ResultCertificate.PrivateKey;
            Byte[] arrayBytes = Convert.FromBase64String(ciphertext);

            // Decrypt the data.
            Byte[] plainTextBytes = rsaCsp.Decrypt(arrayBytes, false);

            // Convert the decrypted data to a string.
            return Encoding.UTF8.GetString(plainTextBytes);

        }
    }
}
