/*
 * Provides a dashboard layout item that swallows right-button presses and forwards every
 * context-menu opening to its own DashboardPopupMenuContextTemplate, exposing its template, its
 * dispatcher and itself as placement target through IContextMenuTemplateProvider. It also defines
 * ViewStyle, an attached, inherited style property that the static accessors can set on any
 * element and that descendants then read.
 */
using DevExpress.DashboardWpf.Internal;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Docking;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace DevExpress.DashboardWpf {
    public class DashboardLayoutItem : LayoutControlItem, IContextMenuTemplateProvider {
        public static readonly DependencyProperty ContextMenuTemplateProperty;
        public static readonly DependencyProperty ViewStyleProperty;
        public static readonly DependencyProperty CaptionCustomizationsTemplateProperty;
        /// <summary>
        /// Built in the constructor with this item as its provider.
        /// </summary>
        readonly DashboardPopupMenuContextTemplate contextTemplate;
        public DataTemplate CaptionCustomizationsTemplate {
            get { return (DataTemplate)GetValue(CaptionCustomizationsTemplateProperty); }
            set { SetValue(CaptionCustomizationsTemplateProperty, value); }
        }
        public DataTemplate ContextMenuTemplate {
            get { return (DataTemplate)GetValue(ContextMenuTemplateProperty); }
            set { SetValue(ContextMenuTemplateProperty, value); }
        }
        /// <summary>
        /// Instance wrapper over the same attached ViewStyleProperty that the static accessors use,
        /// so both views read one value.
        /// </summary>
        public Style ViewStyle {
            get { return (Style)GetValue(ViewStyleProperty); }
            set { SetValue(ViewStyleProperty, value); }
        }
        DataTemplate IContextMenuTemplateProvider.ContextMenuTemplate {
            get { return ContextMenuTemplate; }
        }
        System.Windows.Threading.Dispatcher IContextMenuTemplateProvider.Dispatcher {
            get { return Dispatcher; }
        }
        UIElement IContextMenuTemplateProvider.PlacementTarget {
            get { return this; }
        }
        static DashboardLayoutItem() {
            DependencyPropertyRegistrator<DashboardLayoutItem>.New()
                .OverrideDefaultStyleKey()
                .RegisterAttached(d => GetViewStyle(d), out ViewStyleProperty, null, FrameworkPropertyMetadataOptions.Inherits)
                .Register(d => d.ContextMenuTemplate, out ContextMenuTemplateProperty, null)
                .Register(d => d.CaptionCustomizationsTemplate, out CaptionCustomizationsTemplateProperty, null);
        }
        public DashboardLayoutItem() {
            contextTemplate = new DashboardPopupMenuContextTemplate(this);
        }
        public static Style GetViewStyle(DependencyObject obj) {
            return (Style)obj.GetValue(ViewStyleProperty);
        }
        public static void SetViewStyle(DependencyObject obj, Style value) {
            obj.SetValue(ViewStyleProperty, value);
        }
        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e) {
            base.OnPreviewMouseRightButtonDown(e);
            // Handled after the base call, so the paired bubbling MouseRightButtonDown is raised
            // already handled.
            e.Handled = true;
        }
        protected override void OnContextMenuOpening(ContextMenuEventArgs e) {
            base.OnContextMenuOpening(e);
            // Unlike the layout group, this forwards every time, with no check of Parent.
            contextTemplate.OnContextMenuOpening(e);
        }
    }
}
