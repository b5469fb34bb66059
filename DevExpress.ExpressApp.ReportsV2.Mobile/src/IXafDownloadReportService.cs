/*
 * Declares a WCF service contract with one operation, bound to HTTP GET through WebGet, that takes
 * a report key and an export format name and returns the exported report as a stream.
 */
using System.IO;
using System.Web;
using DevExpress.ExpressApp;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.Web.WebDocumentViewer;
using DevExpress.XtraPrinting;
using DevExpress.ExpressApp.DataService;
using System.ServiceModel;
using System.ServiceModel.Web;
using DevExpress.ExpressApp.Utils;
using DevExpress.Web;
using DevExpress.ExpressApp.Mobile;
using System.ServiceModel.Activation;
using DevExpress.Persistent.Base;

namespace DevExpress.ExpressApp.ReportsV2.Mobile {
    [ServiceContract]
    public interface IXafDownloadReportService {
        [OperationContract, WebGet]
        Stream DownloadReport(string reportKey, string format);
    }
}
