/*
 * Declares a layout item type that carries three DataTemplate values (date picker, quick button,
 * date picker popup) and one Style (date navigator) as inherited attached properties. The static
 * constructor registers all four once for the type. Each instance property and its static Get/Set
 * pair share one property slot. A value set on the item therefore flows down the element tree and
 * can be read from any descendant with the static getters.
 */
namespace DevExpress.DashboardWpf {
	using DevExpress.Mvvm.UI.Native;
	using System.Windows;
	using DevExpress.DashboardCommon;

	public class DateFilterDashboardLayoutItem : DashboardLayoutItem {
		public static readonly DependencyProperty DatePickerTemplateProperty;
		public static readonly DependencyProperty QuickButtonTemplateProperty;
		public static readonly DependencyProperty DatePickerPopupTemplateProperty;
		public static readonly DependencyProperty DateNavigatorStyleProperty;
		/// <summary>
		/// Runs once, before the type is first used, and assigns the four readonly fields through
		/// the out arguments. Each property is registered with a null default and the Inherits
		/// option. The default style key is overridden last in the chain.
		/// </summary>
		static DateFilterDashboardLayoutItem() {
			DependencyPropertyRegistrator<DateFilterDashboardLayoutItem>.New()
				.RegisterAttached((DependencyObject d) => GetDatePickerTemplate(d), out DatePickerTemplateProperty, null, FrameworkPropertyMetadataOptions.Inherits)
				.RegisterAttached((DependencyObject d) => GetDatePickerPopupTemplate(d), out DatePickerPopupTemplateProperty, null, FrameworkPropertyMetadataOptions.Inherits)
				.RegisterAttached((DependencyObject d) => GetQuickButtonTemplate(d), out QuickButtonTemplateProperty, null, FrameworkPropertyMetadataOptions.Inherits)
				.RegisterAttached((DependencyObject d) => GetDateNavigatorStyle(d), out DateNavigatorStyleProperty, null, FrameworkPropertyMetadataOptions.Inherits)
				.OverrideDefaultStyleKey();
		}
		/// <summary>
		/// Same slot as GetDatePickerTemplate and SetDatePickerTemplate. A template set here on the
		/// item is returned by GetDatePickerTemplate(descendant) for every descendant that has no
		/// closer value.
		/// </summary>
		public DataTemplate DatePickerTemplate {
			get { return (DataTemplate)GetValue(DatePickerTemplateProperty); }
			set { SetValue(DatePickerTemplateProperty, value); }
		}
		public static DataTemplate GetDatePickerTemplate(DependencyObject dObj) {
			return (DataTemplate)dObj.GetValue(DatePickerTemplateProperty);
		}
		public static void SetDatePickerTemplate(DependencyObject dObj, DataTemplate value) {
			dObj.SetValue(DatePickerTemplateProperty, value);
		}
		public DataTemplate QuickButtonTemplate {
			get { return (DataTemplate)GetValue(QuickButtonTemplateProperty); }
			set { SetValue(QuickButtonTemplateProperty, value); }
		}
		/// <summary>
		/// Returns null when neither the object nor any ancestor has a value.
		/// </summary>
		public static DataTemplate GetQuickButtonTemplate(DependencyObject dObj) {
			return (DataTemplate)dObj.GetValue(QuickButtonTemplateProperty);
		}
		public static void SetQuickButtonTemplate(DependencyObject dObj, DataTemplate value) {
			dObj.SetValue(QuickButtonTemplateProperty, value);
		}
		public DataTemplate DatePickerPopupTemplate {
			get { return (DataTemplate)GetValue(DatePickerPopupTemplateProperty); }
			set { SetValue(DatePickerPopupTemplateProperty, value); }
		}
		public static DataTemplate GetDatePickerPopupTemplate(DependencyObject dObj) {
			return (DataTemplate)dObj.GetValue(DatePickerPopupTemplateProperty);
		}
		public static void SetDatePickerPopupTemplate(DependencyObject dObj, DataTemplate value) {
			dObj.SetValue(DatePickerPopupTemplateProperty, value);
		}
		/// <summary>
		/// Unlike the other three properties, this one holds a Style rather than a DataTemplate, so
		/// the getters cast to Style.
		/// </summary>
		public Style DateNavigatorStyle {
			get { return (Style)GetValue(DateNavigatorStyleProperty); }
			set { SetValue(DateNavigatorStyleProperty, value); }
		}
		public static Style GetDateNavigatorStyle(DependencyObject dObj) {
			return (Style)dObj.GetValue(DateNavigatorStyleProperty);
		}
		public static void SetDateNavigatorStyle(DependencyObject dObj, Style value) {
			dObj.SetValue(DateNavigatorStyleProperty, value);
		}
	}
}
