/*
 * Base for SPA window templates, turning an XAF view into a serializable component tree with a
 * toolbar. SetView stores the view and hands it to the toolbar holder. CreateControls then resets
 * Components, builds the view control and the toolbar, and registers the toolbar before the view
 * control; subclasses can override each step. The toolbar holder and commands container are
 * created lazily through virtual factories and then reused. The ILookupPopupFrameTemplate members
 * do nothing, and search always reports off.
 */
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Spa.Model;
using DevExpress.ExpressApp.Spa.Templates.ActionContainers;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Templates.ActionContainers;
using DevExpress.Persistent.Base;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DevExpress.ExpressApp.Spa.Templates {
    public abstract class SpaWindowTemplateBase : WindowTemplateBase, ILookupPopupFrameTemplate {
        private IActionContainer commandsContainer;
        private ActionContainerHolderBase toolbarActionContainerHolder;
        /// <summary>
        /// Chosen by CreateViewControl for detail and list views. Other view kinds keep whatever
        /// value was set before.
        /// </summary>
        protected BindingManager bindingManager;

        protected abstract ActionContainerHolderBase CreateToolbarActionContainerHolder();

        public ActionContainerHolderBase ToolbarActionContainerHolder {
            get {
                if(toolbarActionContainerHolder == null) {
                    toolbarActionContainerHolder = CreateToolbarActionContainerHolder();
                }
                return toolbarActionContainerHolder;
            }
        }

        /// <summary>
        /// Existing controls are unlinked first, so a repeated CreateControls builds fresh
        /// controls.
        /// </summary>
        private Component EnsureViewControl(View view) {
            SetBindingManager(view);

            if(view.IsControlCreated) {
                view.BreakLinksToControls();
            }
            view.CreateControls();
            return (Component)view.Control;
        }

        protected virtual IActionContainer CreateCommandsContainer() {
            return new SimpleActionContainer("ListView");
        }

        protected virtual void SetBindingManager(View view) {
            CompositeView compositeView = view as CompositeView;
            if(compositeView != null) {
                foreach(ViewItem item in compositeView.Items) {
                    ISupportControlBinding viewItem = item as ISupportControlBinding;
                    if(viewItem != null) {
                        viewItem.SetBindingManager(bindingManager);
                    }
                    // A list editor item may bind itself and also expose a list editor that binds;
                    // both receive the same manager.
                    if(item is ListEditorViewItem) {
                        viewItem = ((ListEditorViewItem)item).ListEditor as ISupportControlBinding;
                        if(viewItem != null) {
                            viewItem.SetBindingManager(bindingManager);
                        }
                    }
                }
            }
        }

        protected virtual Component CreateViewControl() {
            if(view is DetailView) {
                // Detail views bind to the current object. If the type has a default member, the
                // title becomes a binding to it; otherwise the title is the static caption.
                bindingManager = new BindingManager("$local.currentObject");
                this.Type = "detailView";
                if(view.ObjectTypeInfo.DefaultMember != null) {
                    this.Title = bindingManager.BindToCurrentObjectProperty(view.ObjectTypeInfo.DefaultMember.BindingName);
                }
                else {
                    this.Title = view.Caption;
                }
            }
            if(view is ListView) {
                bindingManager = new BindingManager("$item");
                this.Type = "listView";
                this.AutoFocusWidgetId = "main-list";
            }
            Component viewControl = null;
            if(view != null) {
                var cam = new ContextActionsMenu(this, new IActionContainer[] { CommandsContainer });
                cam.CreateControls(view);
                // The binding manager must already be chosen above, because this call hands it to
                // the view items before their controls are created.
                viewControl = EnsureViewControl(view);
            }
            return viewControl;
        }

        protected virtual Component CreateToolbarControl() {
            return ToolbarActionContainerHolder.CreateControl();
        }

        protected virtual void RegisterViewControl(Component viewControl) {
            if(viewControl != null) {
                this.Components.Add(viewControl);
            }
        }

        protected virtual void RegisterToolbar(Component viewControl, Component toolBarComponent) {
            this.Components.Add(toolBarComponent);
        }

        public override void SetView(View view) {
            base.SetView(view);
            ToolbarActionContainerHolder.SetView(view);
        }

        public override void CreateControls() {
            this.Components = new List<Component>();
            var viewControl = CreateViewControl();
            // For a null view, the view control is null and RegisterViewControl skips it, but the
            // toolbar is still created and registered.
            var toolBarConrol = CreateToolbarControl();
            if(toolBarConrol != null) {
                RegisterToolbar(viewControl, toolBarConrol);
            }
            RegisterViewControl(viewControl);
        }

        public override ICollection<IActionContainer> GetContainers() {
            // The commands container comes first, then the toolbar holder's containers; 40 is only
            // the initial capacity.
            var result = new List<IActionContainer>(40);
            if(CommandsContainer != null) {
                result.Add(CommandsContainer);
            }
            result.AddRange(ToolbarActionContainerHolder.GetContainers());
            return result;
        }

        public IActionContainer CommandsContainer {
            get {
                if(commandsContainer == null) {
                    commandsContainer = CreateCommandsContainer();
                }
                return commandsContainer;
            }
        }

        public void FocusFindEditor() { }

        [JsonIgnore]
        public bool IsSearchEnabled { get { return false; } set { } }

        public void SetStartSearchString(string searchString) { }
    }
}
