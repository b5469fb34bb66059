/*
 * Builds the markup for a client control: a div with an optional id, class and width/height style
 * taken from the settings plus a knockout data-bind, and a script that applies a JavaScript
 * object's bindings to that div.
 */
using System.Linq;

namespace DevExpress.AspNetCore.Reporting.Native {
    public class ClientControlHtmlGenerator {
        public static string GenerateHtmlElement(ClientControlSettingsBase settings, string dataPropertyName, string dataBindingName) {
            string classAttribute = string.IsNullOrEmpty(settings.CssClassName) ? null : " class=\"" + settings.CssClassName + "\"";
            string idAttribute = string.IsNullOrEmpty(settings.Name) ? null : " id=\"" + settings.Name + "\"";
            string widthStyle = string.IsNullOrEmpty(settings.Width) ? null : "width:" + settings.Width;
            string heightStyle = string.IsNullOrEmpty(settings.Height) ? null : "height:" + settings.Height;
            string htmlStyle = string.Join(";", new string[] { widthStyle, heightStyle });
            string styleAttribute = string.IsNullOrEmpty(htmlStyle) ? null : string.Format(" style=\"{0}\"", htmlStyle);
            // Attributes appear in id, class, style order; for dataBindingName "dxDesigner" and
            // dataPropertyName "model" the tag ends with data-bind="dxDesigner:model".
            return string.Format("<div{0}{1}{2} data-bind=\"{3}:{4}\"></div>", idAttribute, classAttribute, styleAttribute, dataBindingName, dataPropertyName);
        }
        /// <summary>
        /// elementId must equal the id written from settings.Name, or the jQuery lookup finds no
        /// element to bind.
        /// </summary>
        public static string GetBindingScriptElement(string jsObject, string elementId) {
            return "<script type=\"text/javascript\">\r\n"
+ "(function(){ko.applyBindings(" + jsObject + ", $(\"#" + elementId + "\")[0]);})()\r\n"
+ "</script>";
        }
    }
}
