/*
 * Exposes the report designer's server endpoints under the fixed route "DXXRD". All request
 * handling goes to the injected designer controller service through the shared base controller.
 */
using Microsoft.AspNetCore.Mvc;
using DevExpress.AspNetCore.Reporting.ReportDesigner.Native.Services;

namespace DevExpress.AspNetCore.Reporting.ReportDesigner {
    [Route(ReportDesignerController.DefaultUri)]
    public class ReportDesignerController : DevExpress.AspNetCore.Reporting.Native.ControllerBase {
        public const string DefaultUri = "DXXRD";
        public ReportDesignerController(IReportDesignerMvcControllerService controllerService) : base(controllerService) { }
    }
}
