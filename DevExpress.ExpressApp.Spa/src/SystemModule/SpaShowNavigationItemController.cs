/*
 * Makes navigation clicks open a window for the chosen view. Once the frame's controllers are
 * active, it hooks the navigation action's client script customization. For items whose data is a
 * view shortcut, it opens that view's model in View edit mode.
 */
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Spa.Actions;
using DevExpress.ExpressApp.SystemModule;

namespace DevExpress.ExpressApp.Spa.SystemModule {
    public class SpaShowNavigationItemController : WindowController {
        protected override void OnWindowControllersActivated() {
            base.OnWindowControllersActivated();
            // Looked up only after all window controllers are activated. If the frame has no
            // navigation controller, no handler is attached.
            ShowNavigationItemController showNavigationItemController = Frame.GetController<ShowNavigationItemController>();
            if(showNavigationItemController != null) {
                showNavigationItemController.ShowNavigationItemAction.GetClientScriptsManager().CustomizeOnExecuteClientScript += SpaShowNavigationItemController_CustomizeOnExecuteClientScript;
            }
        }
        private void SpaShowNavigationItemController_CustomizeOnExecuteClientScript(object sender, CustomClientScriptEventArgs e) {
            var typedEventargs = (SingleChoiceCustomClientScriptEventArgs)e;
            // Items whose data is not a ViewShortcut are ignored.
            var shortcut = typedEventargs.ChoiceActionItem.Data as ViewShortcut;
            if(shortcut != null) {
                var app = (SpaApplication)Application;
                var modelView = app.Model.Views[shortcut.ViewId];
                app.WindowManager.CreateWindow(modelView, ViewEditMode.View);
            }
            
        }
    }
}
