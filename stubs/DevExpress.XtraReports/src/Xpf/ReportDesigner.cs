// Stand-in for DevExpress' WPF report designer: only its report serializer is called, which
// saves a report as the stand-in's layout (see XtraReport.SaveLayoutToXml).
using System.IO;
using DevExpress.XtraReports.UI;

namespace DevExpress.Xpf.Reports.UserDesigner
{
    public interface IReportSerializer
    {
        void Save(Stream stream, XtraReport report);
    }

    public class ReportDesigner
    {
        public IReportSerializer ReportSerializer { get; } = new LayoutSerializer();

        private sealed class LayoutSerializer : IReportSerializer
        {
            public void Save(Stream stream, XtraReport report) => report.SaveLayoutToXml(stream);
        }
    }
}
