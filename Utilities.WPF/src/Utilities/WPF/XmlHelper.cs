using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Markup;
using System.Xml;

namespace Utilities.WPF
{
    /// <summary>
    /// Reads WPF elements from XAML text and writes them back.
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// The element the XAML text describes; null for empty text.
        /// </summary>
        public static object ReadUIElement(string xaml, ParserContext context)
        {
            if (string.IsNullOrEmpty(xaml))
                return null;
            return context == null ? XamlReader.Parse(xaml) : XamlReader.Parse(xaml, context);
        }

        /// <summary>
        /// The XAML the XAML writer gives for an element, indented.
        /// </summary>
        public static string XamlWriterFormatted(object element)
        {
            StringBuilder text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
                XamlWriter.Save(element, new XamlDesignerSerializationManager(writer) { XamlWriterMode = XamlWriterMode.Expression });
            return text.ToString();
        }

        /// <summary>
        /// True when the XAML writer cannot give back what the XAML says of the element: it fails
        /// on the element, or the XAML holds markup extensions ({Binding ...}, {StaticResource ...})
        /// that the writer would replace by their current values.
        /// </summary>
        public static bool CheckProblematicXamlWriter(FrameworkElement element, string xaml)
        {
            try
            {
                XamlWriter.Save(element);
            }
            catch (Exception)
            {
                return true;
            }
            return !string.IsNullOrEmpty(xaml) && Regex.IsMatch(xaml, "=\\s*\"\\{(?!\\})");
        }

        /// <summary>
        /// The assemblies the XAML's clr-namespace mappings name ("clr-namespace:N;assembly=A").
        /// </summary>
        public static List<string> GetAssemblyListInXaml(string xaml)
        {
            if (string.IsNullOrEmpty(xaml))
                return new List<string>();
            return Regex.Matches(xaml, "clr-namespace:[^\";]*;assembly=([^\";]+)").Cast<Match>().Select(m => m.Groups[1].Value.Trim()).Distinct().ToList();
        }
    }
}
