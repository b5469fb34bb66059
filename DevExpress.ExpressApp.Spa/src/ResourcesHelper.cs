/*
 * Reads embedded manifest resources into byte arrays, writes them to files, and computes an MD5
 * fingerprint of a resource as uppercase hex.
 */
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Reflection;

namespace DevExpress.ExpressApp.Spa {
    public class ResourcesHelper {
        public static void SaveResourceFromCurrentAssemblyToFile(string resourceName, string fileName) {
            var bytes = ReadResourceFromCurrentAssembly(resourceName);

            File.WriteAllBytes(fileName, bytes);
        }
        public static string CalculateMd5HashForResource(string resourceName) {
            var bytes = ReadResourceFromCurrentAssembly(resourceName);

            return CalculateMd5HashForBytes(bytes);
        }
        /// <summary>
        /// Each hash byte becomes two uppercase hex digits, so the 16-byte MD5 hash gives a
        /// 32-character string; for example, byte 0x0A becomes "0A".
        /// </summary>
        protected static string CalculateMd5HashForBytes(byte[] bytes) {
            MD5 md5 = MD5.Create();
            byte[] hash = md5.ComputeHash(bytes);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++) {
                sb.Append(hash[i].ToString("X2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Reads from the assembly that contains ResourcesHelper, not from the caller's assembly.
        /// </summary>
        public static byte[] ReadResourceFromCurrentAssembly(string resourceName) {
            return ReadResourceFromAssembly(resourceName, typeof(ResourcesHelper).Assembly);
        }
        /// <summary>
        /// Returns null when the assembly has no resource with that name; otherwise it reads the
        /// stream's full length into a new array.
        /// </summary>
        public static byte[] ReadResourceFromAssembly(string resourceName, Assembly assembly) {
            byte[] bytes = null;

            using (Stream stream = assembly.GetManifestResourceStream(resourceName)) {
                if (stream != null) {
                    bytes = new byte[stream.Length];
                    stream.Read(bytes, 0, (int)stream.Length);
                }
            }

            return bytes;
        }
    }
}
