/*
 * Resolves reports through a report storage web extension via the base resolver, and returns null
 * when a report URL matches nothing.
 */
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.Web.Extensions;
using DevExpress.XtraReports.Web.WebDocumentViewer.Native.Services;

namespace DevExpress.AspNetCore.Reporting.Native.Services {
    public class WebDocumentViewerReportStorageExtensionReportResolver : DevExpress.XtraReports.Web.WebDocumentViewer.Native.Services.WebDocumentViewerReportStorageExtensionReportResolver {
        public WebDocumentViewerReportStorageExtensionReportResolver(ReportStorageWebExtension reportStorageWebExtension)
            : base(reportStorageWebExtension) {
        }

        /// <summary>
        /// Callers must treat null as the report not being found.
        /// </summary>
        protected override XtraReport ReportNotFound(string reportUrl) {
            return null;
        }
    }
}
