// Stand-in for DevExpress XPO: the SQL connection providers. MySql (also MariaDB) is a working
// store over MySqlConnector: tables are made from the class metadata, values go as parameters,
// and raw SQL from the callers runs as given. MSSqlServer only builds its connection strings
// here (no SQL Server client is part of this build).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DevExpress.Xpo.DB.Exceptions;
using DevExpress.Xpo.DB.Helpers;
using MySqlConnector;

namespace DevExpress.Xpo.DB
{
    public class MySqlConnectionProvider : DataStoreBase
    {
        public const string XpoProviderTypeString = "MySql";
        private const int UnknownDatabase = 1049;
        private const int TableExists = 1050;

        private readonly string connectionString;
        private bool databaseChecked;

        public MySqlConnectionProvider(string connectionString, AutoCreateOption autoCreateOption) : base(autoCreateOption)
        {
            this.connectionString = connectionString;
        }

        public static string GetConnectionString(string server, string userId, string password, string database)
        {
            var parser = new ConnectionStringParser(string.Empty);
            parser.AddPart(XpoProviderTypeParameterName, XpoProviderTypeString);
            parser.AddPart("Server", server);
            parser.AddPart("User ID", userId);
            parser.AddPart("Password", password);
            parser.AddPart("Database", database);
            parser.AddPart("Persist Security Info", "true");
            return parser.GetConnectionString();
        }

        internal override StoreTransaction BeginTransaction(bool write, IsolationLevel isolationLevel)
        {
            return new SqlTransaction(Open(), write, isolationLevel);
        }

        internal override void UpdateSchema(DBTable table)
        {
            if (AutoCreateOption == AutoCreateOption.SchemaAlreadyExists)
                return;
            using (MySqlConnection connection = Open())
            {
                var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                using (var command = new MySqlCommand("SELECT COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @table", connection))
                {
                    command.Parameters.AddWithValue("@table", table.Name);
                    using (var reader = command.ExecuteReader())
                        while (reader.Read())
                            existing.Add(reader.GetString(0));
                }
                if (existing.Count == 0)
                {
                    if (!CanCreateSchema)
                        throw SchemaMissing("Table " + table.Name);
                    var definitions = table.Columns.Select(c => Quote(c.Name) + " " + ColumnType(c)).ToList();
                    definitions.Add("PRIMARY KEY (" + Quote(table.PrimaryKey.Name) + ")");
                    try
                    {
                        Execute(connection, "CREATE TABLE " + Quote(table.Name) + " (" + string.Join(", ", definitions) + ")");
                    }
                    catch (MySqlException ex) when (ex.Number == TableExists)
                    {
                        // Another store on the database made the table (and its indexes) since
                        // its columns were read.
                        return;
                    }
                }
                foreach (DBColumn column in table.Columns.Where(c => existing.Count > 0 && !existing.Contains(c.Name)))
                {
                    if (!CanCreateSchema)
                        throw SchemaMissing("Column " + table.Name + "." + column.Name);
                    Execute(connection, "ALTER TABLE " + Quote(table.Name) + " ADD " + Quote(column.Name) + " " + ColumnType(column));
                }
                foreach (DBColumn column in table.Columns.Where(c => c.IsIndexed && !existing.Contains(c.Name) && c.Size != SizeAttribute.Unlimited))
                    Execute(connection, string.Format("CREATE {0}INDEX {1} ON {2} ({3})", column.IsUnique ? "UNIQUE " : "",
                        Quote("i" + column.Name + "_" + table.Name), Quote(table.Name), Quote(column.Name)));
            }
        }

        internal override List<IDictionary<string, object>> SelectRows(StoreTransaction tx, DBTable table, string column, object value)
        {
            var st = (SqlTransaction)tx;
            string sql = "SELECT * FROM " + Quote(table.Name) + (column == null ? "" : " WHERE " + Quote(column) + " = @p0");
            var rows = new List<IDictionary<string, object>>();
            using (MySqlCommand command = st.Command(sql))
            {
                if (column != null)
                    command.Parameters.AddWithValue("@p0", ToParameter(value));
                using (var reader = Run(command, c => c.ExecuteReader()))
                {
                    while (reader.Read())
                    {
                        var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        for (int i = 0; i < reader.FieldCount; i++)
                            row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        internal override object InsertRow(StoreTransaction tx, DBTable table, IDictionary<string, object> values)
        {
            var names = values.Keys.ToList();
            string sql = "INSERT INTO " + Quote(table.Name) + " (" + string.Join(", ", names.Select(Quote)) + ") VALUES ("
                + string.Join(", ", names.Select((n, i) => "@p" + i)) + ")";
            using (MySqlCommand command = ((SqlTransaction)tx).Command(sql))
            {
                for (int i = 0; i < names.Count; i++)
                    command.Parameters.AddWithValue("@p" + i, ToParameter(values[names[i]]));
                Run(command, c => c.ExecuteNonQuery());
                return table.PrimaryKey.IsIdentity && !values.ContainsKey(table.PrimaryKey.Name) ? (object)command.LastInsertedId : null;
            }
        }

        internal override void UpdateRow(StoreTransaction tx, DBTable table, IDictionary<string, object> values, object key)
        {
            var names = values.Keys.Where(n => !string.Equals(n, table.PrimaryKey.Name, StringComparison.OrdinalIgnoreCase)).ToList();
            string sql = "UPDATE " + Quote(table.Name) + " SET " + string.Join(", ", names.Select((n, i) => Quote(n) + " = @p" + i))
                + " WHERE " + Quote(table.PrimaryKey.Name) + " = @key";
            using (MySqlCommand command = ((SqlTransaction)tx).Command(sql))
            {
                for (int i = 0; i < names.Count; i++)
                    command.Parameters.AddWithValue("@p" + i, ToParameter(values[names[i]]));
                command.Parameters.AddWithValue("@key", ToParameter(key));
                Run(command, c => c.ExecuteNonQuery());
            }
        }

        internal override void DeleteRow(StoreTransaction tx, DBTable table, object key)
        {
            using (MySqlCommand command = ((SqlTransaction)tx).Command("DELETE FROM " + Quote(table.Name) + " WHERE " + Quote(table.PrimaryKey.Name) + " = @key"))
            {
                command.Parameters.AddWithValue("@key", ToParameter(key));
                Run(command, c => c.ExecuteNonQuery());
            }
        }

        internal override int ExecuteNonQuery(StoreTransaction tx, string sql)
        {
            using (MySqlCommand command = ((SqlTransaction)tx).Command(sql))
                return Run(command, c => c.ExecuteNonQuery());
        }

        /// <summary>Runs a statement; a failure comes back as the store's SqlExecutionErrorException
        /// with the statement and its parameters.</summary>
        private static T Run<T>(MySqlCommand command, Func<MySqlCommand, T> run)
        {
            try
            {
                return run(command);
            }
            catch (MySqlException ex)
            {
                string parameters = string.Join(", ", command.Parameters.Cast<MySqlParameter>().Select(p => p.ParameterName + "=" + p.Value));
                throw new SqlExecutionErrorException(command.CommandText, parameters, ex);
            }
        }

        /// <summary>Opens a connection; a missing database is created first when AutoCreateOption
        /// allows it.</summary>
        private MySqlConnection Open()
        {
            var connection = new MySqlConnection(connectionString);
            try
            {
                connection.Open();
                return connection;
            }
            catch (MySqlException ex) when (ex.Number == UnknownDatabase && CanCreateDatabase && !databaseChecked)
            {
                connection.Dispose();
                CreateDatabase();
                databaseChecked = true;
                return Open();
            }
            catch (Exception ex)
            {
                connection.Dispose();
                var parser = new ConnectionStringParser(connectionString);
                parser.RemovePartByName("Password");
                parser.RemovePartByName("Pwd");
                throw new UnableToOpenDatabaseException(parser.GetConnectionString(), ex);
            }
        }

        private void CreateDatabase()
        {
            var builder = new MySqlConnectionStringBuilder(connectionString);
            string database = builder.Database;
            builder.Database = string.Empty;
            using (var connection = new MySqlConnection(builder.ConnectionString))
            {
                connection.Open();
                Execute(connection, "CREATE DATABASE IF NOT EXISTS " + Quote(database));
            }
        }

        private static void Execute(MySqlConnection connection, string sql)
        {
            using (var command = new MySqlCommand(sql, connection))
                command.ExecuteNonQuery();
        }

        private static string Quote(string name) => "`" + name.Replace("`", "``") + "`";

        private static object ToParameter(object value)
        {
            if (value == null)
                return DBNull.Value;
            if (value is TimeSpan span)
                return span.TotalSeconds;
            return value;
        }

        private static string ColumnType(DBColumn column)
        {
            string type = column.DbTypeName ?? TypeName(column);
            if (column.IsIdentity)
                return type + " NOT NULL AUTO_INCREMENT";
            return column.IsKey ? type + " NOT NULL" : type + " NULL";
        }

        private static string TypeName(DBColumn column)
        {
            Type type = column.Type;
            if (type == typeof(string))
                return column.Size > 0 && column.Size <= 4000 ? "VARCHAR(" + column.Size + ")" : "LONGTEXT";
            if (type == typeof(bool)) return "TINYINT(1)";
            if (type == typeof(byte)) return "TINYINT UNSIGNED";
            if (type == typeof(sbyte)) return "TINYINT";
            if (type == typeof(short)) return "SMALLINT";
            if (type == typeof(ushort)) return "SMALLINT UNSIGNED";
            if (type == typeof(int)) return "INT";
            if (type == typeof(uint)) return "INT UNSIGNED";
            if (type == typeof(long)) return "BIGINT";
            if (type == typeof(ulong)) return "BIGINT UNSIGNED";
            if (type == typeof(float)) return "FLOAT";
            if (type == typeof(double) || type == typeof(TimeSpan)) return "DOUBLE";
            if (type == typeof(decimal)) return "DECIMAL(28,8)";
            if (type == typeof(DateTime)) return "DATETIME(6)";
            if (type == typeof(Guid)) return "CHAR(36)";
            if (type == typeof(char)) return "CHAR(1)";
            if (type == typeof(byte[])) return "LONGBLOB";
            throw new NotSupportedException("No MySQL column type for " + type);
        }

        private sealed class SqlTransaction : StoreTransaction
        {
            private readonly MySqlConnection connection;
            private readonly MySqlTransaction transaction;

            public SqlTransaction(MySqlConnection connection, bool write, IsolationLevel isolationLevel)
            {
                this.connection = connection;
                if (write)
                    transaction = isolationLevel == IsolationLevel.Unspecified ? connection.BeginTransaction() : connection.BeginTransaction(isolationLevel);
            }

            public MySqlCommand Command(string sql) => new MySqlCommand(sql, connection, transaction);

            protected override void OnCommit()
            {
                using (connection)
                    transaction?.Commit();
            }

            protected override void OnRollback()
            {
                using (connection)
                    transaction?.Rollback();
            }
        }
    }

    public class MSSqlConnectionProvider
    {
        public const string XpoProviderTypeString = "MSSqlServer";

        /// <summary>A connection string with Windows authentication.</summary>
        public static string GetConnectionString(string server, string database)
        {
            var parser = new ConnectionStringParser(string.Empty);
            parser.AddPart(DataStoreBase.XpoProviderTypeParameterName, XpoProviderTypeString);
            parser.AddPart("Data Source", server);
            parser.AddPart("Integrated Security", "SSPI");
            parser.AddPart("Initial Catalog", database);
            return parser.GetConnectionString();
        }
    }
}
