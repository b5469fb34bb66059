using System;
using System.IO;
using System.Linq;
using System.Threading;
using AlriRex;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using RestoreDataManager;
using UFUAHistorianModel;
using Xunit;

namespace History.Tests
{
    /// <summary>A database write that fails spills the historian's entries to a safe file; the
    /// next write that succeeds starts the restore tool, which puts them back.</summary>
    public class RestoreTests
    {
        [Fact]
        public void FailedWriteSpillsToASafeFileAndTheRestorePutsItBack()
        {
            using (var stores = new Stores())
            {
                string connection = stores.MySql();
                using (var logger = new UFUAHistorianLogger(stores.Configuration(connection)))
                {
                    int spilled = 0;
                    logger.FlushedDataSafely += (s, e) => { if (e.Result) Interlocked.Add(ref spilled, e.Count); };
                    var entity = Stores.Entity(connection);
                    logger.Init(entity);
                    logger.Enabled = true;
                    Stores.Change(entity, 1, DateTime.UtcNow);
                    logger.AddLogEntity(entity);
                    Stores.WaitFor(() => logger.ReadHistory(entity, DateTime.MinValue, DateTime.MinValue, false), r => r.Count == 1);

                    // The table goes away: the next writes fail and spill to a safe file.
                    stores.Sql("RENAME TABLE UFUA_Data_AuditData_Items TO Hidden_Items");
                    foreach (double value in new[] { 2.0, 3.0 })
                    {
                        Stores.Change(entity, value, DateTime.UtcNow);
                        logger.AddLogEntity(entity);
                    }
                    Assert.Equal(2, Stores.WaitFor(() => spilled, n => n >= 2));
                    string safeFolder = Path.Combine(stores.Folder, "HistorianData");
                    Assert.NotEmpty(Directory.GetFiles(safeFolder, "Line1_*.xml"));

                    // The table is back: the next write succeeds and the restore follows.
                    stores.Sql("RENAME TABLE Hidden_Items TO UFUA_Data_AuditData_Items");
                    Stores.Change(entity, 4, DateTime.UtcNow);
                    logger.AddLogEntity(entity);

                    var all = Stores.WaitFor(() => logger.ReadHistory(entity, DateTime.MinValue, DateTime.MinValue, false), r => r.Count == 4, 60);
                    Assert.Equal(new[] { 1.0, 2, 3, 4 }, all.Select(i => i.dValue.Value).OrderBy(v => v));
                    Assert.Empty(Stores.WaitFor(() => Directory.GetFiles(safeFolder), f => f.Length == 0));
                }
            }
        }

        /// <summary>A folder scan while a safe file is being restored leaves it to that restore.</summary>
        [Fact]
        public void AScanDuringARestoreDoesNotRestoreTheSameFileAgain()
        {
            using (var stores = new Stores())
            {
                string connection = stores.MySql();
                string file = Path.Combine(stores.Folder, "Events_1.xml");
                string source = InMemoryDataStore.GetConnectionString(file);
                using (var uow = new UnitOfWork(XpoDefault.GetDataLayer(source, AutoCreateOption.DatabaseAndSchema)))
                {
                    new UFUAAuditLogItem(uow) { SourceName = "Pump1", EventMessage = "Pump started" };
                    uow.CommitChanges();
                }
                using (var helper = new RestoreDataHelper(DBSchemaType.UFUAHistorianData) { MaxRestoreProcess = 2 })
                {
                    helper.AddRestorePoint(source, connection);
                    helper.StartRestoring(connection);
                    helper.CheckConnectionPoint(connection, stores.Folder, "Events", ".xml");
                    helper.StartRestoring(connection);

                    Stores.WaitFor(() => File.Exists(file), exists => !exists, 60);
                    Assert.Equal(1L, Stores.WaitFor(() => Convert.ToInt64(stores.Sql("SELECT COUNT(*) FROM _tblAuditLog")), n => n > 1, 5));
                }
            }
        }
    }
}
