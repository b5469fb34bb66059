/*
 * A records navigation controller that is deactivated from construction under its own Active key.
 */
using DevExpress.ExpressApp.SystemModule;

namespace DevExpress.ExpressApp.Spa.SystemModule {
    public class SpaRecordsNavigationController : RecordsNavigationController {
        public SpaRecordsNavigationController() {
            Active.SetItemValue("IsSupportedSpaApplication", false);
        }
    }
}
