using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using DataLoggerModel;
using DataReader.SchemaInfo;
using Opc.Ua;

namespace DataLoggerManager
{
    /// <summary>
    /// One data logger as the engine runs it: its table's schema (built from its settings), the
    /// rows waiting to be written, and its check, error, reset and retry state.
    /// </summary>
    internal class ManagedDataLogger : IDisposable
    {
        private const string UtcTimeColumn = "DateTimeUtc";
        // Suffixes of the extra columns a logged column may have, after the column's name.
        private const string SourceTimeStampSuffix = "_SourceTimeStamp";
        private const string ServerTimeStampSuffix = "_ServerTimeStamp";
        private const string StatusCodeSuffix = "_StatusCode";
        private const string UserSuffix = "_User";
        private const string StringValueSuffix = "_StringValue";
        private readonly object sync = new object();
        private readonly DataTable buffer;
        private readonly int redundancyServerId;
        private DateTime retryAt = DateTime.MinValue;

        public ManagedDataLogger(DataLoggerSettings settings, int redundancyServerId)
        {
            DataLoggerSettings = settings;
            this.redundancyServerId = redundancyServerId;
            DataLoggerDataSetSchema = new DataSet();
            buffer = DataLoggerDataSetSchema.Tables.Add(TableName);
            AddColumn(UtcTimeColumn, typeof(DateTime));
            AddColumn("DateTime", typeof(DateTime));
            AddColumn("RecordingType", typeof(string));
            AddColumn("UserName", typeof(string));
            foreach (DataLoggerColumn column in settings.Columns.OrderBy(c => c.Index))
            {
                AddColumn(column.ColumnName, ValueType(column.DataType));
                if (column.AddSourceTimeStampColumn)
                    AddColumn(column.ColumnName + SourceTimeStampSuffix, typeof(DateTime));
                if (column.AddServerTimeStampColumn)
                    AddColumn(column.ColumnName + ServerTimeStampSuffix, typeof(DateTime));
                if (column.AddStatusCodeColumn)
                    AddColumn(column.ColumnName + StatusCodeSuffix, typeof(long));
                if (column.AddUserColumn)
                    AddColumn(column.ColumnName + UserSuffix, typeof(string));
                if (column.AddStringValueColumn)
                    AddColumn(column.ColumnName + StringValueSuffix, typeof(string));
            }
            if (redundancyServerId >= 0)
                AddColumn("RedundancySyncTime", typeof(DateTime));
            EnableFlag = true;
            NeedToDeleteOldData = settings.MaxAge.HasValue && settings.MaxAge.Value > TimeSpan.Zero;
            ValidFlag = IsValid();
        }

        public DataLoggerSettings DataLoggerSettings { get; }
        /// <summary>The (empty) table the rows go to, as CheckTables creates it.</summary>
        public DataSet DataLoggerDataSetSchema { get; }
        public string TableName => DataLoggerSettings.TableName;
        public string DataProvider => DataLoggerSettings.ConnectionSettings.DataProvider;
        public string Connection => DataLoggerSettings.ConnectionSettings.Connection;
        public string UtcTimeColumnName => UtcTimeColumn;
        public string[] IndexColumns => new[] { UtcTimeColumn };

        public bool ValidFlag { get; }
        public bool EnableFlag { get; set; }
        public bool CheckedFlag { get; set; }
        public bool CheckingFlag { get; set; }
        public bool ErrorFlag { get; private set; }
        public string LastErrorMessage { get; private set; }
        public int WriteErrorCounter { get; set; }
        public bool ResetFlag { get; private set; }
        /// <summary>The time of the last reset request: rows older than it are deleted.</summary>
        public DateTime LastTimeReset { get; private set; }
        public bool NeedToDeleteOldData { get; set; }

        /// <summary>True once the logger may write again: always, unless a write failed less than
        /// WaitRetryTime ago. Setting it false starts a wait.</summary>
        public bool RetryTimeElapsed
        {
            get { lock (sync) return DateTime.UtcNow >= retryAt; }
            set { lock (sync) retryAt = value ? DateTime.MinValue : DateTime.UtcNow + TimeSpan.FromSeconds(DataLoggerSettings.WaitRetryTime); }
        }

        public int DataSetSize
        {
            get { lock (sync) return buffer.Rows.Count; }
        }

        /// <summary>Hands over the waiting rows (they leave the buffer).</summary>
        public DataView AddedRows => TakeRows();

        /// <summary>Hands over every waiting row, for a safely file.</summary>
        public DataView FullAddedRows => TakeRows();

        public void SetResetFlag(bool reset)
        {
            ResetFlag = reset;
            if (reset)
                LastTimeReset = DateTime.UtcNow;
        }

        /// <summary>Sets the error state; true when it changed.</summary>
        public bool SetErrorState(bool error, string message)
        {
            lock (sync)
            {
                if (error)
                {
                    retryAt = DateTime.UtcNow + TimeSpan.FromSeconds(DataLoggerSettings.WaitRetryTime);
                    if (message != null)
                        LastErrorMessage = message;
                }
                else
                {
                    retryAt = DateTime.MinValue;
                    WriteErrorCounter = 0;
                }
                bool changed = ErrorFlag != error;
                ErrorFlag = error;
                return changed;
            }
        }

        /// <summary>Adds the row of an entry to the buffer.</summary>
        public void AddDataLoggerEntry(DataLoggerEntity entity)
        {
            lock (sync)
            {
                DataRow row = buffer.NewRow();
                DateTime time = entity.recordingTime == DateTime.MinValue ? DateTime.UtcNow : entity.recordingTime;
                row[UtcTimeColumn] = time;
                row["DateTime"] = time.ToLocalTime();
                row["RecordingType"] = entity.recordingType.ToString();
                row["UserName"] = (object)entity.userName ?? DBNull.Value;
                if (redundancyServerId >= 0)
                    row["RedundancySyncTime"] = DateTime.UtcNow;
                foreach (DataColumEntity column in entity.listDataColumnEntities ?? new List<DataColumEntity>())
                {
                    if (column.columnName == null || !buffer.Columns.Contains(column.columnName))
                        continue;
                    DataValue value = column.columnValue?.Value;
                    if (value == null)
                        continue;
                    row[column.columnName] = ToColumn(value.Value, buffer.Columns[column.columnName].DataType);
                    SetExtra(row, column.columnName + SourceTimeStampSuffix, column.sourceTimeStampColumnEnabled, value.SourceTimestamp);
                    SetExtra(row, column.columnName + ServerTimeStampSuffix, column.serverTimeStampColumnEnabled, value.ServerTimestamp);
                    SetExtra(row, column.columnName + StatusCodeSuffix, column.statusCodeColumnEnabled, (long)value.StatusCode.Code);
                    SetExtra(row, column.columnName + UserSuffix, column.userColumnEnabled, column.userName);
                    SetExtra(row, column.columnName + StringValueSuffix, column.stringValueColumnEnabled, column.stringValue);
                }
                buffer.Rows.Add(row);
            }
        }

        /// <summary>Puts rows that could not be written back in front of the buffer.</summary>
        public void RestoreAddedRows(DataView rows, bool append)
        {
            lock (sync)
            {
                DataTable waiting = buffer.Copy();
                buffer.Rows.Clear();
                if (append)
                    buffer.Merge(waiting);
                foreach (DataRowView row in rows)
                    buffer.ImportRow(row.Row);
                if (!append)
                    buffer.Merge(waiting);
            }
        }

        public void Dispose()
        {
            DataLoggerDataSetSchema.Dispose();
        }

        private DataView TakeRows()
        {
            lock (sync)
            {
                DataTable rows = buffer.Copy();
                buffer.Rows.Clear();
                return new DataView(rows);
            }
        }

        private void AddColumn(string name, Type type)
        {
            if (buffer.Columns.Contains(name))
                return;
            DataColumn column = buffer.Columns.Add(name, type);
            if (type == typeof(DateTime))
                column.DateTimeMode = DataSetDateTime.Unspecified;
        }

        private bool IsValid()
        {
            if (string.IsNullOrEmpty(DataLoggerSettings.Name) || string.IsNullOrEmpty(Connection) || DataLoggerSettings.Columns.Count == 0)
                return false;
            try
            {
                DbSchemaInfoFactory.CreateSchemaInfo(DataProvider, Connection);
                return true;
            }
            catch (NotSupportedException)
            {
                return false;
            }
        }

        private static void SetExtra(DataRow row, string column, bool enabled, object value)
        {
            if (enabled && row.Table.Columns.Contains(column))
                row[column] = value ?? DBNull.Value;
        }

        private static object ToColumn(object value, Type type)
        {
            try
            {
                return value == null ? DBNull.Value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return DBNull.Value;
            }
        }

        private static Type ValueType(BuiltInType type)
        {
            switch (type)
            {
                case BuiltInType.Boolean: return typeof(bool);
                case BuiltInType.SByte:
                case BuiltInType.Byte:
                case BuiltInType.Int16:
                case BuiltInType.UInt16:
                case BuiltInType.Int32: return typeof(int);
                case BuiltInType.UInt32:
                case BuiltInType.Int64:
                case BuiltInType.UInt64: return typeof(long);
                case BuiltInType.Float:
                case BuiltInType.Double: return typeof(double);
                case BuiltInType.DateTime: return typeof(DateTime);
                default: return typeof(string);
            }
        }
    }
}
