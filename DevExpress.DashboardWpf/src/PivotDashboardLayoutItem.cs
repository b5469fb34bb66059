namespace DevExpress.DashboardWpf {
	using DevExpress.Mvvm.UI.Native;
	using DevExpress.DashboardCommon;

	/// <summary>
	/// Subclasses DashboardLayoutItem; the static constructor only overrides the default style key
	/// here.
	/// </summary>
	public class PivotDashboardLayoutItem : DashboardLayoutItem {
		static PivotDashboardLayoutItem() {
			DependencyPropertyRegistrator<PivotDashboardLayoutItem>.New()
				.OverrideDefaultStyleKey();
		}
	}
}
