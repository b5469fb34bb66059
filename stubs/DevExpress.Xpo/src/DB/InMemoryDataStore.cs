// Stand-in for DevExpress XPO: InMemoryDataStore, a store held in a DataSet that reads and
// writes XML (with its schema inline). Opened from a connection string with a Data Source file,
// it loads that file and writes it back after every committed change.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using DevExpress.Xpo.DB.Exceptions;
using DevExpress.Xpo.DB.Helpers;

namespace DevExpress.Xpo.DB
{
    public class InMemoryDataStore : DataStoreBase
    {
        public const string XpoProviderTypeString = "InMemoryDataStore";

        private readonly DataSet data = new DataSet("InMemoryDataStore");
        private readonly Dictionary<string, long> nextIdentity = new Dictionary<string, long>();
        private readonly string fileName;
        private readonly bool readOnly;

        public InMemoryDataStore(AutoCreateOption autoCreateOption, bool caseSensitive) : base(autoCreateOption)
        {
            data.CaseSensitive = caseSensitive;
        }

        /// <summary>A store bound to a file: read now when it exists, written on each commit.</summary>
        internal InMemoryDataStore(string fileName, bool readOnly, AutoCreateOption autoCreateOption) : base(autoCreateOption)
        {
            this.fileName = fileName;
            this.readOnly = readOnly;
            if (string.IsNullOrEmpty(fileName))
                return;
            if (File.Exists(fileName))
            {
                try
                {
                    ReadXml(fileName);
                }
                catch (Exception ex)
                {
                    throw new UnableToOpenDatabaseException(GetConnectionString(fileName), ex);
                }
            }
            else if (!CanCreateDatabase)
                throw new UnableToOpenDatabaseException(GetConnectionString(fileName), new FileNotFoundException(null, fileName));
        }

        public static string GetConnectionString(string path)
        {
            var parser = new ConnectionStringParser(string.Empty);
            parser.AddPart(XpoProviderTypeParameterName, XpoProviderTypeString);
            parser.AddPart("Data Source", path);
            return parser.GetConnectionString();
        }

        public void ReadXml(string fileName)
        {
            using (XmlReader reader = XmlReader.Create(fileName))
                ReadXml(reader);
        }

        public void ReadXml(XmlReader reader)
        {
            lock (data)
            {
                data.Reset();
                nextIdentity.Clear();
                data.ReadXml(reader, XmlReadMode.ReadSchema);
                data.AcceptChanges();
            }
        }

        public void WriteXml(string fileName)
        {
            lock (data)
                data.WriteXml(fileName, XmlWriteMode.WriteSchema);
        }

        public void WriteXml(XmlWriter writer)
        {
            lock (data)
                data.WriteXml(writer, XmlWriteMode.WriteSchema);
        }

        internal override StoreTransaction BeginTransaction(bool write, IsolationLevel isolationLevel)
        {
            return new Transaction(this, write);
        }

        internal override void UpdateSchema(DBTable table)
        {
            if (AutoCreateOption == AutoCreateOption.SchemaAlreadyExists)
                return;
            lock (data)
            {
                DataTable dataTable = data.Tables[table.Name];
                if (dataTable == null)
                {
                    if (!CanCreateSchema)
                        throw SchemaMissing("Table " + table.Name);
                    dataTable = data.Tables.Add(table.Name);
                }
                foreach (DBColumn column in table.Columns)
                {
                    if (dataTable.Columns.Contains(column.Name))
                        continue;
                    if (!CanCreateSchema)
                        throw SchemaMissing("Column " + table.Name + "." + column.Name);
                    // Guids are kept as text, so the XML names no runtime's Guid type and a file
                    // written under net10.0 reads back under net48 (and the reverse).
                    DataColumn dataColumn = dataTable.Columns.Add(column.Name, column.Type == typeof(Guid) ? typeof(string) : column.Type);
                    // Dates are kept as given (no local-time shift when the XML is read back).
                    if (column.Type == typeof(DateTime))
                        dataColumn.DateTimeMode = DataSetDateTime.Unspecified;
                    if (column.IsKey)
                        dataTable.PrimaryKey = new[] { dataColumn };
                }
            }
        }

        internal override List<IDictionary<string, object>> SelectRows(StoreTransaction tx, DBTable table, string column, object value)
        {
            lock (data)
            {
                DataTable dataTable = data.Tables[table.Name];
                var result = new List<IDictionary<string, object>>();
                if (dataTable == null)
                    return result;
                IEnumerable<DataRow> rows;
                if (column == null)
                    rows = dataTable.Rows.Cast<DataRow>();
                else if (IsPrimaryKey(dataTable, column))
                    rows = new[] { dataTable.Rows.Find(ToCell(dataTable.Columns[column], value)) };
                else
                    rows = dataTable.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted && Equals(r[column], ToCell(dataTable.Columns[column], value) ?? DBNull.Value));
                foreach (DataRow row in rows)
                {
                    if (row == null || row.RowState == DataRowState.Deleted)
                        continue;
                    var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    foreach (DataColumn dataColumn in dataTable.Columns)
                        values[dataColumn.ColumnName] = row.IsNull(dataColumn) ? null : row[dataColumn];
                    result.Add(values);
                }
                return result;
            }
        }

        internal override object InsertRow(StoreTransaction tx, DBTable table, IDictionary<string, object> values)
        {
            lock (data)
            {
                DataTable dataTable = TableOf(table);
                DataRow row = dataTable.NewRow();
                SetValues(row, values);
                object generated = null;
                DBColumn key = table.PrimaryKey;
                if (key.IsIdentity && !values.ContainsKey(key.Name))
                {
                    long next;
                    if (!nextIdentity.TryGetValue(table.Name, out next))
                        next = dataTable.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted)
                            .Select(r => Convert.ToInt64(r[key.Name])).DefaultIfEmpty(0).Max() + 1;
                    nextIdentity[table.Name] = next + 1;
                    row[key.Name] = generated = next;
                }
                dataTable.Rows.Add(row);
                return generated;
            }
        }

        internal override void UpdateRow(StoreTransaction tx, DBTable table, IDictionary<string, object> values, object key)
        {
            lock (data)
            {
                DataRow row = FindRow(table, key);
                if (row != null)
                    SetValues(row, values);
            }
        }

        internal override void DeleteRow(StoreTransaction tx, DBTable table, object key)
        {
            lock (data)
                FindRow(table, key)?.Delete();
        }

        private DataTable TableOf(DBTable table)
        {
            DataTable dataTable = data.Tables[table.Name];
            if (dataTable == null)
                throw SchemaMissing("Table " + table.Name);
            return dataTable;
        }

        private DataRow FindRow(DBTable table, object key)
        {
            DataTable dataTable = TableOf(table);
            return dataTable.Rows.Find(ToCell(dataTable.Columns[table.PrimaryKey.Name], key));
        }

        /// <summary>A Guid given for a text column (see UpdateSchema) is its text.</summary>
        private static object ToCell(DataColumn column, object value)
        {
            return value is Guid && column != null && column.DataType == typeof(string) ? value.ToString() : value;
        }

        private static bool IsPrimaryKey(DataTable table, string column)
        {
            return table.PrimaryKey.Length == 1 && string.Equals(table.PrimaryKey[0].ColumnName, column, StringComparison.OrdinalIgnoreCase);
        }

        private static void SetValues(DataRow row, IDictionary<string, object> values)
        {
            foreach (var pair in values)
            {
                if (row.Table.Columns.Contains(pair.Key))
                    row[pair.Key] = ToCell(row.Table.Columns[pair.Key], pair.Value) ?? DBNull.Value;
            }
        }

        /// <summary>A write holds the store until it ends; commit accepts the rows and writes the
        /// file, rollback rejects them.</summary>
        private sealed class Transaction : StoreTransaction
        {
            private readonly InMemoryDataStore store;
            private readonly bool write;

            public Transaction(InMemoryDataStore store, bool write)
            {
                this.store = store;
                this.write = write;
                if (write)
                    Monitor.Enter(store.data);
            }

            protected override void OnCommit()
            {
                if (!write)
                    return;
                try
                {
                    store.data.AcceptChanges();
                    if (!string.IsNullOrEmpty(store.fileName) && !store.readOnly)
                    {
                        string folder = Path.GetDirectoryName(Path.GetFullPath(store.fileName));
                        Directory.CreateDirectory(folder);
                        store.WriteXml(store.fileName);
                    }
                }
                finally
                {
                    Monitor.Exit(store.data);
                }
            }

            protected override void OnRollback()
            {
                if (!write)
                    return;
                try
                {
                    store.data.RejectChanges();
                    store.nextIdentity.Clear();
                }
                finally
                {
                    Monitor.Exit(store.data);
                }
            }
        }
    }
}
