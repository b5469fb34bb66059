/*
 * Subclasses DashboardLayoutItem; the static constructor only overrides the default style key for
 * this type.
 */
namespace DevExpress.DashboardWpf {
	using DevExpress.Mvvm.UI.Native;
	using DevExpress.DashboardCommon;

	public class ComboBoxDashboardLayoutItem : DashboardLayoutItem {
		static ComboBoxDashboardLayoutItem() {
			DependencyPropertyRegistrator<ComboBoxDashboardLayoutItem>.New()
				.OverrideDefaultStyleKey();
		}
	}
}
