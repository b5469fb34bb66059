using System;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Web.Configuration;
using System.Web.Routing;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DataService;
using DevExpress.ExpressApp.Mobile;
using DevExpress.ExpressApp.Mobile.Services;
using DevExpress.ExpressApp.ReportsV2;
using DevExpress.ExpressApp.ReportsV2.Mobile;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Base;
using DevExpress.Web;
using DevExpress.Web.Internal;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.Web.WebDocumentViewer;

namespace DevExpress.ExpressApp.ReportsV2.Mobile {
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class XafDownloadReportService<T> : IXafDownloadReportService where T : MobileApplication {
        /// <summary>
        /// Creates a saved report and returns it as a byte stream.
        /// </summary>
        /// <param name="reportKey">The identifier with which the report is saved to a storage.</param>
        /// <param name="format">The format by which the report's ReportExportFormat type will be saved.</param>
        /// <returns>A stream that represents the created report.</returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public Stream DownloadReport(string reportKey, string format) {
            // The application is disposed when the request ends, so the returned stream must not
            // depend on it; the report is fully exported into memory before this block exits.
            using(T application = XafDataService<T>.CreateApplication()) {
                // Authentication runs only when the application has security configured; without
                // it any caller can download any report.
                if(application.Security != null) {
                    var mobileService = new MobileDataService<T>(application);
                    mobileService.AuthenticateDataRequest();
                }
                try {
                    // The format must match an ExportTarget member name such as "Pdf"; an unknown
                    // name throws and is reported to the caller as a server error.
                    ExportTarget exportFormat = (ExportTarget)Enum.Parse(typeof(ExportTarget), format);
                    string exportName;
                    Stream stream = CreateAndExportReport(reportKey, exportFormat, application, out exportName);
                    string extension = ExportTargetHelper.GetDefaultExtension(exportFormat);
                    // The file name is the report's display name plus the default extension of the
                    // format, e.g. "Sales" and Pdf give "Sales.pdf".
                    SettingsResponseHeaders(extension, exportName + "." + extension);
                    // Exporting leaves the position at the end of the written data; without the
                    // rewind the response body would be empty.
                    stream.Position = 0;
                    return stream;
                }
                catch(Exception e) {
                    // Every failure, including a bad format or a missing report, becomes HTTP 500
                    // carrying the exception message.
                    string s = "Cannot export report due to the following error: " + e.Message;
                    Tracing.Tracer.LogError(s);
                    throw new WebFaultException<string>(s, HttpStatusCode.InternalServerError);
                }
            }
        }

        static void SettingsResponseHeaders(string extension, string fileName) {
            string contentType = HttpUtils.GetContentType(extension);
            WebOperationContext.Current.OutgoingResponse.ContentType = contentType;
            // The display name is put between quotes unchanged, so a quote character in it ends
            // the file name early.
            WebOperationContext.Current.OutgoingResponse.Headers.Add("content-disposition", string.Format("attachment; filename=\"{0}\"", fileName));
        }

        /// <summary>
        /// Creates a report according to its key and returns it as a system stream.
        /// </summary>
        /// <param name="reportKey">The identifier with which the report is saved to a storage.</param>
        /// <param name="exportFormat">The format by which the report's ReportExportFormat type will be saved.</param>
        /// <param name="application">The application with which to import the report.</param>
        /// <param name="displayName">THis parameter is used to set the name of the exported file.</param>
        /// <returns>A stream that represents the created report.</returns>
        public Stream CreateAndExportReport(string reportKey, ExportTarget exportFormat, T application, out string displayName) {
            // Unlike the resolver, this path does not check for a missing reports module before
            // using it.
            ReportsModuleV2 reportModule = ReportsModuleV2.FindReportsModule(application.Modules);
            Type type = reportModule.ReportDataType;
            using(var objectSpace = application.CreateObjectSpace(type)) {
                object key = objectSpace.GetObjectKey(type, reportKey);
                // A key that matches no report gives null here, which fails later when the report
                // is loaded or its name is read.
                IReportDataV2 reportData = objectSpace.GetObjectByKey(type, key) as IReportDataV2;
                var report = ReportDataProvider.ReportsStorage.LoadReport(reportData);
                var dataSourceHelper = new MobileReportsDataSourceHelper(application);
                // Data sources must be prepared before export, or the report is exported without
                // its data.
                dataSourceHelper.SetupBeforePrint(report);
                Stream stream = ExportReport(report, exportFormat);
                // The report is disposed only after export has copied its content into the stream.
                report.Dispose();
                displayName = reportData.DisplayName;
                return stream;
            }
        }

        /// <summary>
        /// Exports the report with the specified media format.
        /// </summary>
        /// <param name="report">The report that should be exported.</param>
        /// <param name="format">The format by which the report will be exported..</param>
        /// <returns>A byte stream that represents the exported report.</returns>
        public Stream ExportReport(DevExpress.XtraReports.UI.XtraReport report, ExportTarget format) {
            // The stream is left open and at its end position; callers rewind it before reading.
            Stream stream = new MemoryStream();
            // An ExportTarget without a case here returns an empty stream instead of failing.
            switch(format) {
                case ExportTarget.Mht:
                    report.ExportToMht(stream); break;
                case ExportTarget.Rtf:
                    report.ExportToRtf(stream); break;
                case ExportTarget.Pdf:
                    report.ExportToPdf(stream); break;
                case ExportTarget.Xls:
                    report.ExportToXls(stream); break;
                case ExportTarget.Csv:
                    report.ExportToCsv(stream); break;
                case ExportTarget.Html:
                    report.ExportToHtml(stream); break;
                case ExportTarget.Xlsx:
                    report.ExportToXlsx(stream); break;
                case ExportTarget.Image:
                    report.ExportToImage(stream); break;
                case ExportTarget.Text:
                    report.ExportToText(stream); break;
                case ExportTarget.Docx:
                    report.ExportToDocx(stream); break;
            }
            return stream;
        }

    }
}
