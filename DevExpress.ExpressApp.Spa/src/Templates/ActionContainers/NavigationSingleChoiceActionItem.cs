/*
 * Builds a Navigation control from a SingleChoiceAction. Each active and enabled top-level item
 * becomes a navigation item through NavigationChoiceActionItemWrapper. The action's selected item
 * becomes the default and is marked active. All of the ActionBaseItem setters are empty, so
 * changes to the action's properties are not pushed through this item.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Spa.Model;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Utils;

namespace DevExpress.ExpressApp.Spa.Templates.ActionContainers {
    public class NavigationSingleChoiceActionItem : ActionBaseItem {
        public NavigationSingleChoiceActionItem(SingleChoiceAction action) : base(action) { }

        protected override void SetCaption(string caption) { }
        protected override void SetConfirmationMessage(string message) { }
        protected override void SetEnabled(bool enabled) { }
        protected override void SetImage(ImageInfo imageInfo) { }
        protected override void SetShortcut(string shortcutString) { }
        protected override void SetToolTip(string toolTip) { }
        protected override void SetVisible(bool visible) { }

        public Navigation CreateControls() {
            SingleChoiceAction action = (SingleChoiceAction)Action;
            Navigation control = new Navigation();
            foreach(ChoiceActionItem choiceActionItem in action.Items) {
                // Inactive or disabled top-level items are left out together with all their
                // children.
                if(choiceActionItem.Active && choiceActionItem.Enabled) {
                    NavigationChoiceActionItemWrapper wrapper = new NavigationChoiceActionItemWrapper(choiceActionItem, action);
                    NavigationItem item = wrapper.CreateControls();
                    // If the action has exactly one item and that item has children, the children
                    // move to the top level and the parent is dropped. Example: one group holding
                    // three items gives three top-level entries. The count includes inactive
                    // items.
                    if(action.Items.Count == 1 && item.Items != null) {
                        control.Items.AddRange(item.Items);
                    } else {
                        control.Items.Add(item);
                    }
                }
            }
            if(action.SelectedItem != null) {
                control.DefaultItemId = action.SelectedItem.Id;
                // The first node anywhere in the tree whose Id matches is marked active. If the
                // selected item was filtered out, DefaultItemId is still set but no node is
                // marked.
                NavigationItem defaultItem = Descendants(control).FirstOrDefault(node => node.Id == control.DefaultItemId);
                if(defaultItem != null) {
                    defaultItem.IsActive = true;
                }
            }
            return control;
        }

        private IEnumerable<NavigationItem> Descendants(Navigation control) {
            // Direct items come first, then the descendants of each in turn. The LINQ is deferred,
            // so FirstOrDefault walks only as far as the first match.
            return control.Items.Concat(control.Items.SelectMany(n => Descendants(n)));
        }
        private IEnumerable<NavigationItem> Descendants(NavigationItem node) {
            // A null Items marks a leaf and yields an empty sequence.
            return node.Items == null ? new NavigationItem[0]: node.Items.Concat(node.Items.SelectMany(n => Descendants(n)));
        }
    }
}
