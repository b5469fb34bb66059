/*
 * Subclasses DashboardLayoutItem; its static constructor only overrides the default style key for
 * this type.
 */
namespace DevExpress.DashboardWpf {
	using DevExpress.Mvvm.UI.Native;
	using System.Windows;
	using DevExpress.DashboardCommon;

	public class CardDashboardLayoutItem : DashboardLayoutItem {
		static CardDashboardLayoutItem() {
			DependencyPropertyRegistrator<CardDashboardLayoutItem>.New()
				.OverrideDefaultStyleKey();
		}
	}
}
