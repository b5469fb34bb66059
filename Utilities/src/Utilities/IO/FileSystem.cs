using System.IO;
using System.Xml;

namespace Utilities.IO
{
    public static class FileSystem
    {
        /// <summary>
        /// Whether a file holds XML text (documents are stored either as XML or encrypted).
        /// A missing file or one whose content does not start as XML gives false.
        /// </summary>
        public static bool IsXmlFile(string path)
        {
            if (!File.Exists(path))
                return false;
            try
            {
                using (XmlReader reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                    return reader.MoveToContent() == XmlNodeType.Element;
            }
            catch (XmlException)
            {
                return false;
            }
        }
    }
}
