using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace DataLoggerModel.Helpers
{
    /// <summary>The table of a data logger as the web HMI reads it: its name and columns.</summary>
    [DataContract]
    public class DataLoggerTable
    {
        public DataLoggerTable(DataLoggerSettings settings)
        {
            Name = settings.Name;
            TableName = settings.TableName;
            Columns = settings.Columns.OrderBy(c => c.Index).Select(c => c.ColumnName).ToList();
        }

        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string TableName { get; set; }
        [DataMember]
        public List<string> Columns { get; set; }
    }

    public static class DataLoggerSettingsHelper
    {
        /// <summary>True for a column whose tag holds an object (a prototype instance): the
        /// server records it from the prototype's member tags.</summary>
        public static bool IsObjectTypeValue(DataLoggerColumn column)
        {
            return column.UFUATagReference?.DataType == UFUAModel.DataType.OBJECT;
        }
    }
}
