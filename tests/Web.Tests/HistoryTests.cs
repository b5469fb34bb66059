using System;
using System.IO;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using UFUAHistorianModel;
using Xunit;
using PC = WebNExTHMI.PlatformComponents.PlatformComponents;

namespace Web.Tests
{
    /// <summary>
    /// A trend's values loaded from the historian's store (a file store here). The code forms the
    /// historian's tag name from the trend's tag with hidden strings (the name's prefix is
    /// GetString(3276)); undecoded, that prefix is the text "3276", so the values of a tag logged
    /// under its plain name are not found: the job stops there. Logged under the name the code
    /// forms, the values come back.
    /// </summary>
    [Collection("Hmi")]
    public class HistoryTests : IDisposable
    {
        const string NodeId = "ns=2;g=f0000000-0000-0000-0000-000000000001";
        readonly string file = Path.Combine(Path.GetTempPath(), "WebTests", Guid.NewGuid().ToString("N") + ".xml");

        public HistoryTests(HmiFixture hmi)
        {
        }

        public void Dispose()
        {
            try { File.Delete(file); } catch (IOException) { }
        }

        string Log(string name, params double[] values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            string connection = "XpoProvider=InMemoryDataStore;Data Source=" + file;
            using (var uow = new UnitOfWork(XpoDefault.GetDataLayer(connection, AutoCreateOption.DatabaseAndSchema)))
            {
                var log = new UFUAAuditDataLog(uow) { Name = name, HistoricalName = "Archive", NodeId = NodeId };
                uow.CommitChanges();
                for (int i = 0; i < values.Length; i++)
                    new UFUAAuditDataItem(uow) { Name = name, DataLogRef = log.Oid, RecordDateTimeUtc = DateTime.UtcNow.AddMinutes(i - values.Length), dValue = values[i] };
                uow.CommitChanges();
            }
            return connection;
        }

        [Theory]
        [InlineData("3276Temperature", 3)]
        [InlineData("Temperature", 0)]
        public void TrendValuesAreReadUnderTheNameTheCodeForms(string loggedName, int expected)
        {
            string connection = Log(loggedName, 1.5, 2.5, 3.5);

            var values = PC.LoadHistoricalData(connection, 10, false, 100, false, 1, 1, true, TimeSpan.FromHours(1), false, false, false, "Temperature", null, NodeId, "Archive", false, PC.GetSessionString());

            Assert.Equal(expected, values.Values.Count);
            Assert.Equal(new double?[] { 3.5, 2.5, 1.5 }.Take(expected), values.Values.Select(v => v.dValue));
        }
    }
}
