/*
 * Declares a layout item type that carries four Style values, for diagram, legend, X axis and
 * secondary Y axis, as inherited attached properties. The static constructor registers all four
 * once for the type. The instance properties and the static Get/Set pairs read and write the same
 * four property slots. A style set on the item is therefore also visible to descendant elements
 * through the static getters.
 */
namespace DevExpress.DashboardWpf {
	using DevExpress.Mvvm.UI.Native;
	using System.Windows;
	using DevExpress.DashboardCommon;

	public class ChartDashboardLayoutItem : DashboardLayoutItem {
		public static readonly DependencyProperty DiagramStyleProperty;
		public static readonly DependencyProperty LegendStyleProperty;
		public static readonly DependencyProperty AxisXStyleProperty;
		public static readonly DependencyProperty SecondaryAxisYStyleProperty;
		/// <summary>
		/// C# runs this once, before the type is first used, so the four readonly fields are filled
		/// through the out arguments before any getter or setter touches them. Each property gets a
		/// null default and the Inherits option, and the chain ends by overriding the default style
		/// key for this type.
		/// </summary>
		static ChartDashboardLayoutItem() {
			DependencyPropertyRegistrator<ChartDashboardLayoutItem>.New()
				.RegisterAttached((DependencyObject d) => GetDiagramStyle(d), out DiagramStyleProperty, null, FrameworkPropertyMetadataOptions.Inherits)
				.RegisterAttached((DependencyObject d) => GetLegendStyle(d), out LegendStyleProperty, null, FrameworkPropertyMetadataOptions.Inherits)
				.RegisterAttached((DependencyObject d) => GetAxisXStyle(d), out AxisXStyleProperty, null, FrameworkPropertyMetadataOptions.Inherits)
				.RegisterAttached((DependencyObject d) => GetSecondaryAxisYStyle(d), out SecondaryAxisYStyleProperty, null, FrameworkPropertyMetadataOptions.Inherits)
				.OverrideDefaultStyleKey();
		}
		/// <summary>
		/// Uses the same slot as GetDiagramStyle and SetDiagramStyle. Setting DiagramStyle on the
		/// item makes GetDiagramStyle(child) return that Style for any descendant element that has
		/// no closer value of its own.
		/// </summary>
		public Style DiagramStyle {
			get { return (Style)GetValue(DiagramStyleProperty); }
			set { SetValue(DiagramStyleProperty, value); }
		}
		/// <summary>
		/// Takes any DependencyObject, because the property is attached; returns null when nothing
		/// is set on the object or inherited from an ancestor.
		/// </summary>
		public static Style GetDiagramStyle(DependencyObject dObj) {
			return (Style)dObj.GetValue(DiagramStyleProperty);
		}
		public static void SetDiagramStyle(DependencyObject dObj, Style value) {
			dObj.SetValue(DiagramStyleProperty, value);
		}
		public Style LegendStyle {
			get { return (Style)GetValue(LegendStyleProperty); }
			set { SetValue(LegendStyleProperty, value); }
		}
		public static Style GetLegendStyle(DependencyObject dObj) {
			return (Style)dObj.GetValue(LegendStyleProperty);
		}
		public static void SetLegendStyle(DependencyObject dObj, Style value) {
			dObj.SetValue(LegendStyleProperty, value);
		}
		public Style AxisXStyle {
			get { return (Style)GetValue(AxisXStyleProperty); }
			set { SetValue(AxisXStyleProperty, value); }
		}
		public static Style GetAxisXStyle(DependencyObject dObj) {
			return (Style)dObj.GetValue(AxisXStyleProperty);
		}
		public static void SetAxisXStyle(DependencyObject dObj, Style value) {
			dObj.SetValue(AxisXStyleProperty, value);
		}
		public Style SecondaryAxisYStyle {
			get { return (Style)GetValue(SecondaryAxisYStyleProperty); }
			set { SetValue(SecondaryAxisYStyleProperty, value); }
		}
		public static Style GetSecondaryAxisYStyle(DependencyObject dObj) {
			return (Style)dObj.GetValue(SecondaryAxisYStyleProperty);
		}
		public static void SetSecondaryAxisYStyle(DependencyObject dObj, Style value) {
			dObj.SetValue(SecondaryAxisYStyleProperty, value);
		}
	}
}
