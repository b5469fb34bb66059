using System.IO;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.Web.Extensions;

namespace WebNExTHMI.PlatformComponents.ReportHelpers
{
    /// <summary>
    /// Where the report viewer reads report layouts: a report's url is the JSON options of
    /// PlatformComponents.CreateReportDocument (the report document or the alarm report, its
    /// parameters and period), and the layout is that report as built from the project. Reports are
    /// not saved from the web.
    /// </summary>
    public class CustomReportStorageWebExtension : ReportStorageWebExtension
    {
        public override bool IsValidUrl(string url)
        {
            return !string.IsNullOrEmpty(url);
        }

        public override byte[] GetData(string url)
        {
            using (XtraReport report = PlatformComponents.CreateReportDocument(url))
            using (MemoryStream stream = new MemoryStream())
            {
                report.SaveLayoutToXml(stream);
                return stream.ToArray();
            }
        }
    }
}
