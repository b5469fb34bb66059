/*
 * A filter controller whose action gets no tool tip, because GetToolTip returns null.
 */
using DevExpress.ExpressApp.SystemModule;

namespace DevExpress.ExpressApp.Spa.SystemModule {
    public class SpaFilterController : FilterController {
        protected override string GetToolTip() {
            return null;
        }
    }
}
