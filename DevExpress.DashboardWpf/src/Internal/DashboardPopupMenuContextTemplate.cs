/*
 * Shows a template-built PopupMenu when a context menu is requested, keeping the current menu in a
 * field. Each request closes and detaches the previous menu, then builds and opens a new one at
 * the provider's placement target. The Opening handler cancels unless the menu's DataContext is
 * IDashboardItemViewModelXpf. The Closed handler later releases the placement target.
 */
using DevExpress.Xpf.Core.Native;
using System;

namespace DevExpress.DashboardWpf.Internal {
    public class DashboardPopupMenuContextTemplate {
        readonly IContextMenuTemplateProvider templateProvider;
        DevExpress.Xpf.Bars.PopupMenu contextMenu;
        
        public DashboardPopupMenuContextTemplate(IContextMenuTemplateProvider templateProvider) {
            this.templateProvider = templateProvider;
        }

        public void OnContextMenuOpening(System.Windows.Controls.ContextMenuEventArgs e) {
            // Closes and detaches the menu built by the previous request before a new one replaces
            // the field.
            if(contextMenu != null) {
                contextMenu.IsOpen = false;
                contextMenu.PlacementTarget = null;
            }
            if(templateProvider.ContextMenuTemplate == null)
                return;
            contextMenu = TemplateHelper.LoadFromTemplate<DevExpress.Xpf.Bars.PopupMenu>(templateProvider.ContextMenuTemplate);
            if(contextMenu == null)
                return;
            DevExpress.Xpf.Bars.BarManagerHelper.SetShowPopupWithDelay(contextMenu, true);
            contextMenu.PlacementTarget = templateProvider.PlacementTarget;
            contextMenu.Opening += OnPopupMenuOpening;
            contextMenu.IsOpen = true;
            // The Opening handler may cancel, so the event is marked handled only when the menu
            // actually opened; otherwise the standard WPF context menu can still appear.
            if(contextMenu.IsOpen)
                e.Handled = true;
        }
        void OnPopupMenuClosed(object sender, EventArgs e) {
            // Queued on the provider's dispatcher, so the cleanup runs after the Closed event
            // returns rather than inside it.
            templateProvider.Dispatcher.BeginInvoke(new Action(() => {
                var popupMenu = sender as DevExpress.Xpf.Bars.PopupMenu;
                if(popupMenu == null)
                    return;
                popupMenu.Closed -= OnPopupMenuClosed;
                popupMenu.PlacementTarget = null;
            }));
        }
        void OnPopupMenuOpening(object sender, System.ComponentModel.CancelEventArgs e) {
            var popupMenu = sender as DevExpress.Xpf.Bars.PopupMenu;
            if(popupMenu == null)
                return;
            var canOpen = popupMenu.DataContext is IDashboardItemViewModelXpf;
            if(!canOpen) {
                e.Cancel = true;
                return;
            }
            // After an accepted opening, the Opening check is removed and the Closed cleanup is
            // attached in its place.
            popupMenu.Opening -= OnPopupMenuOpening;
            popupMenu.Closed += OnPopupMenuClosed;
        }
    }
}
