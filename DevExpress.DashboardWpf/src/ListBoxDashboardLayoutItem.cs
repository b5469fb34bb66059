/*
 * Subclass of DashboardLayoutItem whose static constructor only redirects the default style key,
 * so a theme style keyed to this type applies to it.
 */
using DevExpress.Mvvm.UI.Native;

namespace DevExpress.DashboardWpf {
    public class ListBoxDashboardLayoutItem : DashboardLayoutItem {
        static ListBoxDashboardLayoutItem() {
            DependencyPropertyRegistrator<ListBoxDashboardLayoutItem>.New()
                .OverrideDefaultStyleKey();
        }
    }
}
