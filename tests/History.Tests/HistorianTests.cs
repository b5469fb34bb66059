using System;
using System.Collections.Generic;
using System.Linq;
using AlriRex;
using Opc.Ua;
using UFUAHistorianModel;
using Xunit;

namespace History.Tests
{
    /// <summary>The historian logger as the server drives it: Init per node, Enabled once the
    /// server runs, AddLogEntity on each value change, then history reads, updates and deletes.</summary>
    public class HistorianTests
    {
        private static readonly DateTime T0 = new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc);

        private static IList<UFUAAuditDataItem> Log(UFUAHistorianLogger logger, UFUAHistorianLogEntity entity, params double[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                Stores.Change(entity, values[i], T0.AddSeconds(10 * i));
                logger.AddLogEntity(entity);
            }
            return Stores.WaitFor(() => logger.ReadHistory(entity, DateTime.MinValue, DateTime.MinValue, false), r => r.Count >= values.Length);
        }

        [Theory]
        [InlineData("file")]
        [InlineData("mysql")]
        public void ValueChangesAreLoggedAndReadBackAsHistory(string kind)
        {
            using (var stores = new Stores())
            {
                string connection = stores.Store(kind);
                using (var logger = new UFUAHistorianLogger(stores.Configuration(connection)))
                {
                    var entity = Stores.Entity(connection);
                    logger.Init(entity);
                    logger.Enabled = true;

                    IList<UFUAAuditDataItem> all = Log(logger, entity, 1.5, 2.5, 3.5, 4.5);

                    Assert.Equal(new[] { 1.5, 2.5, 3.5, 4.5 }, all.Select(i => i.dValue.Value));
                    Assert.Equal(new[] { "1.5", "2.5", "3.5", "4.5" }, all.Select(i => i.Value));
                    Assert.Equal("2.5", all[2].ValueBefore);
                    Assert.All(all, i => Assert.Equal("operator", i.UserName));
                    // A raw read from 10:00:15 to 10:00:25 starts at the last value before it and ends
                    // at the first after it: the server takes its bounds from these.
                    IList<UFUAAuditDataItem> range = logger.ReadHistory(entity, T0.AddSeconds(15), T0.AddSeconds(25), false);
                    Assert.Equal(new[] { 2.5, 3.5, 4.5 }, range.Select(i => i.dValue.Value));
                    // An open start reads backwards from the end: the limit keeps the latest values.
                    IList<UFUAAuditDataItem> latest = logger.ReadHistory(entity, DateTime.MinValue, T0.AddSeconds(25), false, 1);
                    Assert.Equal(new[] { 3.5, 4.5 }, latest.Select(i => i.dValue.Value));
                }
            }
        }

        [Fact]
        public void LoggerStopsWithMoreThan64ConnectionsWaitingToRetry()
        {
            using (var stores = new Stores())
            {
                // Stores that cannot be written: their folder is a file.
                string blocker = System.IO.Path.Combine(stores.Folder, "Blocker");
                System.IO.File.WriteAllText(blocker, "");
                var logger = new UFUAHistorianLogger(stores.Configuration(stores.File("History.xml")));
                int spilled = 0;
                logger.FlushedDataSafely += (s, e) => { if (e.Result) System.Threading.Interlocked.Add(ref spilled, e.Count); };
                logger.Enabled = true;
                for (int i = 0; i < 65; i++)
                {
                    var entity = Stores.Entity("XpoProvider=InMemoryDataStore;Data Source=" + System.IO.Path.Combine(blocker, i + ".xml"), "ns=2;s=Line1.Speed" + i);
                    entity.ErrorTimeInterval = TimeSpan.FromHours(1);
                    // Spilled at its first failure, whether or not the retry writer reads the
                    // connection's error count before the flush loop has raised it.
                    entity.MaxErrorBeforeFlush = 0;
                    logger.Init(entity);
                    Stores.Change(entity, i, T0);
                    logger.AddLogEntity(entity);
                }
                // Each connection's failed write is spilled and waits for its retry.
                Assert.Equal(65, Stores.WaitFor(() => spilled, n => n >= 65));
                logger.Dispose();
            }
        }

        /// <summary>A node logging into a store that cannot be written (its folder is a file),
        /// kept on the retry list for ten failures.</summary>
        private static UFUAHistorianLogEntity Failing(Stores stores, TimeSpan errorTimeInterval)
        {
            string blocker = System.IO.Path.Combine(stores.Folder, "Blocker");
            System.IO.File.WriteAllText(blocker, "");
            var entity = Stores.Entity("XpoProvider=InMemoryDataStore;Data Source=" + System.IO.Path.Combine(blocker, "History.xml"));
            entity.ErrorTimeInterval = errorTimeInterval;
            entity.MaxErrorBeforeFlush = 10;
            return entity;
        }

        /// <summary>The values in the safe files, in order.</summary>
        private static double[] SafeValues(Stores stores)
        {
            return System.IO.Directory.GetFiles(stores.Folder, "*.xml", System.IO.SearchOption.AllDirectories)
                .SelectMany(file => System.Xml.Linq.XDocument.Load(file).Descendants("dValue"))
                .Select(v => double.Parse(v.Value, System.Globalization.CultureInfo.InvariantCulture)).OrderBy(v => v).ToArray();
        }

        /// <summary>
        /// A value whose write failed waits on the retry list, and its retry comes due while the
        /// logger stops (a statistics handler holds the logger until then). Stopping moves the
        /// retry list to the safe files: the value is written there once, not again for the retry.
        /// </summary>
        [Fact]
        public void AFailedValueIsWrittenToTheSafeFilesOnceWhenItsRetryComesDueAtStop()
        {
            using (var stores = new Stores())
            {
                var entity = Failing(stores, TimeSpan.FromMilliseconds(1));
                var failed = new System.Threading.ManualResetEventSlim();
                var resume = new System.Threading.ManualResetEventSlim();
                var logger = new UFUAHistorianLogger(stores.Configuration(stores.File("History.xml")));
                logger.StatisticDataChanged += (s, e) => { if (e.newData.FailsEntriesPending > 0 && !failed.IsSet) { failed.Set(); resume.Wait(); } };
                logger.Init(entity);
                logger.Enabled = true;
                Stores.Change(entity, 1.5, T0);
                logger.AddLogEntity(entity);
                Assert.True(failed.Wait(TimeSpan.FromSeconds(30), TestContext.Current.CancellationToken));
                var stop = System.Threading.Tasks.Task.Run(() => logger.Dispose());
                // By then the retry and the stop both wait for the handler to return.
                System.Threading.Thread.Sleep(1000);
                resume.Set();
                stop.Wait(TestContext.Current.CancellationToken);

                Assert.Equal(new[] { 1.5 }, SafeValues(stores));
            }
        }

        /// <summary>
        /// With the retry list full (MaxPendingEntities 1), the next failed value goes to the safe
        /// files while the logger runs, and the retry list follows when it stops: no value is lost.
        /// </summary>
        [Fact]
        public void AFailedValueIsWrittenToTheSafeFilesWhenTheRetryListIsFull()
        {
            using (var stores = new Stores())
            {
                var entity = Failing(stores, TimeSpan.FromHours(1));
                UFUAHistorianConfiguration configuration = stores.Configuration(stores.File("History.xml"));
                configuration.MaxPendingEntities = 1;
                var failed = new System.Threading.ManualResetEventSlim();
                using (var logger = new UFUAHistorianLogger(configuration))
                {
                    logger.StatisticDataChanged += (s, e) => { if (e.newData.FailsEntriesPending > 0) failed.Set(); };
                    logger.Init(entity);
                    logger.Enabled = true;
                    Stores.Change(entity, 1.5, T0);
                    logger.AddLogEntity(entity);
                    Assert.True(failed.Wait(TimeSpan.FromSeconds(30), TestContext.Current.CancellationToken));
                    Stores.Change(entity, 2.5, T0.AddSeconds(10));
                    logger.AddLogEntity(entity);
                    Stores.WaitFor(() => SafeValues(stores), found => found.Length > 0);
                }

                Assert.Equal(new[] { 1.5, 2.5 }, SafeValues(stores));
            }
        }

        [Fact]
        public void HistoryUpdateAndDeleteChangeTheRecordedValues()
        {
            using (var stores = new Stores())
            using (var logger = new UFUAHistorianLogger(stores.Configuration(stores.File("History.xml"))))
            {
                var entity = Stores.Entity(stores.File("History.xml"));
                logger.Init(entity);
                logger.Enabled = true;
                Log(logger, entity, 1, 2);

                var update = new UFUAHistorianLogEntity(entity) { User = "engineer" };
                update.value = new DataValue(new Variant(7.0), StatusCodes.Good, T0.AddSeconds(10));
                Assert.Equal(StatusCodes.BadEntryExists, logger.UpdateHistory(update, PerformUpdateType.Insert).Code);
                Assert.Equal(StatusCodes.Good, logger.UpdateHistory(update, PerformUpdateType.Replace).Code);
                update.value = new DataValue(new Variant(9.0), StatusCodes.Good, T0.AddSeconds(5));
                Assert.Equal(StatusCodes.BadNoEntryExists, logger.UpdateHistory(update, PerformUpdateType.Replace).Code);
                Assert.Equal(StatusCodes.GoodEntryInserted, logger.UpdateHistory(update, PerformUpdateType.Update).Code);

                Assert.Equal(new[] { 1.0, 9.0, 7.0 }, logger.ReadHistory(entity, DateTime.MinValue, DateTime.MinValue, false).Select(i => i.dValue.Value));
                Assert.Equal("engineer", logger.ReadHistory(entity, DateTime.MinValue, DateTime.MinValue, false)[2].UserName);

                Assert.Equal(StatusCodes.Good, logger.DeleteHistory(entity, T0).Code);
                Assert.Equal(StatusCodes.BadNoEntryExists, logger.DeleteHistory(entity, T0).Code);
                Assert.Equal(new[] { 9.0, 7.0 }, logger.ReadHistory(entity, DateTime.MinValue, DateTime.MinValue, false).Select(i => i.dValue.Value));
                // The replaced and the deleted values are what a modified read returns.
                Assert.Equal(new[] { 1.0, 2.0 }, logger.ReadHistory(entity, DateTime.MinValue, DateTime.MinValue, true).Select(i => i.dValue.Value));
            }
        }

        [Fact]
        public void DeadbandAndQualityFilterLeaveOutValues()
        {
            using (var stores = new Stores())
            using (var logger = new UFUAHistorianLogger(stores.Configuration(stores.File("History.xml"))))
            {
                var entity = Stores.Entity(stores.File("History.xml"));
                entity.ExceptionDeviation = 1;
                entity.OnlyGood = true;
                logger.Init(entity);
                logger.Enabled = true;
                // The first value is its own baseline (not recorded); 10.4 and 10.8 stay within the
                // absolute deadband of 1, 11.2 leaves it. The bad value moves the baseline but is
                // not recorded.
                foreach (double value in new[] { 10, 10.4, 10.8, 11.2 })
                {
                    Stores.Change(entity, value, DateTime.UtcNow);
                    logger.AddLogEntity(entity);
                }
                entity.value = new DataValue(new Variant(50.0), StatusCodes.Bad, DateTime.UtcNow);
                logger.AddLogEntity(entity);
                Stores.Change(entity, 13, DateTime.UtcNow);
                logger.AddLogEntity(entity);

                var logged = Stores.WaitFor(() => logger.ReadHistory(entity, DateTime.MinValue, DateTime.MinValue, false), r => r.Count >= 2);
                Assert.Equal(new[] { 11.2, 13 }, logged.Select(i => i.dValue.Value));
            }
        }
    }
}
