/*
 * Turns a model layout tree into a tree of client components. LayoutControls is the entry point.
 * It runs LayoutItem, which dispatches on the node kind and recurses through LayoutSubItems into
 * groups, tabs and view items. Groups that are empty and have no caption, and nodes of unhandled
 * kinds, come back as null and are dropped from their parent's list. The root of each completed
 * layout is kept in components, which is what GetContainerCore returns.
 */
using System.Collections.Generic;
using DevExpress.ExpressApp.Layout;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Spa.Model;
using DevExpress.ExpressApp.Spa.SystemModule;
using DevExpress.ExpressApp.Spa.AspNetCore;

namespace DevExpress.ExpressApp.Spa.Layout {
    public class SpaLayoutManager : LayoutManager {
        /// <summary>
        /// Root component of the last full layout pass. It is null until LayoutControls first
        /// completes one.
        /// </summary>
        object components;
        /// <summary>
        /// A node matching none of the four kinds yields null, which LayoutSubItems skips.
        /// </summary>
        Component LayoutItem(IModelNode layoutModel, ViewItemsCollection viewItems) {
            Component component = null;
            if(layoutModel is IModelViewLayout) {
                component = LayoutMainForm((IModelViewLayout)layoutModel, viewItems);
            }
            else if(layoutModel is IModelLayoutGroup) {
                component = LayoutGroup((IModelLayoutGroup)layoutModel, viewItems);
            }
            else if(layoutModel is IModelTabbedGroup) {
                component = LayoutTabbedGroup((IModelTabbedGroup)layoutModel, viewItems);
            }
            else if(layoutModel is IModelLayoutViewItem) {
                component = LayoutViewItem((IModelLayoutViewItem)layoutModel, viewItems);
            }
            return component;
        }
        Component LayoutViewItem(IModelLayoutViewItem layoutModel, ViewItemsCollection viewItems) {
            Component component = null;
            // When the layout item links a ViewItem, that item's Id is the lookup key. Otherwise
            // the layout item's own Id is used, and the same key becomes the component Id.
            var viewItemId = layoutModel.ViewItem != null ? layoutModel.ViewItem.Id : layoutModel.Id;
            var viewItem = viewItems[viewItemId];
            if(viewItem != null) {
                // Controls are created on demand, so layout can run before the view items have
                // built theirs.
                if(viewItem.Control == null) {
                    viewItem.CreateControl();
                }
                component = viewItem.Control as Component;
                component.Id = viewItemId;
                // The title is set only on TitledComponent controls. Other components get no
                // caption even when captions are visible.
                if(GetIsLayoutItemCaptionVisible(layoutModel, viewItem)) {
                    TitledComponent titledComponent = component as TitledComponent;
                    if(titledComponent != null) {
                        titledComponent.Title = viewItem.Caption;
                    }
                }
            }
            return component;
        }
        Component LayoutTabbedGroup(IModelTabbedGroup layoutModel, ViewItemsCollection viewItems) {
            TabbedItem tabbedItem = new TabbedItem();
            tabbedItem.Id = layoutModel.Id;
            tabbedItem.Tabs = new List<SpaTab>();
            // Each child becomes one tab titled with the group caption. Unlike LayoutGroup, a tab
            // is kept even when it has no items.
            foreach(IModelLayoutGroup group in layoutModel) {
                var tab = new SpaTab();
                tab.Id = group.Id;
                tab.Title = group.Caption;
                tab.Items = LayoutSubItems(group, viewItems);
                tabbedItem.Tabs.Add(tab);
            }
            return tabbedItem;
        }
        Component LayoutGroup(IModelLayoutGroup layoutModel, ViewItemsCollection viewItems) {
            List<Component> childs = LayoutSubItems(layoutModel, viewItems);
            bool showCaption = layoutModel.ShowCaption == true;
            // A group with no surviving children and no caption is dropped. A ShowCaption value of
            // null counts as false here.
            if((childs.Count == 0) && !showCaption) {
                return null;
            }
            GroupItem frame = new GroupItem();
            // A horizontal group puts all children in one row, so three children give ColCount 3.
            // Any other direction stacks them in one column. A horizontal group kept only for its
            // caption gets ColCount 0.
            frame.ColCount = layoutModel.Direction == FlowDirection.Horizontal ? childs.Count : 1;
            frame.Id = layoutModel.Id;
            frame.Caption = showCaption ? layoutModel.Caption : null;
            frame.Items = childs;
            return frame;
        }
        List<Component> LayoutSubItems(IList<IModelViewLayoutElement> layoutItems, ViewItemsCollection viewItems) {
            List<Component> children = new List<Component>();
            foreach(IModelViewLayoutElement childModelJson in layoutItems) {
                Component child = LayoutItem(childModelJson, viewItems);
                if(child != null) {
                    children.Add(child);
                }
            }
            return children;
        }
        Component LayoutMainForm(IModelViewLayout layoutModel, ViewItemsCollection viewItems) {
            Form form = new Form();
            // The root form always gets the fixed id "mainForm".
            form.Id = "mainForm";
            form.Items = LayoutSubItems(layoutModel, viewItems);

            return form;
        }
        protected override object GetContainerCore() {
            return components;
        }
        /// <summary>
        /// An explicit ShowCaption on the layout item wins. When it is unset, the view item's
        /// IsCaptionVisible decides, and with no view item the result is false.
        /// </summary>
        protected bool GetIsLayoutItemCaptionVisible(IModelLayoutViewItem layoutItemModel, ViewItem viewItem) {
            if(viewItem == null) {
                return false;
            }
            if(!layoutItemModel.ShowCaption.HasValue) {
                return viewItem.IsCaptionVisible;
            }
            return layoutItemModel.ShowCaption.Value;
        }
        public override object LayoutControls(IModelNode layoutModel, ViewItemsCollection viewItems) {
            // A split layout with exactly one view item is not laid out at all: that item's
            // control is returned as is. This path leaves components unchanged.
            if(layoutModel is IModelSplitLayout && viewItems.Count == 1) {
                ViewItem child = viewItems[0];
                if(child.Control == null) {
                    child.CreateControl();
                }
                return (Component)child.Control;
            }
            if(layoutModel is IModelViewLayout) {
                InitializeLayoutOptions(layoutModel as IModelViewLayout);
            }
            // The base layout step runs before the component tree is built. OnLayoutCreated fires
            // before components is updated.
            base.LayoutControls(layoutModel, viewItems);
            Component component = LayoutItem(layoutModel, viewItems);
            OnLayoutCreated();
            components = component;
            return component;
        }
    }
}
