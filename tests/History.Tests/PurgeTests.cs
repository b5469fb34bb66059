using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using AlriRex;
using DevExpress.Xpo;
using UFUAHistorianModel;
using UFUAHistorianModel.Helpers;
using Xunit;

namespace History.Tests
{
    /// <summary>The DeleteHistoryData tool as the loggers start it, and the historian
    /// logger starting it for a node whose MaxAge has passed.</summary>
    public class PurgeTests
    {
        private const string Node = "ns=2;s=Line1.Speed";

        /// <summary>Two-day-old and new rows of a node's data log and of the event log.</summary>
        private static void Fill(string connection)
        {
            DateTime old = DateTime.UtcNow.AddDays(-2), now = DateTime.UtcNow;
            using (IDataLayer layer = HistorianHelper.CreateDataLayer<UFUAAuditDataItem>(connection))
            using (var uow = new UnitOfWork(layer))
            {
                var log = new UFUAAuditDataLog(uow) { NodeId = Node, Name = "Line1.Speed" };
                var other = new UFUAAuditDataLog(uow) { NodeId = "ns=2;s=Other", Name = "Other" };
                uow.CommitChanges();
                foreach (var time in new[] { old, old.AddMinutes(1), now })
                {
                    new UFUAAuditDataItem(uow) { DataLogRef = log.Oid, RecordDateTimeUtc = time, SourceTimeStamp = time };
                    new UFUAAuditLogItem(uow) { EventId = Guid.NewGuid(), SourceNode = Node, EventDateTimeUtc = time, EventDateTime = time };
                }
                new UFUAAuditDataItem(uow) { DataLogRef = other.Oid, RecordDateTimeUtc = old, SourceTimeStamp = old };
                uow.CommitChanges();
            }
        }

        /// <summary>Rows left: (the node's data items, new and old, the other node's, events new
        /// and old).</summary>
        private static (int, int, int, int, int) Count(string connection)
        {
            DateTime cutoff = DateTime.UtcNow.AddDays(-1);
            using (IDataLayer layer = HistorianHelper.CreateDataLayer<UFUAAuditDataItem>(connection))
            using (var uow = new UnitOfWork(layer))
            {
                int node = HistorianHelper.GetAuditDataLogInfo(Node, uow).Oid;
                var items = new XPQuery<UFUAAuditDataItem>(uow).ToList();
                var events = new XPQuery<UFUAAuditLogItem>(uow).ToList();
                return (items.Count(i => i.DataLogRef == node && i.RecordDateTimeUtc > cutoff), items.Count(i => i.DataLogRef == node && i.RecordDateTimeUtc < cutoff),
                    items.Count(i => i.DataLogRef != node), events.Count(e => e.EventDateTimeUtc > cutoff), events.Count(e => e.EventDateTimeUtc < cutoff));
            }
        }

        private static (int exitCode, string output, string error) RunTool(params string[] args)
        {
            string tool = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeleteHistoryData", "DeleteHistoryData.dll");
            var start = new ProcessStartInfo("dotnet", "exec \"" + tool + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd(), error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output.Trim(), error.Trim());
            }
        }

        [Theory]
        [InlineData("file", true)]
        [InlineData("file", false)]
        [InlineData("mysql", true)]
        [InlineData("mysql", false)]
        public void PurgeToolDeletesRowsOlderThanTheCutoffAndKeepsTheRest(string kind, bool dataItems)
        {
            using (var stores = new Stores())
            {
                string connection = stores.Store(kind);
                Fill(connection);

                // With -TID the node's data items are purged (AuditDataPurgeJob), without it the
                // event log (AuditLogCleaner); batches of 1 show the batch loop.
                var (exitCode, output, error) = dataItems
                    ? RunTool("-CSTR:" + connection, "-AGE:1.00:00:00", "-TAKE:1", "-TID:" + Node, "-PID:1")
                    : RunTool("-CSTR:" + connection, "-AGE:1.00:00:00", "-TAKE:1");

                Assert.Equal((0, ""), (exitCode, error));
                Assert.Equal(dataItems ? (1, 0, 1, 1, 2) : (1, 2, 1, 1, 0), Count(connection));
                Assert.Equal(2, output.Split('\n').Select(int.Parse).Sum());
            }
        }

        [Theory]
        [InlineData("-AGE:1.00:00:00")]
        [InlineData("-CSTR:XpoProvider=InMemoryDataStore;Data Source=/nonexistent/History.xml")]
        public void PurgeToolRefusesIncompleteArguments(string argument)
        {
            Assert.Equal(1, RunTool(argument, "-TAKE:10").exitCode);
        }

        [Fact]
        public void HistorianStartsThePurgeForANodePastItsMaxAge()
        {
            using (var stores = new Stores())
            {
                string connection = stores.MySql();
                Fill(connection);
                var configuration = stores.Configuration(connection);
                configuration.MaxDeleteProcess = 1;
                using (var logger = new UFUAHistorianLogger(configuration))
                {
                    int recycled = 0;
                    logger.RecyclingData += (s, e) => recycled += e.count;
                    var entity = Stores.Entity(connection, Node);
                    entity.MaxAge = TimeSpan.FromSeconds(1);
                    logger.Init(entity);
                    logger.Enabled = true;
                    // The purge starts once the connection's schema is checked: values are logged
                    // until a purge has run.
                    var counts = Stores.WaitFor(() =>
                    {
                        Stores.Change(entity, 5, DateTime.UtcNow);
                        logger.AddLogEntity(entity);
                        return Count(connection);
                    }, c => c.Item2 == 0, 60);

                    Assert.Equal((0, 1), (counts.Item2, counts.Item3));
                    Assert.True(Stores.WaitFor(() => recycled, r => r >= 2) >= 2);
                }
            }
        }
    }
}
