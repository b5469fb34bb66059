/*
 * Holds the Document Viewer options that the builder writes into and later reads back when it
 * builds the client model. Each nested settings object and the menu item list is created inline
 * behind a private setter. They are therefore non-null after construction, and callers change them
 * in place rather than replacing them.
 */
using DevExpress.AspNetCore.Reporting.Native;
using DevExpress.AspNetCore.Reporting.WebDocumentViewer.Native.DataContracts;
using DevExpress.XtraReports.Web.Native.ClientControls;
using DevExpress.XtraReports.Web.WebDocumentViewer.DataContracts;
using System.Collections.Generic;

namespace DevExpress.AspNetCore.Reporting.WebDocumentViewer.Native {
    public class WebDocumentViewerSettings : ClientControlSettingsBase {
        public bool AllowUrlWithJsContent { get; set; }
        public string HandlerUri { get; set; }
        public bool MobileMode { get; set; }
        public WebDocumentViewerClientSideEvents ClientSideEvents { get; private set; } = new WebDocumentViewerClientSideEvents();
        public MobileViewerSettings MobileSettings { get; private set; } = new MobileViewerSettings();
        public TabPanelSettings TabPanelSettings { get; private set; } = new TabPanelSettings();
        public List<ClientControlsMenuItemModel> MenuItems { get; private set; } = new List<ClientControlsMenuItemModel>();
        public RemoteSourceSettings RemoteSourceSettings { get; private set; } = new RemoteSourceSettings();
        public ProgressBarSettings ProgressBarSettings { get; private set; } = new ProgressBarSettings();

        public WebDocumentViewerSettings() {
            MobileMode = false;
            AllowUrlWithJsContent = false;
            // By default mobile mode is off and URLs with script content are not allowed. The
            // handler URI keeps this value until the builder's HandlerUri call overrides it.
            HandlerUri = "DXXRDV";
        }
    }
}
