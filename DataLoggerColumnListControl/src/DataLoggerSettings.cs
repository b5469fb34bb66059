using System.Collections.Generic;

namespace DataLoggerColumnListControl
{
    /// <summary>A data logger's table: its name, table name and the column holding the UTC record time.</summary>
    public class DataLoggerSettings
    {
        public string Name { get; set; }
        public string TableName { get; set; }
        public string UtcTimeColumnName { get; set; }
        public DataLoggerColumns Columns { get; set; } = new DataLoggerColumns();
    }

    /// <summary>One logged tag: its column, and the column of its source time stamp when it has one.</summary>
    public class DataLoggerColumn
    {
        public string TagName { get; set; }
        public string ColumnName { get; set; }
        public bool AddSourceTimeStampColumn { get; set; }
        public string SourceTimeStampColumnName { get; set; }
        public bool HasSourceTimeStamp => AddSourceTimeStampColumn;
    }

    public class DataLoggerColumns : List<DataLoggerColumn>
    {
    }
}
