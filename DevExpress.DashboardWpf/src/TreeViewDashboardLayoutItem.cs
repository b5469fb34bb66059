/*
 * Declares a layout item type with one inherited attached Style, TreeListViewStyle, shared by an
 * instance property and static Get/Set.
 */
namespace DevExpress.DashboardWpf {
	using DevExpress.Mvvm.UI.Native;
	using System.Windows;
	using DevExpress.DashboardCommon;

	public class TreeViewDashboardLayoutItem : DashboardLayoutItem {
		public static readonly DependencyProperty TreeListViewStyleProperty;
		/// <summary>
		/// Runs once before first use: it overrides the default style key, then registers the
		/// property with a null default and the Inherits option.
		/// </summary>
		static TreeViewDashboardLayoutItem() {
			DependencyPropertyRegistrator<TreeViewDashboardLayoutItem>.New()
				.OverrideDefaultStyleKey()
				.RegisterAttached((DependencyObject d) => GetTreeListViewStyle(d), out TreeListViewStyleProperty, null, FrameworkPropertyMetadataOptions.Inherits);
		}
		public Style TreeListViewStyle {
			get { return (Style)GetValue(TreeListViewStyleProperty); }
			set { SetValue(TreeListViewStyleProperty, value); }
		}
		/// <summary>
		/// Returns the value set on the object or inherited from its nearest ancestor that set one,
		/// otherwise null.
		/// </summary>
		public static Style GetTreeListViewStyle(DependencyObject dObj) {
			return (Style)dObj.GetValue(TreeListViewStyleProperty);
		}
		public static void SetTreeListViewStyle(DependencyObject dObj, Style value) {
			dObj.SetValue(TreeListViewStyleProperty, value);
		}
	}
}
