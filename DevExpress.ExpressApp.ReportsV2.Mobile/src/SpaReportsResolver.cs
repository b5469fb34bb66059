/*
 * Resolves reports for the document viewer through an application built by an injected factory,
 * replacing the base class's own application creation and authentication.
 */
using System.Web;
using DevExpress.ExpressApp;
using DevExpress.XtraReports.UI;

namespace DevExpress.ExpressApp.ReportsV2.Mobile {
    public class SpaReportsResolver : XafReportsResolver<XafApplication> {
        IXafApplicationFactory xafApplicationFactory;
        protected override XafApplication CreateApplication() {
            // The base hook is synchronous, so this blocks until the asynchronous creation
            // completes.
            return xafApplicationFactory.CreateSecuredApplicationAsync().Result;
        }
        public SpaReportsResolver(IXafApplicationFactory xafApplicationFactory ) {
            this.xafApplicationFactory = xafApplicationFactory;
        }
    }
}
