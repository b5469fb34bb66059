using System;
using System.Security.Cryptography;
using System.Text;

namespace Encryption
{
    /// <summary>
    /// Protects text for the account the process runs under (the system's data protection, with
    /// optional entropy) and gives it as Base64; only that account can read it back.
    /// </summary>
    public static class DataProtector
    {
        public static string Hash(string text, byte[] entropy)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), entropy, DataProtectionScope.CurrentUser));
        }

        public static string dCjnedEXBV(string text, byte[] entropy)
        {
            return Hash(text, entropy);
        }
    }
}
