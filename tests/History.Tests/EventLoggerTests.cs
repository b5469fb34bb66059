using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using AlriRex;
using Opc.Ua;
using UFUAHistorianModel;
using Xunit;

namespace History.Tests
{
    /// <summary>The event/audit logger as the server drives it: AddLogEntity for each event or
    /// audit entry, GetEvents for the event history of one source or several.</summary>
    public class EventLoggerTests
    {
        private static readonly DateTime T0 = new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc);

        private static UFUAEventLogEntity Event(string connection, string source, string message, int minutes, string user = null)
        {
            return new UFUAEventLogEntity
            {
                EventConnection = connection,
                EventId = Guid.NewGuid(),
                EventType = ObjectTypeIds.BaseEventType,
                SourceNode = source,
                SourceName = source,
                EventMessage = message,
                UserName = user,
                EventComment = user == null ? null : "changed by hand",
                EventDateTime = T0.AddMinutes(minutes),
                Severity = 500
            };
        }

        [Theory]
        [InlineData("file")]
        [InlineData("mysql")]
        public void EventsAndAuditEntriesAreLoggedAndReadBack(string kind)
        {
            using (var stores = new Stores())
            {
                string connection = stores.Store(kind);
                using (var logger = new UFUAEventLogger(stores.Configuration(connection)))
                {
                    logger.AddLogEntity(Event(connection, "ns=2;s=Pump1", "Pump started", 0));
                    logger.AddLogEntity(Event(connection, "ns=2;s=Pump1", "Pump stopped", 2));
                    logger.AddLogEntity(Event(connection, "ns=2;s=Valve1", "Setpoint written", 1, "operator"));

                    var pump = new UFUAEventLogEntity { EventConnection = connection, SourceNode = "ns=2;s=Pump1" };
                    var valve = new UFUAEventLogEntity { EventConnection = connection, SourceNode = "ns=2;s=Valve1" };
                    // The first read of a connection answers BadOutOfService while its schema is
                    // being checked; the server's client reads again.
                    IList<UFUAAuditLogItem> both = Stores.WaitFor(() => logger.GetEvents(new List<UFUAEventLogEntity> { pump, valve }, DateTime.MinValue, DateTime.MinValue), r => r.Count >= 3);

                    Assert.Equal(new[] { "Pump started", "Pump stopped", "Setpoint written" }, both.Select(e => e.EventMessage));
                    UFUAAuditLogItem audit = both[2];
                    Assert.Equal(("operator", "changed by hand", (ushort)500), (audit.UserName, audit.EventComment, audit.Severity));
                    Assert.Equal(T0.AddMinutes(1), audit.Time);
                    Assert.Equal(new[] { "Pump stopped" }, logger.GetEvents(pump, T0.AddMinutes(1), T0.AddMinutes(5)).Select(e => e.EventMessage));
                    Assert.Equal(new[] { "Pump started" }, logger.GetEvents(pump, DateTime.MinValue, DateTime.MinValue, 1).Select(e => e.EventMessage));
                }
            }
        }

        /// <summary>No SQL Server here: every write to this connection fails.</summary>
        private const string Failing = "XpoProvider=MSSqlServer;Data Source=localhost;Initial Catalog=Events";

        /// <summary>A configuration whose failed events wait an hour on the retry list, for up to ten
        /// failures.</summary>
        private static UFUAHistorianConfiguration Retrying(Stores stores)
        {
            UFUAHistorianConfiguration configuration = stores.Configuration(Failing);
            configuration.ErrorTimeInterval = TimeSpan.FromHours(1);
            configuration.MaxErrorBeforeFlush = 10;
            return configuration;
        }

        /// <summary>The ids of the events in the safe files.</summary>
        private static string[] SafeEventIds(Stores stores)
        {
            return Directory.GetFiles(stores.Folder, "*.xml", SearchOption.AllDirectories)
                .SelectMany(file => XDocument.Load(file).Descendants("EventId")).Select(id => id.Value).ToArray();
        }

        /// <summary>
        /// An event whose database write failed waits on the retry list with the retry timer
        /// armed. Stopping the logger moves the retry list to the safe files and fires the timer:
        /// the event is written there once, not once for the list and once for the timer.
        /// </summary>
        [Fact]
        public void AFailedEventIsWrittenToTheSafeFilesOnceWhenTheLoggerStops()
        {
            using (var stores = new Stores())
            {
                UFUAHistorianConfiguration configuration = Retrying(stores);
                UFUAEventLogEntity entity = Event(Failing, "ns=2;s=Pump1", "Pump started", 0);
                var failed = new ManualResetEventSlim();
                using (var logger = new UFUAEventLogger(configuration))
                {
                    logger.StatisticDataChanged += (sender, e) => { if (e.newData.FailsEntriesPending > 0) failed.Set(); };
                    logger.AddLogEntity(entity);
                    Assert.True(failed.Wait(TimeSpan.FromSeconds(30), TestContext.Current.CancellationToken));
                }

                Assert.Equal(new[] { entity.EventId.ToString() }, SafeEventIds(stores));
            }
        }

        /// <summary>
        /// With the retry list full (MaxPendingEntities 1), the next failed write goes to the safe
        /// files while the logger runs, and the retry list follows when it stops: no event is lost.
        /// </summary>
        [Fact]
        public void AFailedEventIsWrittenToTheSafeFilesWhenTheRetryListIsFull()
        {
            using (var stores = new Stores())
            {
                UFUAHistorianConfiguration configuration = Retrying(stores);
                configuration.MaxPendingEntities = 1;
                UFUAEventLogEntity first = Event(Failing, "ns=2;s=Pump1", "Pump started", 0);
                UFUAEventLogEntity second = Event(Failing, "ns=2;s=Pump1", "Pump stopped", 1);
                var failed = new ManualResetEventSlim();
                using (var logger = new UFUAEventLogger(configuration))
                {
                    logger.StatisticDataChanged += (sender, e) => { if (e.newData.FailsEntriesPending > 0) failed.Set(); };
                    logger.AddLogEntity(first);
                    Assert.True(failed.Wait(TimeSpan.FromSeconds(30), TestContext.Current.CancellationToken));
                    logger.AddLogEntity(second);
                    Stores.WaitFor(() => SafeEventIds(stores), found => found.Length > 0);
                }

                Assert.Equal(new[] { first.EventId.ToString(), second.EventId.ToString() }.OrderBy(id => id), SafeEventIds(stores).OrderBy(id => id));
            }
        }

        /// <summary>
        /// Each failed write of a batch is counted: once the count reaches MaxErrorBeforeFlush,
        /// the retry writer sends the batch to the safe files while the logger still runs.
        /// </summary>
        [Fact]
        public void AnEventThatKeepsFailingIsWrittenToTheSafeFilesAfterMaxErrorBeforeFlushTries()
        {
            using (var stores = new Stores())
            {
                UFUAHistorianConfiguration configuration = stores.Configuration(Failing);
                configuration.MaxErrorBeforeFlush = 2;
                UFUAEventLogEntity entity = Event(Failing, "ns=2;s=Pump1", "Pump started", 0);
                using (var logger = new UFUAEventLogger(configuration))
                {
                    logger.AddLogEntity(entity);
                    string[] ids = Stores.WaitFor(() => SafeEventIds(stores), found => found.Length > 0);
                    Assert.Equal(new[] { entity.EventId.ToString() }, ids);
                }
            }
        }
    }
}
