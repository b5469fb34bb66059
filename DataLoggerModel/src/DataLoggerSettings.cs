using System;
using System.Linq;
using DataReader;
using DataReaders;
using DevExpress.Xpo;
using UFUAModel;
using XpoHelpers;

namespace DataLoggerModel
{
    /// <summary>
    /// A data logger of the project: the table it writes (in ConnectionSettings' database), its
    /// columns, and when rows are recorded (on change after HysteresisTimeInterval, and every
    /// LoggingInterval).
    /// </summary>
    public class DataLoggerSettings : XPObject
    {
        /// <summary>Format of the data logger's console lines: time, then text.</summary>
        public const string LOG_MSG_FORMAT = "{0:G} : {1}";

        private string name, tableName;
        private DataReaderModel connectionSettings = new DataReaderModel();
        private RecordingType recordingType;
        private TimeSpan loggingInterval, hysteresisTimeInterval;
        private bool recordOnDataChange, skipCheckColumnsType, enableDataProtection, useAggregatedTables;
        private TagEntityReference enableRecordingTag, recordingTag, resettingTag;
        private int maxErrorBeforeFlush = 3, maxCacheSize = 10000, waitRetryTime = 10;
        private TimeSpan? maxAge;
        private int? maxTransactionsBeforeCommit = 100;

        public DataLoggerSettings(Session session) : base(session) { }

        [Size(255)]
        public string Name { get { return name; } set { SetPropertyValue(nameof(Name), ref name, value); } }

        /// <summary>The name the project editor lists the logger under; the same as Name.</summary>
        [NonPersistent]
        public string DataLoggerName => Name;

        /// <summary>The table of the rows; the logger's name when not set.</summary>
        [Size(255)]
        public string TableName { get { return string.IsNullOrEmpty(tableName) ? Name : tableName; } set { SetPropertyValue(nameof(TableName), ref tableName, value); } }

        [ValueConverter(typeof(DataReaderModelConverter))]
        public DataReaderModel ConnectionSettings { get { return connectionSettings; } set { SetPropertyValue(nameof(ConnectionSettings), ref connectionSettings, value); } }

        public RecordingType RecordingType { get { return recordingType; } set { SetPropertyValue(nameof(RecordingType), ref recordingType, value); } }

        /// <summary>Period of the periodic rows; zero records none.</summary>
        public TimeSpan LoggingInterval { get { return loggingInterval; } set { SetPropertyValue(nameof(LoggingInterval), ref loggingInterval, value); } }

        /// <summary>The data logger engine's name for LoggingInterval.</summary>
        [NonPersistent]
        public TimeSpan RecordingTimeInterval => LoggingInterval;

        public bool RecordOnDataChange { get { return recordOnDataChange; } set { SetPropertyValue(nameof(RecordOnDataChange), ref recordOnDataChange, value); } }
        public TimeSpan HysteresisTimeInterval { get { return hysteresisTimeInterval; } set { SetPropertyValue(nameof(HysteresisTimeInterval), ref hysteresisTimeInterval, value); } }
        public int MaxErrorBeforeFlush { get { return maxErrorBeforeFlush; } set { SetPropertyValue(nameof(MaxErrorBeforeFlush), ref maxErrorBeforeFlush, value); } }
        public int MaxCacheSize { get { return maxCacheSize; } set { SetPropertyValue(nameof(MaxCacheSize), ref maxCacheSize, value); } }
        /// <summary>Seconds before a logger in error writes again.</summary>
        public int WaitRetryTime { get { return waitRetryTime; } set { SetPropertyValue(nameof(WaitRetryTime), ref waitRetryTime, value); } }
        public bool SkipCheckColumnsType { get { return skipCheckColumnsType; } set { SetPropertyValue(nameof(SkipCheckColumnsType), ref skipCheckColumnsType, value); } }
        public bool EnableDataProtection { get { return enableDataProtection; } set { SetPropertyValue(nameof(EnableDataProtection), ref enableDataProtection, value); } }
        /// <summary>Rows older than this are deleted; none when not set.</summary>
        public TimeSpan? MaxAge { get { return maxAge; } set { SetPropertyValue(nameof(MaxAge), ref maxAge, value); } }
        public int? MaxTransactionsBeforeCommit { get { return maxTransactionsBeforeCommit; } set { SetPropertyValue(nameof(MaxTransactionsBeforeCommit), ref maxTransactionsBeforeCommit, value); } }

        /// <summary>Reads from the table go to aggregated tables beside it.</summary>
        public bool UseAggregatedTables { get { return useAggregatedTables; } set { SetPropertyValue(nameof(UseAggregatedTables), ref useAggregatedTables, value); } }

        /// <summary>The logger's own connection without its password; empty when it writes to
        /// the historian's database.</summary>
        [NonPersistent]
        public string ReadableConnectionString => ConnectionSettings?.Connection.GetConnectionStringWithoutPassword() ?? string.Empty;

        /// <summary>The tag that switches recording on and off (non-zero: on).</summary>
        [ValueConverter(typeof(TagEntityReferenceConverter))]
        public TagEntityReference EnableRecordingTag { get { return enableRecordingTag; } set { SetPropertyValue(nameof(EnableRecordingTag), ref enableRecordingTag, value); } }

        /// <summary>The tag whose change records a row.</summary>
        [ValueConverter(typeof(TagEntityReferenceConverter))]
        public TagEntityReference RecordingTag { get { return recordingTag; } set { SetPropertyValue(nameof(RecordingTag), ref recordingTag, value); } }

        /// <summary>The tag whose change clears the table.</summary>
        [ValueConverter(typeof(TagEntityReferenceConverter))]
        public TagEntityReference ResettingTag { get { return resettingTag; } set { SetPropertyValue(nameof(ResettingTag), ref resettingTag, value); } }

        [Association("DataLoggerColumns"), Aggregated]
        public XPCollection<DataLoggerColumn> Columns => GetCollection<DataLoggerColumn>(nameof(Columns));

        /// <summary>Set while a running server records with these settings.</summary>
        [NonPersistent]
        public bool IsRunningInstance { get; set; }

        /// <summary>Leaves a column out of the logger (the server drops columns whose tag is not
        /// in its address space).</summary>
        public void ExcludeColumn(DataLoggerColumn column)
        {
            Columns.Remove(column);
        }
    }
}
