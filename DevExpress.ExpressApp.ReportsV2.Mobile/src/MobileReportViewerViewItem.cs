/*
 * Supplies the report viewer control for a mobile detail view, configured with the report key
 * property name and the URI of the request handler. Setup must run before the control is created,
 * because CreateControlCore reads the mobile application stored there.
 */
using System;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Mobile;
using DevExpress.XtraReports.Web.WebDocumentViewer;
using DevExpress.ExpressApp.DC;
using DevExpress.XtraReports.Web;

namespace DevExpress.ExpressApp.ReportsV2.Mobile {
    public class MobileReportViewerViewItem : ViewItem, IComplexViewItem {
        private MobileApplication application;
        public ReportViewer ReportViewer { get { return Control as ReportViewer; } }
        public override void Refresh() {
        }
        public MobileReportViewerViewItem(Type objectType, string id)
            : base(objectType, id) {
        }
        public void Setup(IObjectSpace objectSpace, XafApplication application) {
            // The cast throws InvalidCastException for any application that is not a
            // MobileApplication.
            this.application = (MobileApplication)application;
        }
        protected override object CreateControlCore() {
            ReportViewer control = new ReportViewer();
            control.AddStyle("height", "100%");
            control.AddStyle("width", "100%");
            Type type = ObjectTypeInfo.Type;
            // When the type or its type info is missing, ReportKeyPropertyName stays unset.
            if (type != null) {
                ITypeInfo typeInfo = XafTypesInfo.Instance.FindTypeInfo(type);
                if(typeInfo!=null) {
                    control.ReportKeyPropertyName = typeInfo.KeyMember.Name;                    
                }
            }
            ASPxWebDocumentViewer.StaticInitialize();
            // A WcfDataStoreManager routes viewer requests to "ReportsHandler"; any other data
            // store manager uses "DXXRDV".
            control.ReportHandlerUri = application.DataStoreManager is WcfDataStoreManager ?
                "ReportsHandler"
            : "DXXRDV";
            return control;
        }
    }
}
