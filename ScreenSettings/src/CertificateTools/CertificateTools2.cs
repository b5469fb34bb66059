/*
 * Finds an X509 certificate in a store by exact subject match, prints its fields to the console,
 * and uses its RSA keys to turn text into Base64 ciphertext and back. EncryptWithPublicKey
 * produces Base64 that DecryptWithPrivateKey accepts only when the decrypting certificate holds
 * the matching private key. Both directions encode text as UTF-8 and pass false for OAEP, so they
 * use PKCS#1 v1.5 padding and must agree on it.
 */
namespace CertificateTools
{
	using System;
	using System.Security.Cryptography;
	using System.Security.Cryptography.X509Certificates;
	using System.Text;

	internal class CertificateTools2
	{
		/// <summary>
		/// Returns the first certificate whose full Subject distinguished name, such as
		/// "CN=Example, O=Org", equals the argument, or null after printing a console notice when
		/// none matches.
		/// </summary>
		public static X509Certificate2 FindCertificateBySubject(StoreLocation storeLocation, string subject)
		{
			// This constructor opens the store named "My" (personal certificates) at the given
			// location.
			X509Store store = new X509Store(storeLocation);
			store.Open(OpenFlags.ReadOnly);
			X509Certificate2Collection certificates = store.Certificates;
			X509Certificate2 result = null;
			X509Certificate2Enumerator enumerator = certificates.GetEnumerator();
			while (enumerator.MoveNext())
			{
				X509Certificate2 certificate = enumerator.Current;
				// String == is an ordinal, case-sensitive comparison, so "CN=example" does not
				// match a subject of "CN=Example".
				if (certificate.Subject == subject)
				{
					result = certificate;
					break;
				}
			}
			if (result == null)
			{
				Console.WriteLine(StringTable.Initializer.y3clw3LGu(5682) + subject + StringTable.Initializer.y3clw3LGu(5732));
			}
			store.Close();
			return result;
		}

		public static void PrintCertificateDetails(X509Certificate2 certificate)
		{
			// A null certificate raises an exception rather than printing anything.
			if (certificate == null)
			{
				throw new Exception(StringTable.Initializer.y3clw3LGu(5764));
			}
			// Each line passes Environment.NewLine and one certificate field as the two format
			// arguments to the StringTable.Initializer.y3clw3LGu text.
			Console.WriteLine(StringTable.Initializer.y3clw3LGu(5838), (object)Environment.NewLine, (object)certificate.Subject);
			Console.WriteLine(StringTable.Initializer.y3clw3LGu(5878), (object)Environment.NewLine, (object)certificate.Issuer);
			Console.WriteLine(StringTable.Initializer.y3clw3LGu(5916), (object)Environment.NewLine, (object)certificate.Version);
			Console.WriteLine(StringTable.Initializer.y3clw3LGu(5956), (object)Environment.NewLine, (object)certificate.NotBefore);
			Console.WriteLine(StringTable.Initializer.y3clw3LGu(6002), (object)Environment.NewLine, (object)certificate.NotAfter);
			Console.WriteLine(StringTable.Initializer.y3clw3LGu(6050), (object)Environment.NewLine, (object)certificate.Thumbprint);
			Console.WriteLine(StringTable.Initializer.y3clw3LGu(6096), (object)Environment.NewLine, (object)certificate.SerialNumber);
			Console.WriteLine(StringTable.Initializer.y3clw3LGu(6148), (object)Environment.NewLine, (object)certificate.PublicKey.Oid.FriendlyName);
			Console.WriteLine(StringTable.Initializer.y3clw3LGu(6200), (object)Environment.NewLine, (object)certificate.PublicKey.EncodedKeyValue.Format(true));
			Console.WriteLine(StringTable.Initializer.y3clw3LGu(6260), (object)Environment.NewLine, (object)certificate.RawData.Length);
			Console.WriteLine(StringTable.Initializer.y3clw3LGu(6316), (object)Environment.NewLine, (object)certificate.ToString(true));
			// ToXmlString(false) exports only the public parameters (modulus and exponent), never
			// private key material.
			Console.WriteLine(StringTable.Initializer.y3clw3LGu(6384), (object)Environment.NewLine, (object)certificate.PublicKey.Key.ToXmlString(false));
		}

		public static string EncryptWithPublicKey(X509Certificate2 certificate, string plainText)
		{
			if (certificate == null || string.IsNullOrEmpty(plainText))
			{
				throw new Exception(StringTable.Initializer.y3clw3LGu(6460));
			}
			// The cast requires the public key to be exposed as RSACryptoServiceProvider; any
			// other key type throws InvalidCastException.
			RSACryptoServiceProvider rSACryptoServiceProvider = (RSACryptoServiceProvider)certificate.PublicKey.Key;
			byte[] inArray = Encoding.UTF8.GetBytes(plainText);
			// PKCS#1 v1.5 caps the input at the key size in bytes minus 11; a 2048-bit key takes
			// at most 256 − 11 = 245 UTF-8 bytes, and longer input throws CryptographicException.
			return Convert.ToBase64String(rSACryptoServiceProvider.Encrypt(inArray, false));
		}

		public static string DecryptWithPrivateKey(X509Certificate2 certificate, string cipherText)
		{
			if (certificate == null || string.IsNullOrEmpty(cipherText))
			{
				throw new Exception(StringTable.Initializer.y3clw3LGu(6586));
			}
			// Without a private key, PrivateKey would be null and Decrypt would throw
			// NullReferenceException instead of this message.
			if (!certificate.HasPrivateKey)
			{
				throw new Exception(StringTable.Initializer.y3clw3LGu(6712));
			}
			RSACryptoServiceProvider rSACryptoServiceProvider = (RSACryptoServiceProvider)certificate.PrivateKey;
			// Input must be Base64 output from EncryptWithPublicKey; malformed Base64 throws
			// FormatException.
			byte[] inArray = Convert.FromBase64String(cipherText);
			byte[] bytes = rSACryptoServiceProvider.Decrypt(inArray, false);
			return Encoding.UTF8.GetString(bytes);
		}
	}
}
