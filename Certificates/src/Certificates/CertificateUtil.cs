using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Certificates
{
	internal class CertificateUtil
	{
		/// <summary>
		/// Finds the certificate in the store.
		/// </summary>
		/// <param name="storeLocation">The store location.</param>
		/// <param name="subjectName">The subject.</param>
		/// <returns>Returns certificate from store.</returns>
		public static X509Certificate2 FindCertificateBySubject(StoreLocation storeLocation, string subjectName)
		{
			X509Store x509Store = new X509Store(storeLocation);
			x509Store.Open(OpenFlags.ReadOnly);
			X509Certificate2Collection certificates = x509Store.Certificates;
			X509Certificate2 result = null;
			foreach (X509Certificate2 current in certificates)
			{
				if (current.Subject == subjectName)
				{
					result = current;
					break;
				}
			}
			if (result == null)
			{
				Console.WriteLine("The certificate (" + subjectName + ") was not found in the store.");
			}
			x509Store.Close();
			return result;
		}

		/// <summary>
		/// Dumps the certificate to console.
		/// </summary>
		/// <param name="certificate">The certificate.</param>
		public static void PrintCertificateInfo(X509Certificate2 certificate)
		{
			if (certificate == null)
			{
				throw new Exception("Error: certificate was null.");
			}
			Console.WriteLine("Subject ==>  {0}   {1}", Environment.NewLine, certificate.Subject);
			Console.WriteLine("1.2) Issuer ==>  {0}   {1}", Environment.NewLine, certificate.Issuer);
			Console.WriteLine("1.1) Version ==>  {0}      {1}", Environment.NewLine, certificate.Version);
			Console.WriteLine("2.0) Valid From ==>  {0}{1}", Environment.NewLine, certificate.NotBefore);
			Console.WriteLine("2.1) Valid To ==>  {0}{1}", Environment.NewLine, certificate.NotAfter);
			Console.WriteLine("3.0) Thumbprint ==>{0}              {1}", Environment.NewLine, certificate.Thumbprint);
			Console.WriteLine("4.0) Serial Number ==>{0}   {1}", Environment.NewLine, certificate.SerialNumber);
			Console.WriteLine("5.0) Key ALgorithm ==> {0} {1}", Environment.NewLine, certificate.PublicKey.Oid.FriendlyName);
			Console.WriteLine("8.0) Public Key String Value ==>{0}      {1}", Environment.NewLine, certificate.PublicKey.EncodedKeyValue.Format(multiLine: true));
			Console.WriteLine("1.0) Raw Data ==>{0}       Length:{1}", Environment.NewLine, certificate.RawData.Length);
			Console.WriteLine("9.0) Certificate Archived ==>{0}    {1}", Environment.NewLine, certificate.ToString(true));
			Console.WriteLine("6.0) Public Key ==>{0}      {1}", Environment.NewLine, certificate.PublicKey.Key.ToXmlString(includePrivateParameters: false));
		}

		/// <summary>
		/// Encrypts the specified data with the certificate's public key.
		/// </summary>
		/// <param name="certificate">The certificate.</param>
		/// <param name="dataToEncrypt">The data to encrypt.</param>
		/// <returns>Returns encrypted data.</returns>
		/// <exception cref="System.Exception">Error:The data to encrypt was null or empty.</exception>
		public static string EncryptWithPublicKey(X509Certificate2 certificate, string dataToEncrypt)
		{
			if (certificate == null || string.IsNullOrEmpty(dataToEncrypt))
			{
				throw new Exception("Error:The data to encrypt was null or empty.");
			}
			RSACryptoServiceProvider rsacryptoServiceProvider = (RSACryptoServiceProvider)certificate.PublicKey.Key;
			byte[] bytes = Encoding.UTF8.GetBytes(dataToEncrypt);
			return Convert.ToBase64String(rsacryptoServiceProvider.Encrypt(bytes, fOAEP: false));
		}

		/// <summary>
		/// Decrypts the specified data with the certificate's private key.
		/// </summary>
		/// <param name="certificate">The certificate.</param>
		/// <param name="dataToDecrypt">The data to decrypt.</param>
		/// <returns>Returns decrypted data.</returns>
		/// <exception cref="Exception">Error:The certificate passed does not have a private key.
		/// or
		/// Error:The data to Decrypt was null or empty.</exception>
		public static string DecryptWithPrivateKey(X509Certificate2 certificate, string dataToDecrypt)
		{
			if (certificate == null || string.IsNullOrEmpty(dataToDecrypt))
			{
				throw new Exception("Error:The data to Decrypt was null or empty.");
			}
			if (!certificate.HasPrivateKey)
			{
				throw new Exception("Error:The certificate passed does not have a private key.");
			}
			RSACryptoServiceProvider rsacryptoServiceProvider = (RSACryptoServiceProvider)certificate.PrivateKey;
			byte[] bytes = Convert.FromBase64String(dataToDecrypt);
			byte[] array = rsacryptoServiceProvider.Decrypt(bytes, fOAEP: false);
			return Encoding.UTF8.GetString(array);
		}
	}
}
