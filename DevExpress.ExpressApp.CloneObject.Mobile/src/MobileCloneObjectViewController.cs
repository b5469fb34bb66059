/*
 * Hides the clone action while the current view is in edit mode, and switches a detail view
 * created by cloning into edit mode so the copy can be changed at once.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Mobile.SystemModule;
namespace DevExpress.ExpressApp.CloneObject.Mobile {
	public class MobileCloneObjectViewController : CloneObjectViewController {
		protected override void OnActivated() {
			base.OnActivated();
			CloneObjectAction.Active["ViewEditMode"] = View.GetViewEditMode() != ViewEditMode.Edit;
		}
		protected override void CloneObject(SingleChoiceActionExecuteEventArgs args) {
			base.CloneObject(args);
			// Views of any other kind are left as base cloning created them.
			if(args.ShowViewParameters.CreatedView is DetailView) {
				((DetailView)args.ShowViewParameters.CreatedView).ViewEditMode = ViewEditMode.Edit;
			}
		}
	}
}
