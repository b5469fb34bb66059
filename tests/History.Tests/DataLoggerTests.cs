using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DataLoggerManager;
using DataLoggerModel;
using DataReader;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using Opc.Ua;
using Xunit;

namespace History.Tests
{
    /// <summary>The data logger as the server drives it: Init per logger from the project's
    /// settings, the tags' first values, Start, then UpdateDataLoggerEntry on each change.</summary>
    public class DataLoggerTests
    {
        private static readonly NodeId Speed = new NodeId("Line1.Speed", 2);

        private static DataLoggerEntity Entity()
        {
            return new DataLoggerEntity
            {
                dataLoggerName = "Line1Log",
                listDataColumnEntities = new List<DataColumEntity>
                {
                    new DataColumEntity { nodeId = Speed, columnName = "Speed", columnValue = new DataColumnValue(new List<NodeId> { Speed }, null), statusCodeColumnEnabled = true }
                }
            };
        }

        /// <summary>A data logger writing its tables to <paramref name="database"/>, its safe files beside the stores.</summary>
        private static DataLogger Logger(Stores stores, string database)
        {
            return new DataLogger(new DataLoggerConfiguration { xpoDataConnectionString = database, xpoSafeDataConnectionString = stores.File("Safe.xml"), redundancyServerId = -1, MaxRestoreProcess = 1, MaxTotalSafelyFilesSize = 1 << 20 });
        }

        private static void Change(DataLogger logger, DataLoggerEntity entity, double value)
        {
            entity.listDataColumnEntities[0].columnValue.UpdateValue(Speed, new DataValue(new Variant(value), StatusCodes.Good, DateTime.UtcNow));
            logger.UpdateDataLoggerEntry(entity.CreateSnapshot(), "Speed");
        }

        [Fact]
        public void FailedTableWriteSpillsToASafelyFileAndTheRestorePutsItBack()
        {
            using (var stores = new Stores())
            using (var project = new UnitOfWork(new SimpleDataLayer(new InMemoryDataStore(AutoCreateOption.DatabaseAndSchema, false))))
            {
                string database = stores.MySql();
                var settings = new DataLoggerSettings(project) { Name = "Line1Log", RecordOnDataChange = true, MaxErrorBeforeFlush = 1, WaitRetryTime = 1 };
                new DataLoggerColumn(project) { DataLoggerReference = settings, Name = "Speed", DataType = BuiltInType.Double };
                var logger = Logger(stores, database);
                string safely = null;
                logger.FlushedDataSafely += (s, e) => { if (e.ErrorMessage == null) safely = e.FilePath; };
                Assert.True(logger.Init(settings));
                logger.Start();
                var entity = Entity();
                Change(logger, entity, 1);
                Stores.WaitFor(() => Convert.ToInt32(stores.Sql("SELECT COUNT(*) FROM Line1Log")), n => n == 1);

                stores.Sql("RENAME TABLE Line1Log TO Hidden_Log");
                Change(logger, entity, 2);
                Assert.True(System.IO.File.Exists(Stores.WaitFor(() => safely, f => f != null)));

                stores.Sql("RENAME TABLE Hidden_Log TO Line1Log");
                Thread.Sleep(1100);
                Change(logger, entity, 3);
                Assert.Equal(3, Stores.WaitFor(() => Convert.ToInt32(stores.Sql("SELECT COUNT(*) FROM Line1Log")), n => n == 3, 60));
                Assert.False(Stores.WaitFor(() => System.IO.File.Exists(safely), exists => !exists));
                logger.Dispose();
            }
        }

        [Fact]
        public void DisablingRecordingRecordsTheChangeWaitingForItsHysteresis()
        {
            using (var stores = new Stores())
            using (var project = new UnitOfWork(new SimpleDataLayer(new InMemoryDataStore(AutoCreateOption.DatabaseAndSchema, false))))
            {
                string database = stores.MySql();
                var settings = new DataLoggerSettings(project) { Name = "Line1Log", RecordOnDataChange = true, HysteresisTimeInterval = TimeSpan.FromMinutes(10) };
                new DataLoggerColumn(project) { DataLoggerReference = settings, Name = "Speed", DataType = BuiltInType.Double };
                var logger = Logger(stores, database);
                Assert.True(logger.Init(settings));
                logger.Start();
                Change(logger, Entity(), 2.5);

                // As JalvoVo does when the logger's enable tag goes to 0.
                logger.EnableDataLoggerRecording("Line1Log", false);
                Assert.Equal(2.5, Stores.WaitFor(() => (double)stores.Sql("SELECT Speed FROM Line1Log"), v => true));
                logger.Dispose();
            }
        }

        [Fact]
        public void DataLoggerStopsWithMoreThan64ChangesWaitingForTheirHysteresis()
        {
            using (var stores = new Stores())
            using (var project = new UnitOfWork(new SimpleDataLayer(new InMemoryDataStore(AutoCreateOption.DatabaseAndSchema, false))))
            {
                var logger = Logger(stores, stores.MySql());
                var entities = new List<DataLoggerEntity>();
                for (int i = 0; i < 65; i++)
                {
                    var settings = new DataLoggerSettings(project) { Name = "Log" + i, RecordOnDataChange = true, HysteresisTimeInterval = TimeSpan.FromMinutes(10) };
                    new DataLoggerColumn(project) { DataLoggerReference = settings, Name = "Speed", DataType = BuiltInType.Double };
                    Assert.True(logger.Init(settings));
                    var entity = Entity();
                    entity.dataLoggerName = settings.Name;
                    entities.Add(entity);
                }
                logger.Start();
                entities.ForEach(e => Change(logger, e, 2.5));
                logger.Dispose();
            }
        }

        [Fact]
        public void DataLoggerWritesItsTableOnChangeAndOnPeriod()
        {
            using (var stores = new Stores())
            using (var project = new UnitOfWork(new SimpleDataLayer(new InMemoryDataStore(AutoCreateOption.DatabaseAndSchema, false))))
            {
                string database = stores.MySql();
                var settings = new DataLoggerSettings(project) { Name = "Line1Log", RecordOnDataChange = true, LoggingInterval = TimeSpan.FromSeconds(1) };
                new DataLoggerColumn(project) { DataLoggerReference = settings, Name = "Speed", DataType = BuiltInType.Double, AddStatusCodeColumn = true };
                var logger = Logger(stores, database);
                Assert.True(logger.Init(settings));
                var entity = Entity();
                // The tag's first value reaches the logger before Start, as the server's address
                // space is built first.
                entity.listDataColumnEntities[0].columnValue.UpdateValue(Speed, new DataValue(new Variant(1.5), StatusCodes.Good, DateTime.UtcNow));
                logger.UpdateDataLoggerEntry(entity.CreateSnapshot());
                logger.Start();

                // A period after the first full one records the current value.
                Assert.Equal(1.5, Stores.WaitFor(() => (double)stores.Sql("SELECT Speed FROM Line1Log WHERE RecordingType = 'Periodic' LIMIT 1"), v => true));
                Change(logger, entity, 2.5);
                Thread.Sleep(500);
                logger.Dispose();

                Assert.Equal(2.5, (double)stores.Sql("SELECT Speed FROM Line1Log WHERE RecordingType = 'Instantly'"));
                Assert.Equal((long)StatusCodes.Good, Convert.ToInt64(stores.Sql("SELECT MAX(Speed_StatusCode) FROM Line1Log")));
            }
        }

        [Fact]
        public void ConnectionWithTheDataDirectoryPlaceholderReadsBackFromTheProject()
        {
            const string connection = "XpoProvider=InMemoryDataStore;Data Source=|DataDirectory|Line1Log.xml";
            var layer = new SimpleDataLayer(new InMemoryDataStore(AutoCreateOption.DatabaseAndSchema, false));
            using (var project = new UnitOfWork(layer))
            {
                new DataLoggerSettings(project) { Name = "Line1Log", ConnectionSettings = new DataReaderModel { DataProvider = "InMemoryDataStore", Connection = connection, DataSourceName = "Line1Log" } };
                project.CommitChanges();
            }
            using (var project = new UnitOfWork(layer))
            {
                DataReaderModel read = new XPQuery<DataLoggerSettings>(project).Single().ConnectionSettings;
                Assert.Equal(connection, read.Connection);
                Assert.Equal("Line1Log", read.DataSourceName);
            }
        }
    }
}
