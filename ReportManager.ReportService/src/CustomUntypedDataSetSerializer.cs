using System.Data;
using System.IO;
using DevExpress.XtraReports.Native;

namespace ReportManager.ReportService
{
    /// <summary>
    /// Keeps a report's data source with its layout when the source is an untyped DataSet (as
    /// the default sources are): the DataSet's XML with its schema, read back into a new DataSet.
    /// </summary>
    public class CustomUntypedDataSetSerializer : IDataSerializer
    {
        public bool CanSerialize(object data, object extensionProvider)
        {
            return data != null && data.GetType() == typeof(DataSet);
        }

        public string Serialize(object data, object extensionProvider)
        {
            using (StringWriter writer = new StringWriter())
            {
                ((DataSet)data).WriteXml(writer, XmlWriteMode.WriteSchema);
                return writer.ToString();
            }
        }

        public bool CanDeserialize(string value, string typeName, object extensionProvider)
        {
            return typeName == typeof(DataSet).FullName && !string.IsNullOrEmpty(value);
        }

        public object Deserialize(string value, string typeName, object extensionProvider)
        {
            DataSet dataSet = new DataSet();
            using (StringReader reader = new StringReader(value))
                dataSet.ReadXml(reader, XmlReadMode.ReadSchema);
            return dataSet;
        }
    }
}
