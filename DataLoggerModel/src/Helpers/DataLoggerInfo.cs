using System.Runtime.Serialization;

namespace DataLoggerModel.Helpers
{
    /// <summary>What the restore tool needs to write a data logger's "safely" file back: the
    /// database (provider and plain connection string) and the table.</summary>
    [DataContract]
    public class DataLoggerInfo
    {
        public DataLoggerInfo(DataLoggerSettings settings)
        {
            Name = settings.Name;
            DataProvider = settings.ConnectionSettings.DataProvider;
            Connection = settings.ConnectionSettings.Connection;
            TableName = settings.TableName;
        }

        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string DataProvider { get; set; }
        [DataMember]
        public string Connection { get; set; }
        [DataMember]
        public string TableName { get; set; }
    }
}
