using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading;
using DataReader.SchemaInfo;

namespace DataWriter
{
    /// <summary>What CheckTables found wrong with an existing table, and so what repairs it.</summary>
    public enum FaultOperation
    {
        RemoveConstraints,
        RenameTable
    }

    public class InvalidSchemaTableException : Exception
    {
        public InvalidSchemaTableException(FaultOperation faultOperation, string message) : base(message)
        {
            FaultOperation = faultOperation;
        }

        public FaultOperation FaultOperation { get; }
    }

    /// <summary>
    /// Writes DataSet rows into the tables of one database (a provider and its plain connection
    /// string): creates the database and tables, inserts rows in transactions of
    /// maxTransactionsBeforeCommit rows, deletes old rows, and exports rows to XML files.
    /// </summary>
    public class DataSetWriter : IDisposable
    {
        private readonly string connectionString;
        private readonly int maxTransactionsBeforeCommit;
        private DbSchemaInfo schemaInfo;
        private DbConnection connection;
        private DbTransaction transaction;

        public DataSetWriter(string dataProvider, string connection) : this(dataProvider, connection, 0)
        {
        }

        public DataSetWriter(string dataProvider, string connection, int maxTransactionsBeforeCommit)
        {
            connectionString = connection;
            this.maxTransactionsBeforeCommit = maxTransactionsBeforeCommit;
            schemaInfo = DbSchemaInfoFactory.CreateSchemaInfo(dataProvider, connection);
        }

        public void ApplyDbSchemaInfo(DbSchemaInfo info)
        {
            schemaInfo = info;
        }

        /// <summary>False when the database cannot be reached (or does not exist).</summary>
        public bool TryOpenConnection()
        {
            try
            {
                OpenConnection();
                return true;
            }
            catch (Exception)
            {
                CloseConnection();
                return false;
            }
        }

        public void OpenConnection()
        {
            if (connection != null && connection.State == ConnectionState.Open)
                return;
            CloseConnection();
            connection = schemaInfo.Factory.CreateConnection();
            connection.ConnectionString = connectionString;
            connection.Open();
        }

        public void CreateDataBase()
        {
            using (DbConnection server = schemaInfo.Factory.CreateConnection())
            {
                server.ConnectionString = schemaInfo.GetServerConnection(connectionString);
                server.Open();
                Execute(server, null, "CREATE DATABASE IF NOT EXISTS " + schemaInfo.QuoteIdentifier(schemaInfo.GetDatabaseName(connectionString)));
            }
        }

        /// <summary>
        /// Creates the tables of the schema that are missing and adds their missing columns. A
        /// column of another type (unless skipCheckColumnsType) throws InvalidSchemaTableException:
        /// the table must be renamed for a new one.
        /// </summary>
        public void CheckTables(DataSet schema, IEnumerable<string> indexColumns, bool skipCheckColumnsType)
        {
            OpenConnection();
            foreach (DataTable table in schema.Tables)
            {
                Dictionary<string, string> existing = GetColumnTypes(table.TableName);
                if (existing.Count == 0)
                {
                    Execute(connection, null, string.Format("CREATE TABLE {0} ({1})", schemaInfo.QuoteIdentifier(table.TableName),
                        string.Join(", ", table.Columns.Cast<DataColumn>().Select(c => schemaInfo.QuoteIdentifier(c.ColumnName) + " " + schemaInfo.GetColumnType(c.DataType) + " NULL"))));
                    foreach (string column in indexColumns ?? new string[0])
                        Execute(connection, null, string.Format("CREATE INDEX {0} ON {1} ({2})", schemaInfo.QuoteIdentifier("i" + column + "_" + table.TableName),
                            schemaInfo.QuoteIdentifier(table.TableName), schemaInfo.QuoteIdentifier(column)));
                    continue;
                }
                foreach (DataColumn column in table.Columns)
                {
                    string type = schemaInfo.GetColumnType(column.DataType);
                    string found;
                    if (!existing.TryGetValue(column.ColumnName, out found))
                        Execute(connection, null, string.Format("ALTER TABLE {0} ADD {1} {2} NULL", schemaInfo.QuoteIdentifier(table.TableName),
                            schemaInfo.QuoteIdentifier(column.ColumnName), type));
                    else if (!skipCheckColumnsType && !string.Equals(BaseType(type), found, StringComparison.OrdinalIgnoreCase))
                        throw new InvalidSchemaTableException(FaultOperation.RenameTable, string.Format("The column {0}.{1} is {2}, not {3}.",
                            table.TableName, column.ColumnName, found, type));
                }
            }
        }

        /// <summary>The same check for a recipe's tables (no index columns), unless cancelled.</summary>
        public void CheckTables(DataSet schema, CancellationToken token, bool skipCheckColumnsType)
        {
            token.ThrowIfCancellationRequested();
            CheckTables(schema, null, skipCheckColumnsType);
        }

        public void RemoveTable(string tableName)
        {
            OpenConnection();
            Execute(connection, transaction, "DROP TABLE IF EXISTS " + schemaInfo.QuoteIdentifier(tableName));
        }

        /// <summary>Deletes the rows of the view from its table by their primary key (the key they
        /// were read with when original is set: a deleted row has no other), then commits.</summary>
        public void DeleteRows(DataView rows, bool original)
        {
            OpenConnection();
            DataColumn key = rows.Table.PrimaryKey[0];
            string sql = string.Format("DELETE FROM {0} WHERE {1} = @p0", schemaInfo.QuoteIdentifier(rows.Table.TableName), schemaInfo.QuoteIdentifier(key.ColumnName));
            foreach (DataRowView row in rows)
                using (DbCommand command = Command(sql, row.Row[key, original ? DataRowVersion.Original : DataRowVersion.Current]))
                    command.ExecuteNonQuery();
            Commit();
        }

        /// <summary>Writes every column but the primary key of the view's rows.</summary>
        public void UpdateRows(DataView rows)
        {
            UpdateRows(rows, rows.Table.Columns.Cast<DataColumn>().Except(rows.Table.PrimaryKey).Select(c => c.ColumnName), false);
        }

        /// <summary>Writes the columns of the view's rows to the table rows of the same primary key
        /// (the original key when original is set), then commits with the rows inserted before.</summary>
        public void UpdateRows(DataView rows, IEnumerable<string> columns, bool original)
        {
            OpenConnection();
            DataColumn key = rows.Table.PrimaryKey[0];
            string[] names = columns.ToArray();
            string sql = string.Format("UPDATE {0} SET {1} WHERE {2} = @p{3}", schemaInfo.QuoteIdentifier(rows.Table.TableName),
                string.Join(", ", names.Select((n, i) => schemaInfo.QuoteIdentifier(n) + " = @p" + i)), schemaInfo.QuoteIdentifier(key.ColumnName), names.Length);
            foreach (DataRowView row in rows)
            {
                if (transaction == null)
                    transaction = connection.BeginTransaction();
                using (DbCommand command = Command(sql, names.Select(n => row[n]).Concat(new[] { row.Row[key, original ? DataRowVersion.Original : DataRowVersion.Current] }).ToArray()))
                    command.ExecuteNonQuery();
            }
            Commit();
        }

        /// <summary>Drops the foreign keys of the table; false when that failed.</summary>
        public bool TryDropConstraints(string tableName)
        {
            try
            {
                OpenConnection();
                var keys = new List<string>();
                using (DbCommand command = Command("SELECT CONSTRAINT_NAME FROM information_schema.TABLE_CONSTRAINTS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @p0 AND CONSTRAINT_TYPE = 'FOREIGN KEY'", tableName))
                using (DbDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        keys.Add(reader.GetString(0));
                foreach (string key in keys)
                    Execute(connection, transaction, string.Format("ALTER TABLE {0} DROP FOREIGN KEY {1}", schemaInfo.QuoteIdentifier(tableName), schemaInfo.QuoteIdentifier(key)));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void RenameTable(string tableName, string newTableName)
        {
            OpenConnection();
            Execute(connection, transaction, string.Format("RENAME TABLE {0} TO {1}", schemaInfo.QuoteIdentifier(tableName), schemaInfo.QuoteIdentifier(newTableName)));
        }

        /// <summary>Deletes the rows of the table whose column is older than minTime.</summary>
        public void CleanTable(DataTable table, DataColumn column, DateTime minTime)
        {
            OpenConnection();
            using (DbCommand command = Command(string.Format("DELETE FROM {0} WHERE {1} < @p0", schemaInfo.QuoteIdentifier(table.TableName),
                schemaInfo.QuoteIdentifier(column.ColumnName)), minTime))
                command.ExecuteNonQuery();
        }

        /// <summary>Inserts the rows into the table of the view, committing every
        /// maxTransactionsBeforeCommit rows; Commit writes the rest.</summary>
        public void InsertRows(DataView rows)
        {
            OpenConnection();
            DataTable table = rows.Table;
            string[] names = table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
            string sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", schemaInfo.QuoteIdentifier(table.TableName),
                string.Join(", ", names.Select(schemaInfo.QuoteIdentifier)), string.Join(", ", names.Select((n, i) => schemaInfo.ParameterMarker + "p" + i)));
            int count = 0;
            foreach (DataRowView row in rows)
            {
                if (transaction == null)
                    transaction = connection.BeginTransaction();
                using (DbCommand command = Command(sql, names.Select(n => row[n]).ToArray()))
                    command.ExecuteNonQuery();
                if (maxTransactionsBeforeCommit > 0 && ++count % maxTransactionsBeforeCommit == 0)
                    Commit();
            }
        }

        public void Commit()
        {
            transaction?.Commit();
            transaction?.Dispose();
            transaction = null;
        }

        public void TryRollback()
        {
            try
            {
                transaction?.Rollback();
            }
            catch (Exception)
            {
            }
            transaction?.Dispose();
            transaction = null;
        }

        /// <summary>The rows as XML with their table's schema (ImportDataFromXmlFile reads it).</summary>
        public string ExportDataToXmlString(DataView rows)
        {
            using (var writer = new StringWriter())
            {
                ToTable(rows).WriteXml(writer, XmlWriteMode.WriteSchema);
                return writer.ToString();
            }
        }

        public void ExportDataToXmlFile(DataView rows, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            ToTable(rows).WriteXml(path, XmlWriteMode.WriteSchema);
        }

        public DataTable ImportDataFromXmlFile(string path)
        {
            var table = new DataTable();
            table.ReadXml(path);
            return table;
        }

        public void Dispose()
        {
            TryRollback();
            CloseConnection();
        }

        private static DataTable ToTable(DataView rows)
        {
            DataTable table = rows.ToTable();
            table.TableName = rows.Table.TableName;
            return table;
        }

        private Dictionary<string, string> GetColumnTypes(string tableName)
        {
            var columns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            using (DbCommand command = Command("SELECT COLUMN_NAME, DATA_TYPE FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @p0", tableName))
            using (DbDataReader reader = command.ExecuteReader())
                while (reader.Read())
                    columns[reader.GetString(0)] = reader.GetString(1);
            return columns;
        }

        private static string BaseType(string columnType)
        {
            int end = columnType.IndexOfAny(new[] { '(', ' ' });
            return end < 0 ? columnType : columnType.Substring(0, end);
        }

        private DbCommand Command(string sql, params object[] values)
        {
            DbCommand command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = schemaInfo.ParameterMarker + "p" + i;
                parameter.Value = values[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        private static void Execute(DbConnection db, DbTransaction tx, string sql)
        {
            using (DbCommand command = db.CreateCommand())
            {
                command.Transaction = tx;
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        private void CloseConnection()
        {
            connection?.Dispose();
            connection = null;
        }
    }
}
