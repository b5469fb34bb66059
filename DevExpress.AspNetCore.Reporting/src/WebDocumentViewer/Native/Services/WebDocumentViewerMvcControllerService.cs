/*
 * Adds no members of its own and passes its request manager, localization provider and encoding
 * service unchanged to MvcControllerServiceBase. The base class therefore supplies every member
 * the interface requires.
 */
using DevExpress.AspNetCore.Reporting.Native.Services;
using DevExpress.XtraReports.Web.Native.ClientControls.Services;
using DevExpress.XtraReports.Web.WebDocumentViewer.Native.Services;

namespace DevExpress.AspNetCore.Reporting.WebDocumentViewer.Native.Services {
    public class WebDocumentViewerMvcControllerService : MvcControllerServiceBase, IWebDocumentViewerMvcControllerService {
        public WebDocumentViewerMvcControllerService(IWebDocumentViewerRequestManager requestManager, IWebDocumentViewerLocalizationInfoProvider localizationInfoProvider, IEncodingService encodingService)
            : base(requestManager, localizationInfoProvider, encodingService) { }
    }
}
