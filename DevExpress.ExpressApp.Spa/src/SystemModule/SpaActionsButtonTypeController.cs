/*
 * Sets the primary actions of the current frame to the Default button type once all view
 * controllers in the frame are active. These are the New action in list views, Save and Close, and
 * a dialog's Accept action. Each controller is looked up on the frame, and the step is skipped
 * when that controller is absent.
 */
using DevExpress.ExpressApp.Spa.Actions;
using DevExpress.ExpressApp.SystemModule;

namespace DevExpress.ExpressApp.Spa.SystemModule {
    public class SpaActionsButtonTypeController : ViewController {
        /// <summary>
        /// The base call comes first, and only then are the other controllers looked up.
        /// </summary>
        protected internal override void OnViewControllersActivated() {
            base.OnViewControllersActivated();
            SetupActions();
        }
        protected virtual void SetupActions() {
            NewObjectViewController newObjectController = Frame.GetController<NewObjectViewController>();
            // The New action is changed only in list views; in any other view it keeps the button
            // type it already has.
            if(newObjectController != null && this.View is ListView) {
                newObjectController.NewObjectAction.SetButtonType(ButtonType.Default);
            }
            ModificationsController modificationsController = Frame.GetController<ModificationsController>();
            if(modificationsController != null) {
                modificationsController.SaveAndCloseAction.SetButtonType(ButtonType.Default);
            }
            DialogController dialogController = Frame.GetController<DialogController>();
            if(dialogController != null) {
                dialogController.AcceptAction.SetButtonType(ButtonType.Default);
            }
        }
    }
}
