using System;
using System.IO;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using UFUAHistorianModel;
using UFUAModel;
using Xunit;
using PC = WebNExTHMI.PlatformComponents.PlatformComponents;

namespace Web.Tests
{
    /// <summary>
    /// A trend's values read through the web HMI from the sample's historian store (its MariaDB
    /// database, the copy's own on PLATFORM_TEST_MYSQL), where the server host logs them: the
    /// server reads the store from its server document, the web HMI from the project's. The code
    /// forms the historian's tag name from the trend's tag with hidden strings (the name's prefix
    /// is GetString(3276)); undecoded, that prefix is the text "3276", so the values of a tag
    /// logged under its plain name are not found: the job stops there. Logged under the name the
    /// code forms, the values come back.
    /// </summary>
    [Collection("Hmi")]
    public class HistoryTests
    {
        const string NodeId = "ns=2;g=f0000000-0000-0000-0000-000000000001";
        readonly HmiFixture hmi;

        public HistoryTests(HmiFixture hmi)
        {
            this.hmi = hmi;
        }

        /// <summary>Logs values as the server's historian does, in the store its server document names.</summary>
        void Log(string name, params double[] values)
        {
            Log(name, values.Select((v, i) => DateTime.UtcNow.AddMinutes(i - values.Length)).ToArray(), values);
        }

        void Log(string name, DateTime[] times, double[] values)
        {
            string document = InMemoryDataStore.GetConnectionString(Path.Combine(hmi.Sample.Folder, "UFUAServer", "Server.UFUAServer"));
            string connection;
            using (var server = new UnitOfWork(XpoDefault.GetDataLayer(document, AutoCreateOption.DatabaseAndSchema)))
                connection = new XPQuery<UFUAConfiguration>(server).First().HistorianDefaultConnection;
            // A MariaDB database, the same for both programs, not a file found from each one's folder.
            Assert.Equal("XpoProvider=MySql;" + hmi.Sample.Database, connection);
            using (var uow = new UnitOfWork(XpoDefault.GetDataLayer(connection, AutoCreateOption.DatabaseAndSchema)))
            {
                var log = new UFUAAuditDataLog(uow) { Name = name, HistoricalName = "Fast", NodeId = NodeId };
                uow.CommitChanges();
                for (int i = 0; i < values.Length; i++)
                    new UFUAAuditDataItem(uow) { Name = name, DataLogRef = log.Oid, RecordDateTimeUtc = times[i], dValue = values[i] };
                uow.CommitChanges();
            }
        }

        [Theory]
        [InlineData("3276", 3)]
        [InlineData("", 0)]
        public void TrendValuesAreReadUnderTheNameTheCodeForms(string loggedPrefix, int expected)
        {
            Assert.SkipWhen(hmi.Sample.Database == null, "PLATFORM_TEST_MYSQL is not set");
            string tag = "Temperature" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Log(loggedPrefix + tag, 1.5, 2.5, 3.5);

            var values = PC.LoadHistoricalData(null, 10, false, 100, false, 1, 1, true, TimeSpan.FromHours(1), false, false, false, tag, null, NodeId, "Fast", false, PC.GetSessionString());

            Assert.Equal(expected, values.Values.Count);
            Assert.Equal(new double?[] { 3.5, 2.5, 1.5 }.Take(expected), values.Values.Select(v => v.dValue));
        }

        /// <summary>
        /// More values than asked for are averaged in pairs, newest first as read, with the nearest
        /// value (by record time) after the window (from 2018 to now) first and the one before it last.
        /// </summary>
        [Fact]
        public void ThinnedTrendTakesTheNeighboursOfItsWindowAtTheirEnds()
        {
            Assert.SkipWhen(hmi.Sample.Database == null, "PLATFORM_TEST_MYSQL is not set");
            string tag = "Level" + Guid.NewGuid().ToString("N").Substring(0, 8);
            DateTime now = DateTime.UtcNow;
            Log("3276" + tag, new[] { new DateTime(2017, 6, 1, 0, 0, 0, DateTimeKind.Utc), now.AddMinutes(-4), now.AddMinutes(-3), now.AddMinutes(-2), now.AddMinutes(-1), now.AddDays(1) },
                new[] { 100, 1, 2, 3, 4, 200.0 });

            var values = PC.LoadHistoricalData(null, 10, false, 2, true, 2, 1, true, TimeSpan.FromHours(1), false, false, false, tag, null, NodeId, "Fast", false, PC.GetSessionString());

            Assert.Equal(new double?[] { 102, 2.5, 50.5 }, values.Values.Select(v => v.dValue));
        }
    }
}
