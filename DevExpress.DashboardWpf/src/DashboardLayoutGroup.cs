/*
 * Provides a dashboard layout group built on the docking library's LayoutGroup, adding a themable
 * context menu and caption customization. Right-button presses are swallowed at the preview stage.
 * Context-menu openings go to a DashboardPopupMenuContextTemplate, which receives this group
 * through the explicit IContextMenuTemplateProvider members: template, dispatcher and placement
 * target. Tab caption, template and selector changes each refresh the customization caption, whose
 * getters prefer the tab values. ShowTabHeaders switches the tabbed display mode between showing
 * both headers and a collapsed group.
 */
using DevExpress.DashboardWpf.Internal;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Docking;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace DevExpress.DashboardWpf {
    public class DashboardLayoutGroup : LayoutGroup, IContextMenuTemplateProvider {
        public static readonly DependencyProperty ContextMenuTemplateProperty;
        public static readonly DependencyProperty CaptionCustomizationsTemplateProperty;
        /// <summary>
        /// Created once in the constructor with this group as its provider, so it exists before any
        /// context-menu event can arrive.
        /// </summary>
        readonly DashboardPopupMenuContextTemplate contextTemplate;
        /// <summary>
        /// Re-exposes the base value read-only to code in this assembly; OnShowTabHeadersChanged is
        /// what writes it.
        /// </summary>
        internal TabbedGroupDisplayMode TabbedGroupDisplayModeCore {
            get {
                return base.TabbedGroupDisplayModeCore;
            }
        }
        public DataTemplate CaptionCustomizationsTemplate {
            get { return (DataTemplate)GetValue(CaptionCustomizationsTemplateProperty); }
            set { SetValue(CaptionCustomizationsTemplateProperty, value); }
        }
        public DataTemplate ContextMenuTemplate {
            get { return (DataTemplate)GetValue(ContextMenuTemplateProperty); }
            set { SetValue(ContextMenuTemplateProperty, value); }
        }
        DataTemplate IContextMenuTemplateProvider.ContextMenuTemplate {
            get { return ContextMenuTemplate; }
        }
        Dispatcher IContextMenuTemplateProvider.Dispatcher {
            get { return Dispatcher; }
        }
        UIElement IContextMenuTemplateProvider.PlacementTarget {
            get { return this; }
        }
        /// <summary>
        /// Runs once per type: it points the default style key at this class so its theme style
        /// applies, routes ShowTabHeaders changes to OnShowTabHeadersChanged and registers both
        /// template properties with a null default.
        /// </summary>
        static DashboardLayoutGroup() {
            DependencyPropertyRegistrator<DashboardLayoutGroup>.New()
                .OverrideDefaultStyleKey()
                .OverrideMetadata(ShowTabHeadersProperty, (DashboardLayoutGroup d) => d.OnShowTabHeadersChanged())
                .Register(d => d.ContextMenuTemplate, out ContextMenuTemplateProperty, null)
                .Register(d => d.CaptionCustomizationsTemplate, out CaptionCustomizationsTemplateProperty, null);
        }
        public DashboardLayoutGroup() {
            this.contextTemplate = new DashboardPopupMenuContextTemplate(this);
            ArrangeAllCachedTabs = true;
        }
        /// <summary>
        /// Only a Tabbed border style lists the group's items in the selector menu; every other
        /// style returns false.
        /// </summary>
        protected override bool CanShowItemsInSelectorMenu() {
            return GroupBorderStyle == GroupBorderStyle.Tabbed;
        }
        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e) {
            base.OnPreviewMouseRightButtonDown(e);
            // Marking the press handled after the base runs hides it from inner handlers not
            // registered with handledEventsToo, and the paired bubbling MouseRightButtonDown is
            // then raised already handled.
            e.Handled = true;
        }
        protected override void OnContextMenuOpening(ContextMenuEventArgs e) {
            base.OnContextMenuOpening(e);
            // A group with no logical parent gets only the base handling and no dashboard menu.
            if(Parent != null)
                contextTemplate.OnContextMenuOpening(e);
        }
        protected override void OnTabCaptionChanged(object tabCaption) {
            base.OnTabCaptionChanged(tabCaption);
            UpdateActualCustomizationCaption();
        }
        protected override void OnTabCaptionTemplateChanged(DataTemplate oldValue, DataTemplate newValue) {
            base.OnTabCaptionTemplateChanged(oldValue, newValue);
            UpdateActualCustomizationCaption();
        }
        protected override void OnTabCaptionTemplateSelectorChanged(DataTemplateSelector oldValue, DataTemplateSelector newValue) {
            base.OnTabCaptionTemplateSelectorChanged(oldValue, newValue);
            UpdateActualCustomizationCaption();
        }
        protected override object GetActualCustomizationCaption() {
            // A set TabCaption wins: a TabCaption of "Sales" becomes the customization caption,
            // while null falls back to the base result. The template and selector getters below
            // follow the same rule.
            return TabCaption ?? base.GetActualCustomizationCaption();
        }
        protected override DataTemplate GetActualCustmizationCaptionTemplate() {
            return TabCaptionTemplate ?? base.GetActualCustmizationCaptionTemplate();
        }
        protected override DataTemplateSelector GetActualCustomizationCaptionTemplateSelector() {
            return TabCaptionTemplateSelector ?? base.GetActualCustomizationCaptionTemplateSelector();
        }
        void OnShowTabHeadersChanged() {
            // SetCurrentValue changes the effective value without replacing its source, so
            // bindings or styles on it stay in place; true gives Both, false gives
            // CollapsedTabbedGroup.
            SetCurrentValue(LayoutGroup.TabbedGroupDisplayModeCoreProperty,
                ShowTabHeaders ? TabbedGroupDisplayMode.Both : TabbedGroupDisplayMode.CollapsedTabbedGroup);
        }
    }
}
