/*
 * Hooks the list view's process-current-object action. When its client script is customized, a
 * window opens for the list model's detail view in View edit mode.
 */
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Spa.Actions;

namespace DevExpress.ExpressApp.Spa.SystemModule {
    public class SpaListViewProcessCurrentObjectController : ListViewProcessCurrentObjectController {
        public SpaListViewProcessCurrentObjectController() {
            // Subscribes in the constructor, once per controller instance, before any view is
            // assigned.
            ProcessCurrentObjectAction.GetClientScriptsManager().CustomizeOnExecuteClientScript += SpaListViewProcessCurrentObjectController_CustomizeOnExecuteClientScript;
        }

        private void SpaListViewProcessCurrentObjectController_CustomizeOnExecuteClientScript(object sender, CustomClientScriptEventArgs e) {
            IModelDetailView modelDetailView = ((ListView)View).Model.DetailView;
            // If the list's model has no detail view, nothing is opened.
            if(modelDetailView != null) {
                ((SpaApplication)Application).WindowManager.CreateWindow(modelDetailView, ViewEditMode.View);
            }
        }
    }
}
