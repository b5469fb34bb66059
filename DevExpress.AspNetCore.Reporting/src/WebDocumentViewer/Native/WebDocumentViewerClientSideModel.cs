/*
 * Extends the viewer model with an optional set of client callbacks. The JS content generator
 * writes these out under "callbacks".
 */
using DevExpress.XtraReports.Web.WebDocumentViewer;
using DevExpress.AspNetCore.Reporting.WebDocumentViewer.Native.DataContracts;

namespace DevExpress.AspNetCore.Reporting.WebDocumentViewer.Native {
    public class WebDocumentViewerClientSideModel : WebDocumentViewerModel {
        public WebDocumentViewerClientSideEvents ClientSideEvents { get; set; }
        public WebDocumentViewerClientSideModel(WebDocumentViewerModel model) : base(model) {}
    }
}
