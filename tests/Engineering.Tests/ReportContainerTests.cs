using System;
using System.Configuration;
using LandeVo;
using Xunit;

namespace Engineering.Tests
{
    public class ReportContainerTests : IDisposable
    {
        readonly Project project = new Project();

        public void Dispose() => project.Dispose();

        /// <summary>
        /// The container finds a report by name through the report manager's GetUriFromName, which
        /// reads the report file type (Settings.Default.DefaultFileExt) under a hidden key that no
        /// setting has: changing a report parameter stops there, before any report is read.
        /// </summary>
        [Fact]
        public void ChangingAReportParameterStopsAtTheFileTypeSettingReadUnderAHiddenKey()
        {
            using (ReportContainer reports = new ReportContainer(project.Document, project.Manager))
                Assert.Throws<SettingsPropertyNotFoundException>(() => reports.SetParameterValue("Daily", "Shift", "3"));
        }
    }
}
