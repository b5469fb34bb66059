using System;
using System.IO;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;
using LandeVo;
using ReportManager.ComponentService;
using ReportSettings.Documents;
using Xunit;

namespace Engineering.Tests
{
    public class ReportContainerTests : IDisposable
    {
        readonly Project project = new Project();

        public ReportContainerTests()
        {
            XtraReport report = new XtraReport { Name = "Daily" };
            report.Parameters.Add(new Parameter { Name = "Shift", Type = typeof(int), Value = 1 });
            using (MemoryStream layout = new MemoryStream())
            {
                report.SaveLayoutToXml(layout);
                new ReportDocument { FullPath = ReportFile("Daily"), ReportDataXML = layout.ToArray() }.SaveToFile(false);
            }
            new ReportDocument { FullPath = ReportFile("Empty") }.SaveToFile(false);
            new ReportDocument { FullPath = ReportFile("Broken"), ReportDataXML = new byte[] { 1, 2, 3 } }.SaveToFile(false);
        }

        public void Dispose() => project.Dispose();

        string ReportFile(string name) => Path.Combine(project.Folder, "Reports", name + new ReportManagerComponent().DocumentExtension);

        [Fact]
        public void AParameterSetThroughTheContainerIsSavedWithTheReportAndReadBackAfterClosing()
        {
            using (ReportContainer reports = new ReportContainer(project.Document, project.Manager))
            {
                Assert.Equal(1, reports.GetParameterValue("Daily", "Shift"));
                Assert.Equal(ReportReturnCode.Ok, reports.SetParameterValue("Daily", "Shift", "3"));
                Assert.True(reports.GetReport("Daily").NeedsSave);
                reports.Save();
                Assert.False(reports.GetReport("Daily").NeedsSave);
            }

            using (ReportContainer reports = new ReportContainer(project.Document, project.Manager))
                Assert.Equal(3, reports.GetParameterValue("Daily", "Shift"));
        }

        [Theory]
        [InlineData("Weekly", "Shift", "3", ReportReturnCode.NoReport)]
        [InlineData("Empty", "Shift", "3", ReportReturnCode.NoData)]
        [InlineData("Broken", "Shift", "3", ReportReturnCode.ReportInvalid)]
        [InlineData("Daily", "Operator", "3", ReportReturnCode.NoParameter)]
        [InlineData("Daily", "Shift", "third", ReportReturnCode.DataConversionFail)]
        public void SettingAParameterFails(string report, string parameter, string value, ReportReturnCode expected)
        {
            using (ReportContainer reports = new ReportContainer(project.Document, project.Manager))
            {
                Assert.Equal(expected, reports.SetParameterValue(report, parameter, value));
                if (report == "Daily")
                    Assert.Equal(1, reports.GetParameterValue(report, "Shift"));
            }
        }
    }
}
