/*
 * JavaScript-encodes strings and wraps them in double quotes, and writes dictionaries as JSON into
 * a caller's StringBuilder.
 */
using System.Collections;
using System.Text;
using System.Text.Encodings.Web;

using DevExpress.Web.Internal;
using DevExpress.XtraReports.Web.Native.ClientControls.Services;

namespace DevExpress.AspNetCore.Reporting.Native.Services {
    public class AspNetCoreEncodingService : IEncodingService {
        public string EncodeJavaScriptString(string javascriptCode) {
            if(javascriptCode == null)
                return "\"\"";
            // JavaScriptEncoder.Default escapes quotes, backslashes and HTML-sensitive characters,
            // so the result is a usable string literal.
            return "\"" + JavaScriptEncoder.Default.Encode(javascriptCode) + "\"";
        }

        public void AppendDictionary(StringBuilder stb, IDictionary dictionary, bool useDoubleQuotesMark) {
            var options = new JSONOptions(true, false, true);
            options.UseDoubleQuotesMark = useDoubleQuotesMark;
            HtmlConvertor.ToJSON(stb, dictionary, options);
        }

        public void AppendDictionary(StringBuilder stb, IDictionary dictionary) {
            // Defaults to double quotes around names and values.
            AppendDictionary(stb, dictionary, true);
        }
    }
}
