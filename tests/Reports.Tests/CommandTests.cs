using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using DevExpress.XtraReports.UI;
using DocumentManager.ComponentService;
using log4net.Core;
using Opc.Ua;
using OPCUAViewModel;
using ReportCommandExecution;
using ReportManager.Properties;
using ReportParameters;
using ReportSettings.Documents;
using UFUAHistorianModel;
using Xunit;
using ReportParameter = DevExpress.XtraReports.Parameters.Parameter;
using Platform.Tests.OpcUa;

namespace Reports.Tests
{
    /// <summary>Report commands of a project: save a report of historical data to a file, mail it.</summary>
    public class CommandTests : IDisposable
    {
        private static readonly DateTime Now = DateTime.Now;
        private readonly ReportProject project = new ReportProject();

        public void Dispose()
        {
            project.Dispose();
        }

        /// <summary>A command parameter's key: the report manager's hidden text of that number.</summary>
        private static string Key(int id) => StringTable.StringLookup.GetString(id);

        /// <summary>
        /// A report of the historian's values (its data member names that default source), with a
        /// parameter bound to a tag of the server, saved in the project's Reports folder; three
        /// values recorded, one of them before the report's time span.
        /// </summary>
        private ReportDocument HistorianReport(TestServer server, string application)
        {
            project.Store(project.LanroTix.GetHistorianDefaultConnection(project.Project), unitOfWork =>
            {
                new UFUAAuditDataItem(unitOfWork) { Name = "Line1.Speed", RecordDateTimeUtc = Now.AddHours(-3).ToUniversalTime(), Value = "9.5", Status = "Good" };
                new UFUAAuditDataItem(unitOfWork) { Name = "Line1.Speed", RecordDateTimeUtc = Now.AddMinutes(-30).ToUniversalTime(), Value = "12.5", Status = "Good" };
                new UFUAAuditDataItem(unitOfWork) { Name = "Line1.Speed", RecordDateTimeUtc = Now.AddMinutes(-10).ToUniversalTime(), Value = "13.25", Status = "Good" };
            });
            XtraReport layout = new XtraReport { Name = "Speed", DataMember = "Historian" };
            layout.Parameters.Add(new ReportParameter { Name = "StartDate", Type = typeof(DateTime) });
            layout.Parameters.Add(new ReportParameter { Name = "Level", Type = typeof(int) });
            // The uri is made here: the manager's GetUriFromName stops at its file-type setting.
            Uri uri = new Uri(Path.Combine(project.Folder, "Reports", "Speed.report"));
            ReportDocument document = (ReportDocument)project.Reports.GetDocument(project.Project, uri, true);
            using (MemoryStream stream = new MemoryStream())
            {
                layout.SaveLayoutToXml(stream);
                document.ReportDataXML = stream.ToArray();
            }
            document.Parameters.Add(new Parameter { Name = "Level", Type = ParameterType.Integer, TagRef = ParameterTests.Tag(server, application, VariableIds.Server_ServiceLevel) });
            Assert.True(document.SaveToFile(true));
            return (ReportDocument)project.Reports.GetDocument(project.Project, uri, false);
        }

        private static List<Parameter> Span() => new List<Parameter> { new Parameter { Name = "StartDate", Type = ParameterType.DateTime, Value = Now.AddHours(-1) } };

        /// <summary>
        /// The manager reads its report file type (Settings.Default.DefaultFileExt) under a hidden
        /// key, which no setting has: a report command that a project runs stops there, before
        /// the report licence is checked. The tests below start behind it, at the executor.
        /// </summary>
        [Fact]
        public void AProjectsReportCommandStopsAtTheFileTypeSettingReadUnderAHiddenKey()
        {
            string folder = Path.Combine(project.Folder, "Out");
            Assert.Throws<SettingsPropertyNotFoundException>(() => project.Reports.Execute(new Uri("Reports/Speed.report", UriKind.Relative), project.Project, ExecutionMode.Interactive, new Dictionary<string, object>
            {
                [Key(24)] = folder, [Key(40)] = "Speed.pdf", [Key(80)] = ReportCommandType.SaveToFile
            }));
            Assert.False(Directory.Exists(folder));
            Assert.Empty(ReportProject.Logged(Level.Warn));
        }

        [Theory]
        [InlineData(ExportFileType.Pdf, "Speed.pdf")]
        [InlineData(ExportFileType.Html, "Speed.html")]
        [InlineData(ExportFileType.Csv, "Speed.csv")]
        public void AReportOfHistoricalDataIsSavedToAFile(ExportFileType type, string fileName)
        {
            string application = "ReportApp" + type;
            using (TestServer server = new TestServer(application))
            {
                server.ServiceLevel = 170;
                ReportDocument document = HistorianReport(server, application);
                string folder = Path.Combine(project.Folder, "Out", "Reports");

                new ReportCommandExecutor(project.Reports, document).ExecuteCommand(project.Project, ExecutionMode.Interactive, new Dictionary<string, object>
                {
                    [Key(24)] = folder, [Key(40)] = fileName, [Key(60)] = type, [Key(80)] = ReportCommandType.SaveToFile, [Key(106)] = Span()
                }, "Speed");

                Assert.Empty(ReportProject.Logged(Level.Error));
                string[] rows =
                {
                    string.Join(",", Now.AddMinutes(-30).ToString(CultureInfo.CurrentCulture), "Line1.Speed", "12.5", "Good"),
                    string.Join(",", Now.AddMinutes(-10).ToString(CultureInfo.CurrentCulture), "Line1.Speed", "13.25", "Good")
                };
                string path = Path.Combine(folder, fileName);
                string text = File.ReadAllText(path);
                switch (type)
                {
                    case ExportFileType.Csv:
                        Assert.Equal(new[] { "Time,Name,Value,Status" }.Concat(rows), File.ReadAllLines(path));
                        break;
                    case ExportFileType.Html:
                        Assert.Contains("<p>Level: 170</p>", text);
                        Assert.Equal(new[] { "<tr><th>Time</th><th>Name</th><th>Value</th><th>Status</th></tr>" }.Concat(rows.Select(r => "<tr>" + string.Concat(r.Split(',').Select(v => "<td>" + v + "</td>")) + "</tr>")),
                            text.Split('\n').Where(l => l.StartsWith("<tr>")));
                        break;
                    case ExportFileType.Pdf:
                        Assert.StartsWith("%PDF-1.4", text);
                        Assert.EndsWith("%%EOF\n", text);
                        // The cross-reference table is where startxref says.
                        int xref = int.Parse(Regex.Match(text, @"startxref\n(\d+)").Groups[1].Value);
                        Assert.Equal("xref", text.Substring(xref, 4));
                        Assert.Contains("(Level: 170) Tj", text);
                        Assert.Contains("13.25", text);
                        Assert.DoesNotContain("9.5 ", text);
                        break;
                }
                RealTimeConnectionManagerViewModel.Find(document.SessionString, "127.0.0.1", application, server.Url).Dispose();
            }
        }

        [Theory]
        [InlineData(7, "reports470@localhost", "operator470@localhost")]
        [InlineData(6, "reports470@localhost", "operator470@localhost")]
        [InlineData(7, "reports@localhost", "operator@localhost")]
        public void AReportCommandToMailAReport(int settingsCount, string from, string recipient)
        {
            TcpListener smtp = new TcpListener(IPAddress.Loopback, 0);
            smtp.Start();
            try
            {
                string port = ((IPEndPoint)smtp.LocalEndpoint).Port.ToString(CultureInfo.InvariantCulture);
                List<string> settings = new List<string> { from, "127.0.0.1", port, "false", "false", "", "" }.Take(settingsCount).ToList();
                ReportDocument document = new ReportDocument { FullPath = Path.Combine(project.Folder, "Reports", "Empty.report"), Parent = project.Project };

                new ReportCommandExecutor(project.Reports, document).ExecuteCommand(project.Project, ExecutionMode.Interactive, new Dictionary<string, object>
                {
                    [Key(40)] = "Empty.pdf", [Key(60)] = ExportFileType.Pdf, [Key(80)] = ReportCommandType.SendByEmail,
                    [Key(180)] = settings, [Key(208)] = new Dictionary<string, string> { ["Operator"] = recipient },
                    [Key(230)] = from, [Key(242)] = "Reports", [Key(264)] = "Report", [Key(290)] = "See the attachment."
                }, "Empty");

                LoggingEvent error = ReportProject.Logged(Level.Error).Last();
                if (settingsCount != 7 || !from.Contains("470"))
                {
                    // Settings that are not the seven the command reads, or addresses that fail the
                    // code's (hidden) address pattern: the command is refused before any mail.
                    Assert.Equal(string.Format(Resources.MissingParameterExecutingReportCommand, ReportCommandType.SendByEmail), error.RenderedMessage);
                }
                else
                {
                    // The report is exported, then the attachment's media type is the code's hidden
                    // text (its number, with the stand-in table): the command stops there with its
                    // sending error, before the SMTP client is made.
                    Assert.Equal(string.Format(Resources.ReportDataSendingError, "The specified media type is invalid."), error.RenderedMessage);
                    Assert.IsType<FormatException>(error.ExceptionObject);
                }
                Assert.False(smtp.Pending());
            }
            finally
            {
                smtp.Stop();
            }
        }
    }
}
