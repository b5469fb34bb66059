/*
 * Serves binary property values to the SPA client. It reads them from the database into a stream,
 * detects an image MIME type from leading bytes, computes a content hash, and builds stream URLs
 * carrying that hash. Hashes are MD5 digests formatted through Guid, with null meaning no content.
 * EmptyHash replaces that null in URLs and in the hash expression. GetStreamHashExpression calls
 * GetByteArrayHash(object), so expression-built code gets the same hash as the object-level
 * helpers.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using System.Security.Cryptography;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Spa.Utils;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;

namespace DevExpress.ExpressApp.Spa.Utils {
    public class StreamMetadata {
        public string FileName { get; set; }
        public string ContentType { get; set; }
        public string Hash { get; set; }
    }

    public class StreamHelper {
		public static readonly string EmptyHash = "empty";

		public static string GetStreamHash(Stream stream) {
            if(stream != null && stream.Length > 0) {
                string result = null;
                using(var md5 = MD5.Create()) {
                    // ComputeHash reads from the current position to the end, so callers rewind
                    // first. The 16-byte digest fits the Guid constructor exactly, giving its
                    // hyphenated text form.
                    result = (new Guid(md5.ComputeHash(stream))).ToString();
                }
                return result;
            }
            return null;
        }

        public static string GetByteArrayHash(object propertyValue) {
            byte[] rawStreamValue = null;
            if(propertyValue is Image) {
                // Images are hashed through their byte encoding; a value that is neither an Image
                // nor a byte array yields null.
                rawStreamValue = ImageHelper.ConvertImageToByteArray((Image)propertyValue);
            }
            else {
                rawStreamValue = propertyValue as byte[];
            }
            // This binds to the more specific byte[] overload, so it is not recursive.
            return GetByteArrayHash(rawStreamValue);
        }
        
        public static string GetByteArrayHash(byte[] bytes) {
            if(bytes != null && bytes.Length > 0) {
                string result = null;
                using(var md5 = MD5.Create()) {
                    result = (new Guid(md5.ComputeHash(bytes))).ToString();
                }
                return result;
            }
            return null;
        }

        public static string GetMimeType(Stream value)
        {
            // Checks run in order and the first match wins. Unrecognised, empty or null input
            // falls back to a generic streaming type. The PNG signature is compared from offset 1.
            if (value != null && value.Length > 0)
            {
                if (IsMaskMatch(value, 0, new byte[] { 0x4D, 0x4D }) ||
                    IsMaskMatch(value, 0, new byte[] { 0x49, 0x49 })){
                    return "image/tiff";
                }

                if (IsMaskMatch(value, 1, new byte[] { 0x50, 0x4E, 0x47 })){
                    return "image/png";
                }

                if (IsMaskMatch(value, 0, new byte[] { 0x47, 0x49, 0x46, 0x38 })){
                    return "image/gif";
                }

                if (IsMaskMatch(value, 0, new byte[] { 0xFF, 0xD8 })){
                    return "image/jpeg";
                }

                if (IsMaskMatch(value, 0, new byte[] { 0x42, 0x4D })){
                    return "image/bmp";
                }
            }
            return "application/streamingmedia";
        }

        /// <summary>
        /// Each byte is read after seeking to offset plus index, and the position is reset to 0
        /// after every read. Reading past the end gives -1, which never equals a byte. Example: a
        /// 3-byte stream checked at offset 1 with a 3-byte mask reads position 3, gets -1 and
        /// returns false.
        /// </summary>
        private static bool IsMaskMatch(Stream stream, int offset, params byte[] mask) {
            if(stream == null || stream.Length < mask.Length) {
                return false;
            }
            for(int pos = 0; pos < mask.Length; pos++) {
                stream.Seek(offset + pos, SeekOrigin.Begin);
                int read = stream.ReadByte();
                stream.Position = 0;
                if(read != mask[pos]) {
                    return false;
                }
            }
            return true;
        }

        public static bool IsStreamingType(Type type) {
            return typeof(Image).IsAssignableFrom(type) || type == typeof(byte[]);
        }
        
        /// <summary>
        /// Returns null when the object or property value is missing. Byte arrays are wrapped
        /// directly and images converted; IFileData is copied and supplies the file name. Any other value type leaves
        /// result null, and the rewind below then throws.
        /// </summary>
        public static Stream ReadStreamFromDatabase(XafApplication application, string objectType, string id, string property, out StreamMetadata metadata) {
            metadata = new StreamMetadata();
            IDisposable[] objectsToDispose;
            object fileData = ObjectDataHelper.GetObjectData(application, objectType, id, property, out objectsToDispose);            
            MemoryStream result = null;
            try {
                if(fileData != null) {
                    if(fileData is byte[]) {
                        result = new MemoryStream((byte[])fileData);
                    }
                    else if(fileData is Image) {
                        result = new MemoryStream(ImageHelper.ConvertImageToByteArray((Image)fileData));
                    }
                    else if(fileData is IFileData) {
                        var fileDataObject = ((IFileData)fileData);
                        result = new MemoryStream();
                        fileDataObject.SaveToStream(result);
                        metadata.FileName = fileDataObject.FileName;
                    }
                    // Detection leaves the position at 0, but hashing reads to the end, so the
                    // stream is rewound again before it is returned.
                    result.Position = 0;
                    metadata.ContentType = GetMimeType(result);
                    metadata.Hash = GetStreamHash(result);
                    result.Position = 0;
                }
            }
            finally {
                // The object space is disposed whether reading succeeds or fails; if GetObjectData
                // throws, it has already disposed it.
                if(objectsToDispose != null) {
                    foreach(var disposable in objectsToDispose) {
                        disposable.Dispose();
                    }
                }                
            }
            return result;
        }

        public static Expression GetStreamHashExpression(Expression target, IMemberInfo memberInfo) {
            // The property is read and cast to the member's declared type, then hashed; a null
            // hash becomes EmptyHash.
            Expression member = Expression.Convert(Expression.Property(target, memberInfo.Name), memberInfo.MemberType);
            MethodInfo getHashRawValueMethod = typeof(StreamHelper).GetMethod("GetByteArrayHash", new Type[] { typeof(object) });
            Expression getHashExpression = Expression.Call(getHashRawValueMethod, member);
            return Expression.Condition(Expression.Equal(getHashExpression, Expression.Constant(null)), Expression.Constant(StreamHelper.EmptyHash), getHashExpression);
        }

        public static string BuildStreamUrl(string objectType, object objectKey, string propertyName) {
            // Example: type Order, key 5 and property Photo give api/streams/Order/5/Photo; parts
            // are inserted as they are, without encoding.
            return string.Format("api/streams/{0}/{1}/{2}", objectType, objectKey, propertyName);
        }

        public static string BuildStreamUrl(string objectType, object objectKey, string propertyName, string streamHash) {
            // The hash ties the URL to the content, so changed content gives a new URL; a null
            // hash gives ?hash=empty.
            return string.Format("{0}?hash={1}", BuildStreamUrl(objectType, objectKey, propertyName), streamHash ?? StreamHelper.EmptyHash); 
        }
    }
}
