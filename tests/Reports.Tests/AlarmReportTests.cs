using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DevExpress.XtraReports.Native;
using DevExpress.XtraReports.UI;
using ReportManager.ReportService;
using ReportParameters;
using ReportSettings.Documents;
using UFUAHistorianModel;
using Xunit;

namespace Reports.Tests
{
    /// <summary>The alarm report the web HMI asks for, over the project's event log.</summary>
    public class AlarmReportTests : IDisposable
    {
        private static readonly DateTime Now = DateTime.Now;
        private readonly ReportProject project = new ReportProject();

        public void Dispose()
        {
            project.Dispose();
        }

        [Fact]
        public void AnAlarmReportTakesTheWebParametersAndTheEventLogWithinItsSpan()
        {
            project.Store(project.LanroTix.GetEventDefaultConnection(project.Project), unitOfWork =>
            {
                foreach (var e in new[] { ("Pump1", "High pressure", -50), ("Pump1", "Low flow", -40), ("Mixer", "Motor trip", -30), ("Pump1", "High pressure", -20), ("Pump1", "Low flow", -10), ("Pump1", "Old", -3000) })
                    new UFUAAuditLogItem(unitOfWork) { SourceName = e.Item1, EventMessage = e.Item2, EventDateTimeUtc = Now.AddMinutes(e.Item3).ToUniversalTime(), Severity = 500, EventState = "Active" };
            });
            ReportDocument document = new ReportAlarms.ReportAlarms(AlarmReportType.Alarms, project.Project).GetReportDocument();
            document.Parent = project.Project;
            // The parameters as the web HMI builds them for "Last7Days".
            List<Parameter> parameters = new List<Parameter>
            {
                new Parameter { Name = "StartDate", Type = ParameterType.DateTime, Value = Now.AddDays(-1) },
                new Parameter { Name = "EndDate", Type = ParameterType.DateTime, Value = Now },
                new Parameter { Name = "Period", Type = ParameterType.Integer, Value = (int)ReportPeriodType.Last7Days },
                new Parameter { Name = "Filter", Type = ParameterType.String, Value = "Pump1" }
            };
            ReportServiceHelper helper = new ReportServiceHelper(document, project.LanroTix, DefaultSourceType.Alarms) { StartIndex = 1, MaxTake = 2 };

            XtraReport report = helper.PrepareXtraReportDocument(parameters);

            Assert.Equal("Alarms", report.Name);
            Assert.Equal(Now.AddDays(-1), report.Parameters["StartDate"].Value);
            Assert.Equal(Now, report.Parameters["EndDate"].Value);
            Assert.Equal((int)ReportPeriodType.Last7Days, report.Parameters["Period"].Value);
            Assert.Equal("Pump1", report.Parameters["Filter"].Value);
            // Pump1's four events of the day, oldest first, from the second on, two of them.
            DataTable rows = ((DataSet)report.DataSource).Tables[report.DataMember];
            Assert.Equal(new[] { "Low flow", "High pressure" }, rows.Rows.Cast<DataRow>().Select(r => (string)r["Message"]));

            // The web HMI keeps a report's data with its layout through the registered DataSet serializer.
            SerializationService.RegisterSerializer("SystemVariablesDataSet", new CustomUntypedDataSetSerializer());
            using (MemoryStream layout = new MemoryStream())
            {
                report.SaveLayoutToXml(layout);
                layout.Position = 0;
                XtraReport copy = XtraReport.FromStream(layout, true);
                Assert.Equal(new[] { "Low flow", "High pressure" }, ((DataSet)copy.DataSource).Tables[copy.DataMember].Rows.Cast<DataRow>().Select(r => (string)r["Message"]));
                Assert.Equal("Pump1", copy.Parameters["Filter"].Value);
            }
        }
    }
}
