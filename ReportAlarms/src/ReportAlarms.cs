using System;
using System.IO;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;
using DocumentManager.ComponentService;
using ReportSettings.Documents;

namespace ReportAlarms
{
    /// <summary>
    /// An alarm report of the event log: a report built in code, titled by its kind, whose
    /// parameters (ParameterNames) are the time span, the period it was chosen by and a filter.
    /// The report service fills its rows from the event log.
    /// </summary>
    public class ReportAlarms
    {
        private readonly AlarmReportType reportType;
        private readonly IDocument parent;

        public ReportAlarms(AlarmReportType reportType, IDocument parent)
        {
            this.reportType = reportType;
            this.parent = parent;
        }

        /// <summary>A new report document holding the report's layout, under the given parent.</summary>
        public ReportDocument GetReportDocument()
        {
            XtraReport report = new XtraReport { Name = reportType.ToString(), DisplayName = reportType.ToString() };
            report.Parameters.Add(new Parameter { Name = ParameterNames.StartDate, Type = typeof(DateTime) });
            report.Parameters.Add(new Parameter { Name = ParameterNames.EndDate, Type = typeof(DateTime) });
            report.Parameters.Add(new Parameter { Name = ParameterNames.Period, Type = typeof(int) });
            report.Parameters.Add(new Parameter { Name = ParameterNames.Filter, Type = typeof(string) });
            using (MemoryStream layout = new MemoryStream())
            {
                report.SaveLayoutToXml(layout);
                return new ReportDocument { FullPath = reportType.ToString(), Parent = parent, ReportDataXML = layout.ToArray() };
            }
        }
    }
}
