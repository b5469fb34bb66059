/*
 * Limits save, save-and-close, save-and-new and cancel to detail views. It adds an explicit commit
 * after the base save steps and a rollback-then-close for cancel.
 */
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;

namespace DevExpress.ExpressApp.Spa.SystemModule {
    public class SpaModificationsController: ModificationsController {
        protected override void OnActivated() {
            base.OnActivated();
            bool isDetailView = View is DetailView;
            // Each action's Active list gets the same named item. In any non-detail view that item
            // is false, which keeps these actions inactive.
            SaveAction.Active.SetItemValue("OnlyForDetailView", isDetailView);
            SaveAndCloseAction.Active.SetItemValue("OnlyForDetailView", isDetailView);
            SaveAndNewAction.Active.SetItemValue("OnlyForDetailView", isDetailView);
            CancelAction.Active.SetItemValue("OnlyForDetailView", isDetailView);
        }
        protected override void Save(SimpleActionExecuteEventArgs args) {
            base.Save(args);
            ObjectSpace.CommitChanges();
        }
        protected override void SaveAndClose(SimpleActionExecuteEventArgs args) {
            base.SaveAndClose(args);
            ObjectSpace.CommitChanges();
            View.Close();
        }
        protected override void Cancel(SimpleActionExecuteEventArgs args) {
            // Does not call the base handler. It discards pending changes and then closes the
            // view.
            ObjectSpace.Rollback();
            View.Close();
        }
    }
}
