namespace DataLoggerManager.Encryption
{
    /// <summary>Encrypts the XML of a safely file written for the CFR21 account.</summary>
    internal static class XmlEncryption
    {
        internal static string Encrypt(string xml, byte[] key)
        {
            return global::Encryption.RijndaelCipher.Encrypt(xml, key);
        }
    }
}
