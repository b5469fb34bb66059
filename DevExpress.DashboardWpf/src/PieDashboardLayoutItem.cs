/*
 * Declares a layout item type with one inherited attached Style, ChartStyle, reachable through an
 * instance property or static Get/Set.
 */
namespace DevExpress.DashboardWpf {
	using DevExpress.Mvvm.UI.Native;
	using System.Windows;
	using DevExpress.DashboardCommon;

	public class PieDashboardLayoutItem : DashboardLayoutItem {
		public static readonly DependencyProperty ChartStyleProperty;
		/// <summary>
		/// Runs once before first use: it overrides the default style key, then registers
		/// ChartStyle with a null default and the Inherits option, so descendants read the item's
		/// value.
		/// </summary>
		static PieDashboardLayoutItem() {
			DependencyPropertyRegistrator<PieDashboardLayoutItem>.New()
				.OverrideDefaultStyleKey()
				.RegisterAttached((DependencyObject d) => GetChartStyle(d), out ChartStyleProperty, null, FrameworkPropertyMetadataOptions.Inherits);
		}
		public Style ChartStyle {
			get { return (Style)GetValue(ChartStyleProperty); }
			set { SetValue(ChartStyleProperty, value); }
		}
		public static Style GetChartStyle(DependencyObject dObj) {
			return (Style)dObj.GetValue(ChartStyleProperty);
		}
		public static void SetChartStyle(DependencyObject dObj, Style value) {
			dObj.SetValue(ChartStyleProperty, value);
		}
	}
}
