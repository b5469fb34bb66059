/*
 * Declares a layout item type with one inherited attached Style, GridViewStyle, reachable through
 * an instance property or static Get/Set.
 */
namespace DevExpress.DashboardWpf {
	using DevExpress.Mvvm.UI.Native;
	using System.Windows;
	using DevExpress.DashboardCommon;

	public class GridDashboardLayoutItem : DashboardLayoutItem {
		public static readonly DependencyProperty GridViewStyleProperty;
		/// <summary>
		/// Runs once before first use of the type: it overrides the default style key, then
		/// registers the property with a null default and the Inherits option, so a value set here
		/// reaches descendant elements.
		/// </summary>
		static GridDashboardLayoutItem() {
			DependencyPropertyRegistrator<GridDashboardLayoutItem>.New()
				.OverrideDefaultStyleKey()
				.RegisterAttached((DependencyObject d) => GetGridViewStyle(d), out GridViewStyleProperty, null, FrameworkPropertyMetadataOptions.Inherits);
		}
		public Style GridViewStyle {
			get { return (Style)GetValue(GridViewStyleProperty); }
			set { SetValue(GridViewStyleProperty, value); }
		}
		public static Style GetGridViewStyle(DependencyObject dObj) {
			return (Style)dObj.GetValue(GridViewStyleProperty);
		}
		public static void SetGridViewStyle(DependencyObject dObj, Style value) {
			dObj.SetValue(GridViewStyleProperty, value);
		}
	}
}
