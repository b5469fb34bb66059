using System;
using System.Data.Common;
using DevExpress.Xpo.DB;
using MySqlConnector;

namespace DataReader.SchemaInfo
{
    /// <summary>What the SQL of one data provider looks like: how names are quoted, which column
    /// types hold which values, and how its connections are made.</summary>
    public abstract class DbSchemaInfo
    {
        protected DbSchemaInfo(string dataProvider)
        {
            DataProvider = dataProvider;
        }

        public string DataProvider { get; }
        public string ParameterMarker => "@";
        public abstract DbProviderFactory Factory { get; }
        public abstract string QuoteIdentifier(string name);

        /// <summary>True when the provider's SQL limits rows with SELECT TOP n.</summary>
        public virtual bool IsSupportedTopKeyword => false;

        /// <summary>The name of a command parameter as the provider's SQL writes it.</summary>
        public string FormatParameterName(string name) => ParameterMarker + name;
        /// <summary>The column type that stores values of the CLR type.</summary>
        public abstract string GetColumnType(Type type);
        /// <summary>The database a connection string names.</summary>
        public abstract string GetDatabaseName(string connection);
        /// <summary>The connection string that reaches the server without naming a database.</summary>
        public abstract string GetServerConnection(string connection);
    }

    public static class DbSchemaInfoFactory
    {
        /// <summary>The schema information of a provider; only MySQL (also MariaDB) is served
        /// in this build.</summary>
        public static DbSchemaInfo CreateSchemaInfo(string dataProvider, string connection)
        {
            if (string.Equals(dataProvider, MySqlConnectionProvider.XpoProviderTypeString, StringComparison.OrdinalIgnoreCase))
                return new MySqlSchemaInfo();
            throw new NotSupportedException(string.Format("The data provider '{0}' is not available in this build.", dataProvider));
        }

        /// <summary>
        /// CFR 21 part 11 keeps recorded data unchanged: each table of the database refuses
        /// updates of its rows (rows are still added and purged).
        /// </summary>
        public static void ApplyCFR21Requirements(string dataProvider, string connection)
        {
            DbSchemaInfo info = CreateSchemaInfo(dataProvider, connection);
            using (DbConnection db = info.Factory.CreateConnection())
            {
                db.ConnectionString = connection;
                db.Open();
                var tables = new System.Collections.Generic.List<string>();
                using (DbCommand command = db.CreateCommand())
                {
                    command.CommandText = "SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_TYPE = 'BASE TABLE'";
                    using (DbDataReader reader = command.ExecuteReader())
                        while (reader.Read())
                            tables.Add(reader.GetString(0));
                }
                foreach (string table in tables)
                    using (DbCommand command = db.CreateCommand())
                    {
                        command.CommandText = string.Format("CREATE TRIGGER IF NOT EXISTS {0} BEFORE UPDATE ON {1} FOR EACH ROW " +
                            "SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'CFR 21 part 11: recorded data cannot be changed'",
                            info.QuoteIdentifier("cfr21_" + table + "_no_update"), info.QuoteIdentifier(table));
                        command.ExecuteNonQuery();
                    }
            }
        }
    }

    internal sealed class MySqlSchemaInfo : DbSchemaInfo
    {
        public MySqlSchemaInfo() : base(MySqlConnectionProvider.XpoProviderTypeString) { }

        public override DbProviderFactory Factory => MySqlConnectorFactory.Instance;

        public override string QuoteIdentifier(string name) => "`" + name.Replace("`", "``") + "`";

        public override string GetColumnType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string)) return "LONGTEXT";
            if (type == typeof(bool)) return "TINYINT(1)";
            if (type == typeof(byte) || type == typeof(sbyte) || type == typeof(short) || type == typeof(ushort) || type == typeof(int)) return "INT";
            if (type == typeof(uint) || type == typeof(long)) return "BIGINT";
            if (type == typeof(ulong)) return "BIGINT UNSIGNED";
            if (type == typeof(float) || type == typeof(double)) return "DOUBLE";
            if (type == typeof(decimal)) return "DECIMAL(28,8)";
            if (type == typeof(DateTime)) return "DATETIME(6)";
            if (type == typeof(Guid)) return "CHAR(36)";
            if (type == typeof(byte[])) return "LONGBLOB";
            throw new NotSupportedException("No MySQL column type for " + type);
        }

        public override string GetDatabaseName(string connection) => new MySqlConnectionStringBuilder(connection).Database;

        public override string GetServerConnection(string connection)
        {
            return new MySqlConnectionStringBuilder(connection) { Database = string.Empty }.ConnectionString;
        }
    }
}
