/*
 * Builds the SPA logon window: a detail view shown as a narrow simple popup, with the generated
 * form reshaped and wrapped under the application title. The base CreateControls sets the order of
 * steps. CreateViewControl switches the pane and patches the form. RegisterToolbar then places the
 * toolbar inside the form. Last, RegisterViewControl wraps the form in centered panels. No
 * commands container is created, so the logon window contributes only its toolbar containers.
 */
using DevExpress.ExpressApp.Spa.Model;
using DevExpress.ExpressApp.Spa.SystemModule;
using DevExpress.ExpressApp.Spa.Templates.ActionContainers;
using DevExpress.ExpressApp.Templates;
using DevExpress.Utils;
using System.Collections.Generic;

namespace DevExpress.ExpressApp.Spa.Templates {
    public class SpaLogonWindowTemplate : SpaWindowTemplateBase {

        /// <summary>
        /// Expects this nesting: form, then a login group, then an inner group whose first child is
        /// the ImageGroup logo. The logo is followed by a group holding a caption group and a form
        /// group. Any mismatch returns early. A mismatch after the logo removal leaves the logo
        /// gone but the layout otherwise unchanged.
        /// </summary>
        private void PatchDefaultLayout(Model.Form form) {
            if(!(form.Components[0] is Model.GroupItem loginPanelModel)) {
                return;
            }
            if(!(loginPanelModel.Components[0] is Model.GroupItem validSpacePanelModel)) {
                return;
            }
            if(!(validSpacePanelModel.Components[0] is Model.GroupItem logoPanelModel) || logoPanelModel.Id != "ImageGroup") {
                return;
            }
            // After removal, the caption-and-form group moves to index 0, which the next check
            // reads.
            validSpacePanelModel.Components.RemoveAt(0);
            if(!(validSpacePanelModel.Components[0] is Model.GroupItem captionAndFormGroupModel)) {
                return;
            }

            if(!(captionAndFormGroupModel.Components[0] is Model.GroupItem captionGroupModel)) {
                return;
            }
            if(!(captionGroupModel.Components[0] is Model.Label captionModel)) {
                return;
            }
            captionModel.SetStyle("color", "rgba(51, 51, 51, 0.7)");
            captionModel.SetStyle("fontSize", "14px");
            captionModel.SetStyle("marginBottom", "20px");
            captionModel.SetStyle("textAlign", "center");

            if(!(captionAndFormGroupModel.Components[1] is Model.GroupItem formGroupModel)) {
                return;
            }
            // The nested groups are dropped. The form keeps only the styled caption label and the
            // inner form group, with labels above their editors and no scrolling.
            form.LabelLocation = "top";
            form.ScrollingEnabled = false;
            form.SetStyle("marginTop", "0px");
            form.SetStyle("paddingTop", "0px");
            form.Type = "form";
            form.Components.Clear();
            form.Components.Add(captionModel);
            form.Components.Add(formGroupModel);
        }

        /// <summary>
        /// Produces a full-width panel holding a 250px centered panel, which holds the title label
        /// and then the view control. Only the outer panel is registered.
        /// </summary>
        private Component WrapViewControl(Component viewControl) {
            var centerPanel = new StackPanel();
            centerPanel.HorizontalAlign = "center";
            centerPanel.SetStyle("width", "100%");
            var validSpacePanel = new StackPanel();
            validSpacePanel.HorizontalAlign = "center";
            validSpacePanel.SetStyle("width", "250px");
            centerPanel.Components.Add(validSpacePanel);
            var label = new Label();
            label.Text = view.Model.Application.Title;
            // Options must implement IModelApplicationSpaThemeSettings or the cast throws. Its
            // primary color, in HTML notation, colors the title.
            IModelApplicationSpaThemeSettings themeSettings = (IModelApplicationSpaThemeSettings)view.Model.Application.Options;
            label.SetStyle("color", DXColor.ToHtml(themeSettings.PrimaryColor));
            label.SetStyle("width", "auto");
            label.SetStyle("fontWeight", "500");
            label.SetStyle("fontSize", "36px");
            label.SetStyle("marginBottom", "0px");
            label.SetStyle("paddingBottom", "0px");
            validSpacePanel.Components.Add(label);
            validSpacePanel.Components.Add(viewControl);
            return centerPanel;
        }

        protected override IActionContainer CreateCommandsContainer() {
            return null;
        }

        protected override ActionContainerHolderBase CreateToolbarActionContainerHolder() {
            var result = new LogonTemplateActionContainerHolder();
            result.Id = "viewToolbar";
            return result;
        }

        protected override Component CreateViewControl() {
            Component result = base.CreateViewControl();
            if(view is DetailView) {
                this.Pane = "simplePopup";
                PopupOptions = new Dictionary<string, object>();
                PopupOptions.Add("width", "330px");
                PopupOptions.Add("height", "auto");
            }
            // Patching runs after the base has created the view's controls, so it edits the
            // generated layout.
            if(result is Model.Form form) {
                PatchDefaultLayout(form);
            }
            return result as Model.Form;
        }

        protected override void RegisterViewControl(Component viewControl) {
            var wrappedControl = WrapViewControl(viewControl);
            base.RegisterViewControl(wrappedControl);
        }

        protected override void RegisterToolbar(Component viewControl, Component toolBarComponent) {
            // Inside a form, the toolbar lands after the caption and inputs. For any other
            // control, the toolbar is added to the template as usual.
            if(viewControl is Model.Form form) {
                form.Components.Add(toolBarComponent);
            }
            else {
                base.RegisterToolbar(viewControl, toolBarComponent);
            }
        }

        public override ICollection<IActionContainer> GetContainers() {
            ICollection<IActionContainer> result = base.GetContainers();
            return result;
        }
    }
}
