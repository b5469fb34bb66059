using DevExpress.AspNetCore.Reporting.WebDocumentViewer.Native.DataContracts;

namespace DevExpress.AspNetCore.Reporting.WebDocumentViewer {
    /// <summary>
    /// Sets the viewer's client callbacks; it writes into the events object it is given, the one
    /// the viewer builder serializes.
    /// </summary>
    public class WebDocumentViewerClientSideEventsBuilder {
        readonly WebDocumentViewerClientSideEvents events;
        internal WebDocumentViewerClientSideEventsBuilder(WebDocumentViewerClientSideEvents events) { this.events = events; }
    }
}
