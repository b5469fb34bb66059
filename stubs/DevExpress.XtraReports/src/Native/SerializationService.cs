// Stand-in for DevExpress XtraReports' data serialization service: the serializers a report
// layout uses to keep its data source with it (see XtraReport.SaveLayoutToXml).
using System.Collections.Generic;

namespace DevExpress.XtraReports.Native
{
    public interface IDataSerializer
    {
        bool CanSerialize(object data, object extensionProvider);

        string Serialize(object data, object extensionProvider);

        bool CanDeserialize(string value, string typeName, object extensionProvider);

        object Deserialize(string value, string typeName, object extensionProvider);
    }

    public static class SerializationService
    {
        private static readonly Dictionary<string, IDataSerializer> serializers = new Dictionary<string, IDataSerializer>();

        /// <summary>Registers (or replaces) the serializer of that name.</summary>
        public static void RegisterSerializer(string name, IDataSerializer serializer)
        {
            lock (serializers)
                serializers[name] = serializer;
        }

        internal static KeyValuePair<string, IDataSerializer>[] Serializers
        {
            get
            {
                lock (serializers)
                    return new List<KeyValuePair<string, IDataSerializer>>(serializers).ToArray();
            }
        }
    }
}
