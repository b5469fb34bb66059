/*
 * Declares a layout item type with one inherited attached Style, RangeControlClientStyle, shared
 * by an instance property and static Get/Set.
 */
namespace DevExpress.DashboardWpf {
	using DevExpress.Mvvm.UI.Native;
	using System.Windows;
	using DevExpress.DashboardCommon;

	public class RangeDashboardLayoutItem : DashboardLayoutItem {
		public static readonly DependencyProperty RangeControlClientStyleProperty;
		/// <summary>
		/// Runs once before first use: it overrides the default style key, then registers the
		/// property with a null default and the Inherits option.
		/// </summary>
		static RangeDashboardLayoutItem() {
			DependencyPropertyRegistrator<RangeDashboardLayoutItem>.New()
				.OverrideDefaultStyleKey()
				.RegisterAttached((DependencyObject d) => GetRangeControlClientStyle(d), out RangeControlClientStyleProperty, null, FrameworkPropertyMetadataOptions.Inherits);
		}
		public Style RangeControlClientStyle {
			get { return (Style)GetValue(RangeControlClientStyleProperty); }
			set { SetValue(RangeControlClientStyleProperty, value); }
		}
		/// <summary>
		/// Works on any DependencyObject; a descendant of an item that set the style gets that
		/// Style back, and null if no ancestor set one.
		/// </summary>
		public static Style GetRangeControlClientStyle(DependencyObject dObj) {
			return (Style)dObj.GetValue(RangeControlClientStyleProperty);
		}
		public static void SetRangeControlClientStyle(DependencyObject dObj, Style value) {
			dObj.SetValue(RangeControlClientStyleProperty, value);
		}
	}
}
