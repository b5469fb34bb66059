/*
 * A logon controller whose Cancel action is deactivated from construction under its own Active
 * key.
 */
using DevExpress.ExpressApp.SystemModule;

namespace DevExpress.ExpressApp.Spa.SystemModule {
    public class SpaLogonController : LogonController {
        public SpaLogonController() {
            CancelAction.Active.SetItemValue("SPA application logon", false);
        }
    }
}
