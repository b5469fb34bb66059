/*
 * Turns a string into a client identifier: dots, spaces, hyphens and slashes become underscores,
 * leading @ signs are dropped, and a leading digit gets an underscore in front; for example, "1
 * a.b" becomes "_1_a_b".
 */
using System;

namespace DevExpress.ExpressApp.Spa {
    public static class SpaStringExtensions {
        public static string ToClientIdentifier(this string str) {
            str = str.Replace('.', '_').Replace(" ", "_").TrimStart('@').Replace('-', '_').Replace('/', '_').Replace('\\', '_');
            if(str.Length > 0 && char.IsDigit(str[0])) {
                str = "_" + str;
            }
            return str;
        }
    }
}
