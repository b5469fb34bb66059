/*
 * Subclasses DashboardLayoutItem; its static constructor only overrides the default style key for
 * this type.
 */
namespace DevExpress.DashboardWpf {
	using DevExpress.Mvvm.UI.Native;
	using DevExpress.DashboardCommon;

	public class BoundImageDashboardLayoutItem : DashboardLayoutItem {
		static BoundImageDashboardLayoutItem() {
			DependencyPropertyRegistrator<BoundImageDashboardLayoutItem>.New()
				.OverrideDefaultStyleKey();
		}
	}
}
