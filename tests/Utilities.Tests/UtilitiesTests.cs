using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using Utilities.Converters;
using Utilities.DirectorySizeHelper;
using Utilities.ImportExportUtils;
using Utilities.Logger;
using Utilities.Maths;
using Xunit;

namespace Utilities.Tests
{
    [DataContract]
    public class Sample
    {
        [DataMember] public string Name;
        [DataMember] public List<double> Values = new List<double>();
    }

    public class UtilitiesTests
    {
        [Fact]
        public void AnObjectExportedToAFileImportsBackEqual()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, XmlHelper.ToXml(new Sample { Name = "Pump1", Values = { 1.5, -2 } }));
                Sample back = XmlHelper.ImportFromFile<Sample>(path, "Pump1");
                Assert.Equal("Pump1", back.Name);
                Assert.Equal(new[] { 1.5, -2 }, back.Values);
                File.Delete(path);
                Assert.Null(XmlHelper.ImportFromFile<Sample>(path, "Pump1").Name);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void AnEntryReachesEachDestinationFlagged()
        {
            var memory = new MemoryAppender();
            BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(Logger.Logger).Assembly), memory);
            Logger.Logger.WriteToEventLog("Source", "Removed {0}", EventLogEntryType.Warning, LoggerDestination.FileLog | LoggerDestination.EventViewer, 3);
            using (new StopWatcherLogger("Source", LoggerDestination.Service, "Stopping", "Stopped")) { }

            LoggingEvent[] events = memory.GetEvents();
            Assert.Equal(new[] { "File", "EventLog", "Service", "Service" }, events.Select(e => e.LoggerName));
            Assert.All(events.Take(2), e => Assert.Equal(("Removed 3", Level.Warn, "Source"), (e.RenderedMessage, e.Level, (string)e.Properties["LoggerSource"])));
            Assert.Equal("Stopping", events[2].RenderedMessage);
            Assert.StartsWith("Stopped (", events[3].RenderedMessage);
        }

        [Fact]
        public void AChangeSetAppliedInAnUpdateIsAnnouncedOnceWhenTheLastUpdateEnds()
        {
            var collection = new SafeObservableCollection<int>(new List<int> { 1, 2 });
            var seen = new List<NotifyCollectionChangedAction>();
            collection.CollectionChanged += (s, e) => seen.Add(e.Action);
            using (new CollectionUpdater(collection))
            {
                collection.Add(3);
                using (new CollectionUpdater(collection))
                    collection.Remove(1);
                Assert.True(collection.IsUpdating);
                collection[0] = 7;
                Assert.Empty(seen);
            }
            Assert.Equal(NotifyCollectionChangedAction.Reset, Assert.Single(seen));
            Assert.Equal(new[] { 7, 3 }, collection);
            collection.Add(4);
            Assert.Equal(NotifyCollectionChangedAction.Add, seen.Last());
        }

        [Theory]
        [InlineData("x * 10 + [Area/Tank.Level]", 2.5, 45.0)]
        [InlineData("(x - Offset) / 2", 9.0, 3.5)]
        [InlineData("x >= 3 and not (Offset = 2)", 3.0, 0.0)]
        [InlineData("x > 2 || Offset == 2", 1.0, 1.0)]
        public void AFormulaConvertsTheValueWithTheVariablesGiven(string formula, double value, double expected)
        {
            var values = new Dictionary<string, object> { { "Area/Tank.Level", "20" }, { "Offset", 2 } };
            using (var converter = new ExpressionValueConverter { Formula = formula, ReverseFormula = "x / 10" })
            {
                Assert.Equal(expected, converter.Convert(value, typeof(double), values, null));
                Assert.Equal(value / 10, converter.ConvertBack(value, null, values, null));
            }
        }

        [Fact]
        public void AFormulaInErrorIsReportedByTheParserAndByConvert()
        {
            var converter = new ExpressionValueConverter { Formula = "x * (Level + 1" };
            converter.ParseFormula(converter.Formula);
            Assert.Contains("')' expected", converter.GetParserError());
            converter.Formula = "x * [Level] + Level2 - x";
            converter.ParseFormula(converter.Formula);
            Assert.Null(converter.GetParserError());
            Assert.Equal(new[] { "Level", "Level2" }, converter.GetAllParsedVariables());
            var missing = Assert.Throws<ExpressionValueConverterException>(() => converter.Convert(1, null, new Dictionary<string, object>(), null));
            Assert.IsType<KeyNotFoundException>(missing.InnerException);
        }

        [Theory]
        [InlineData(10, 12, 2, false, false, true)]
        [InlineData(10, 12, 2, true, false, false)]
        [InlineData(10, 7, 2, false, false, false)]
        [InlineData(10, 7, -2, false, false, true)]
        [InlineData(10, 7, 2, false, true, true)]
        public void TheDeadbandIsExceededByAChangePastIt(double last, double value, double deadband, bool equalIsFalse, bool absolute, bool exceeded)
        {
            var band = new Deadband(last, value, deadband) { TreatEqualLikeFalse = equalIsFalse, AbsoluteDeadband = absolute };
            Assert.Equal(exceeded, band.IsExceeded());
            Assert.Equal(exceeded, band.IsExceeded(100));
        }

        [Fact]
        public void DelimitedTextGivesHeadersAndRows()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "Key;de-DE;fr-FR\r\nHello;\"Hallo; Welt\";\"Bon\"\"jour\"\r\n\r\nBye;Tschüss\n");
            var rows = new List<object>();
            string[] headers = null;
            ImportExport.ImportFromFile(path, rows, ref headers);
            File.WriteAllText(path, "");
            var none = new List<object>();
            string[] noHeaders = null;
            ImportExport.ImportFromFile(path, none, ref noHeaders);
            File.Delete(path);

            Assert.Equal(new[] { "Key", "de-DE", "fr-FR" }, headers);
            Assert.Equal(new[] { "Hello", "Hallo; Welt", "Bon\"jour" }, (string[])rows[0]);
            Assert.Equal(new[] { "Bye", "Tschüss" }, (string[])rows[1]);
            Assert.Equal(2, rows.Count);
            Assert.Empty(noHeaders);
            Assert.Empty(none);
        }

        [Fact]
        public void TheOldestFilesAreDischargedUntilEnoughBytesAreGone()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                for (int i = 0; i < 3; i++)
                {
                    string file = Path.Combine(folder, i + ".safe");
                    File.WriteAllBytes(file, new byte[100]);
                    File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(i));
                }
                File.WriteAllBytes(Path.Combine(folder, "other.txt"), new byte[50]);
                var size = new DirectorySize(folder, "*.safe");
                Assert.Equal(300, size.LastBytesSize);
                Assert.Equal(200, size.DischargeOldestFiles(150));
                Assert.Equal(new[] { "2.safe", "other.txt" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
                Assert.Equal(100, size.LastBytesSize);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
