/*
 * Holds the configuration a Report Designer client control is rendered from, adding data sources,
 * subreports, menu items, client-side events, wizard options and handler routes to the shared
 * control settings.
 */
using System.Collections.Generic;
using DevExpress.AspNetCore.Reporting.Native;
using DevExpress.AspNetCore.Reporting.ReportDesigner.Native.DataContracts;
using DevExpress.XtraReports.Web.Native.ClientControls;
using DevExpress.XtraReports.Web.ReportDesigner.DataContracts;

namespace DevExpress.AspNetCore.Reporting.ReportDesigner.Native {
    using System.Collections.Generic;

    public class ReportDesignerSettings : ClientControlSettingsBase {
        /// <summary>
        /// Collections and nested settings objects have private setters, so callers fill the
        /// instances created in the constructor rather than replacing them.
        /// </summary>
        public Dictionary<string, object> DataSources { get; private set; }
        public ReportDesignerClientSideEvents ClientSideEvents { get; private set; }
        public List<ClientControlsMenuItemModel> MenuItems { get; private set; }
        public Dictionary<string, string> Subreports { get; private set; }
        public bool AllowMDI { get; set; }
        public WizardSettings WizardSettings { get; private set; }
        /// <summary>
        /// The three handler URIs can be changed only from inside this assembly.
        /// </summary>
        public string ReportDesignerHandlerUri { get; internal set; }
        public string ReportPreviewHandlerUri { get; internal set; }
        public string QueryBuilderHandlerUri { get; internal set; }

        public ReportDesignerSettings()
        {
            // MDI stays on unless a caller turns it off.
            AllowMDI = true;
            DataSources = new Dictionary<string, object>();
            Subreports = new Dictionary<string, string>();
            MenuItems = new List<ClientControlsMenuItemModel>();
            ClientSideEvents = new ReportDesignerClientSideEvents();
            WizardSettings = new WizardSettings();
            // These defaults match the handler names ReportDesignerJSContentGenerator passes to
            // its base class.
            ReportDesignerHandlerUri = "DXXRD";
            ReportPreviewHandlerUri = "DXXRDV";
            QueryBuilderHandlerUri = "DXXQB";
        }
    }
}
