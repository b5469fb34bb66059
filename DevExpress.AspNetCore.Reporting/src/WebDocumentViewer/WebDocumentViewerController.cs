/*
 * MVC endpoint for the document viewer at route DXXRDV: GET, POST and OPTIONS on that route all
 * reach Invoke, which defers to the base controller built on the injected
 * IWebDocumentViewerMvcControllerService.
 */
using System.Threading.Tasks;
using DevExpress.AspNetCore.Reporting.WebDocumentViewer.Native.Services;
using Microsoft.AspNetCore.Mvc;
using ControllerBase = DevExpress.AspNetCore.Reporting.Native.ControllerBase;

namespace DevExpress.AspNetCore.Reporting.WebDocumentViewer {
    [Route(DefaultUri)]
    public class WebDocumentViewerController : ControllerBase {
        public const string DefaultUri = "DXXRDV";

        public WebDocumentViewerController(IWebDocumentViewerMvcControllerService controllerService) : base(controllerService) { }
        [Route("")]
        [HttpPost, HttpGet, HttpOptions]
        public override Task<IActionResult> Invoke() {
            return base.Invoke();
        }
    }
}
