using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Utilities.Logger;

namespace Utilities
{
    /// <summary>
    /// Turns data-contract objects into XML text and back, and reads such XML from files.
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// The XML text of an object, written by the data contract serializer of its own type.
        /// </summary>
        public static string ToXml(object value)
        {
            if (value == null)
                return null;
            DataContractSerializer serializer = new DataContractSerializer(value.GetType());
            StringBuilder text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
                serializer.WriteObject(writer, value);
            return text.ToString();
        }

        /// <summary>
        /// The object read back from the XML text that ToXml wrote. Null or empty text gives the
        /// default of T.
        /// </summary>
        public static T FromXml<T>(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return default(T);
            DataContractSerializer serializer = new DataContractSerializer(typeof(T));
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                return (T)serializer.ReadObject(reader);
        }

        /// <summary>
        /// Reads the object stored in a file. A missing or unreadable file gives a new, empty T;
        /// the failure is logged with the name of what was being imported.
        /// </summary>
        public static T ImportFromFile<T>(string path, string name) where T : new()
        {
            try
            {
                if (File.Exists(path))
                    return FromXml<T>(File.ReadAllText(path));
            }
            catch (Exception ex)
            {
                Logger.Logger.GetDestinationLog(LoggerDestination.Log).Warn(string.Format("{0}: {1}", name, ex.Message), ex);
            }
            return new T();
        }

        /// <summary>
        /// One dynamic object per element named elementName, whose members are the element's
        /// attributes. With ignoreNamespaces, namespace declarations are left out and attributes
        /// are named without their prefix.
        /// </summary>
        public static IEnumerable<dynamic> GetExpandoAttributeFromXml(string xml, string elementName, bool ignoreNamespaces)
        {
            List<dynamic> result = new List<dynamic>();
            XDocument document = XDocument.Parse(xml);
            foreach (XElement element in document.Descendants().Where(e => e.Name.LocalName == elementName))
            {
                IDictionary<string, object> item = new ExpandoObject();
                foreach (XAttribute attribute in element.Attributes())
                {
                    if (ignoreNamespaces && attribute.IsNamespaceDeclaration)
                        continue;
                    item[ignoreNamespaces ? attribute.Name.LocalName : attribute.Name.ToString()] = attribute.Value;
                }
                result.Add(item);
            }
            return result;
        }
    }
}
