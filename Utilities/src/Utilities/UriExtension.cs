using System;

namespace Utilities
{
    public static class UriExtension
    {
        /// <summary>
        /// The file path a document URI stands for: the local path of an absolute URI, or the
        /// unescaped text of a relative one.
        /// </summary>
        public static string GetPathString(this Uri uri)
        {
            return uri.IsAbsoluteUri ? uri.LocalPath : Uri.UnescapeDataString(uri.OriginalString);
        }

        /// <summary>
        /// The same URI with its escaped characters decoded.
        /// </summary>
        public static Uri GetUrlDecodedUri(this Uri uri)
        {
            return new Uri(Uri.UnescapeDataString(uri.OriginalString), UriKind.RelativeOrAbsolute);
        }
    }
}
