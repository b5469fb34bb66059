/*
 * Stores string properties encrypted through XPO by running non-empty strings through
 * RijndaelCipher on the way in and out; the write path encrypts and the read path decrypts.
 */
using System;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;

namespace GalvaTec {
    public class EncryptedValueConverter : ValueConverter {
        public override object ConvertFromStorageType(object value) {
            if (value is string) {
                // Empty stored text reads back as null, not as an empty string.
                if (string.IsNullOrEmpty((string)value)) {
                    return null;
                }
                return Encryption.RijndaelCipher.Decrypt((string)value, null);
            }
            return null;
        }
        public override object ConvertToStorageType(object value) {
            if (value is string) {
                if (string.IsNullOrEmpty((string)value)) {
                    return null;
                }
                return Encryption.RijndaelCipher.Encrypt((string)value, null);
            }
            // Any non-string value, including null, is stored as null instead of being passed
            // through.
            return null;
        }
        public override Type StorageType => typeof(string);
    }
}
