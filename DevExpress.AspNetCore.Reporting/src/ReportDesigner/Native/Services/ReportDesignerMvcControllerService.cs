/*
 * Report Designer variant of the MVC controller service: all behaviour comes from
 * MvcControllerServiceBase, and this class only passes the designer request manager and
 * localization provider to the base constructor.
 */
using DevExpress.AspNetCore.Reporting.Native.Services;
using DevExpress.XtraReports.Web.Native.ClientControls.Services;
using DevExpress.XtraReports.Web.ReportDesigner.Native.Services;

namespace DevExpress.AspNetCore.Reporting.ReportDesigner.Native.Services {
    public class ReportDesignerMvcControllerService : MvcControllerServiceBase, IReportDesignerMvcControllerService {
        public ReportDesignerMvcControllerService(IReportDesignerRequestManager requestManager, IReportDesignerLocalizationInfoProvider localizationInfoProvider, IEncodingService encodingService)
            : base(requestManager, localizationInfoProvider, encodingService) {

        }
    }
}
