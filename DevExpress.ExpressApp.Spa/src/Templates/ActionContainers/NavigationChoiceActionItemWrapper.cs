/*
 * Wraps a choice action item as a NavigationItem and wraps its child items into nested navigation
 * items. Only the caption and the image reach the navigation item; the data, enabled, shortcut,
 * tool tip and visible setters do nothing. CreateControls first synchronizes with the item, then
 * sets an execute function when the item has data, and returns the built item.
 */
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Spa.Actions;
using DevExpress.ExpressApp.Spa.Model;
using DevExpress.ExpressApp.Spa.Utils;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Utils;
using System.Collections.Generic;


namespace DevExpress.ExpressApp.Spa.Templates.ActionContainers {
    public class NavigationChoiceActionItemWrapper : ChoiceActionItemWrapper {
        public NavigationChoiceActionItemWrapper(ChoiceActionItem choiceActionItem, ChoiceActionBase action) : base(choiceActionItem, action) {
            this.action = action;
            navigationItem = new NavigationItem();
            navigationItem.Id = this.ActionItem.Id;
            // Items start inactive; NavigationSingleChoiceActionItem later marks the selected one
            // active.
            navigationItem.IsActive = false;
        }
        public override void SetCaption(string caption) {
            navigationItem.Title = caption;
        }
        public override void SetData(object data) { }
        public override void SetEnabled(bool enabled) { }
        public override void SetImageName(string imageName) {
            // Icons are drawn with a white main color.
            navigationItem.Icon = ImageToStringHelper.GetImageBase64(imageName, new PatchSvgSettings() { MainColor = "#FFF" });
        }
        public override void SetShortcut(string shortcutString) { }
        public override void SetToolTip(string toolTip) { }
        public override void SetVisible(bool visible) { }
        protected override void SynchronizeWithItemCore() {
            base.SynchronizeWithItemCore();
            // Visibility combines Active and Enabled, so a disabled item is hidden rather than
            // shown disabled.
            navigationItem.Visible = ActionItem.Active && ActionItem.Enabled;
            List<NavigationItem> childNodes = new List<NavigationItem>();
            // Each child gets a fresh wrapper on every sync. The new child list replaces Items
            // only when it is non-empty, so a leaf leaves Items as it was, which is null unless an
            // earlier sync filled it.
            foreach(var childItem in ActionItem.Items) {
                var wrapper = new NavigationChoiceActionItemWrapper(childItem, action);
                childNodes.Add(wrapper.CreateControls());
            }
            if(childNodes.Count > 0) {
                navigationItem.Items = childNodes;
            }
        }
        public NavigationItem CreateControls() {
            SynchronizeWithItem();
            // Items without Data get no execute function.
            if(ActionItem.Data != null) {
                navigationItem.OnExecute = ActionsFunctionHelper.GetOnExecuteFunction(action, ActionItem);
            }
            return navigationItem;
        }

        private NavigationItem navigationItem;
        private ChoiceActionBase action;
    }
}
