using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using MySqlConnector;
using Opc.Ua;
using AlriRex;
using UFUAHistorianModel;
using Xunit;

namespace History.Tests
{
    /// <summary>The stores the tests log into: an XPO file store in a temporary folder, or a
    /// database on the MariaDB that PLATFORM_TEST_MYSQL names.</summary>
    internal sealed class Stores : IDisposable
    {
        public Stores()
        {
            Folder = Path.Combine(Path.GetTempPath(), "history-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
        }

        public string Folder { get; }

        public string File(string name) => "XpoProvider=InMemoryDataStore;Data Source=" + Path.Combine(Folder, name);

        /// <summary>A new database of its own on the test MariaDB; the test is skipped without one.</summary>
        public string MySql(bool xpo = true)
        {
            string server = Environment.GetEnvironmentVariable("PLATFORM_TEST_MYSQL");
            if (string.IsNullOrEmpty(server))
                Assert.Skip("PLATFORM_TEST_MYSQL is not set");
            var builder = new MySqlConnectionStringBuilder(server) { Database = "history_" + Guid.NewGuid().ToString("N").Substring(0, 12) };
            database = builder.ConnectionString;
            return (xpo ? "XpoProvider=MySql;" : "") + builder.ConnectionString;
        }

        public string Store(string kind) => kind == "mysql" ? MySql() : File("History.xml");

        /// <summary>Runs SQL on the test database.</summary>
        public object Sql(string sql)
        {
            using (var connection = new MySqlConnection(database))
            {
                connection.Open();
                using (var command = new MySqlCommand(sql, connection))
                    return command.ExecuteScalar();
            }
        }

        private string database;

        public UFUAHistorianConfiguration Configuration(string defaultSettings) => new UFUAHistorianConfiguration
        {
            DefaultSettings = defaultSettings,
            SafelySettings = File("Safe.xml"),
            RedundancyServerId = -1,
            MaxConcurrentAccess = 4,
            ErrorTimeInterval = TimeSpan.FromSeconds(1),
            defaultMaxAge = TimeSpan.Zero,
            MaxErrorBeforeFlush = 1,
            MaxErrorCacheSize = 1000,
            MaxDeletingEntities = 1000,
            MinPendingEntities = 100,
            MaxPendingEntities = 10000,
            MaxDeleteProcess = 0,
            MaxRestoreProcess = 1,
            MaxTotalSafelyFilesSize = 100L * 1024 * 1024
        };

        /// <summary>A historized node as the server registers it.</summary>
        public static UFUAHistorianLogEntity Entity(string connection, string nodeId = "ns=2;s=Line1.Speed") => new UFUAHistorianLogEntity
        {
            NodeId = nodeId,
            Name = "Line1.Speed",
            HistoricalName = "Line1",
            HistoricalConnection = connection,
            DataType = DataTypeIds.Double,
            ExceptionDeviationFormat = ExceptionDeviationFormat.AbsoluteValue,
            ErrorTimeInterval = TimeSpan.FromSeconds(1),
            MaxErrorBeforeFlush = 1,
            MaxErrorCacheSize = 1000,
            Enabled = true,
            value = new DataValue(new Variant(0.0), StatusCodes.Good, DateTime.UtcNow),
            valueBefore = new DataValue(new Variant(0.0), StatusCodes.Good, DateTime.UtcNow)
        };

        /// <summary>A value change as the server hands it to the logger.</summary>
        public static void Change(UFUAHistorianLogEntity entity, double value, DateTime time)
        {
            entity.valueBefore = entity.value;
            entity.value = new DataValue(new Variant(value), StatusCodes.Good, time, time);
            entity.resolvedValueBefore = entity.resolvedValue;
            entity.resolvedValue = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            entity.User = "operator";
        }

        public static T WaitFor<T>(Func<T> probe, Func<T, bool> done, int seconds = 30)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                T result;
                try
                {
                    result = probe();
                }
                catch (Exception) when (watch.Elapsed.TotalSeconds < seconds)
                {
                    Thread.Sleep(200);
                    continue;
                }
                if (done(result) || watch.Elapsed.TotalSeconds >= seconds)
                    return result;
                Thread.Sleep(200);
            }
        }

        public void Dispose()
        {
            if (database != null)
                try { Sql("DROP DATABASE IF EXISTS `" + new MySqlConnectionStringBuilder(database).Database + "`"); } catch (Exception) { }
            try { Directory.Delete(Folder, true); } catch (Exception) { }
        }
    }
}
