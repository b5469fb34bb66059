/*
 * Holds the "*" select-all constant and a shared, writable array of comma, colon, semicolon and
 * whitespace delimiters.
 */
using System.Runtime.CompilerServices;

namespace DevExpress.ExpressApp.Security{
    public class MemberPermissionRequestProcessor {
        public const string SelectAllString = "*";
        public static char[] Delimiters = { ',', ':', ';', ' ', '\r', '\n', '\t' };
    }
}
