/*
 * Subclasses DashboardLayoutItem; the static constructor only overrides the default style key
 * here.
 */
namespace DevExpress.DashboardWpf {
	using DevExpress.Mvvm.UI.Native;
	using DevExpress.DashboardCommon;

	public class GaugeDashboardLayoutItem : DashboardLayoutItem {
		static GaugeDashboardLayoutItem() {
			DependencyPropertyRegistrator<GaugeDashboardLayoutItem>.New()
				.OverrideDefaultStyleKey();
		}
	}
}
