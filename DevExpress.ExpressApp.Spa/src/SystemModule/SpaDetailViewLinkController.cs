/*
 * While active, it listens for commits of the view's object space and then commits the linked list
 * view's object space too. That way, objects saved here are also saved where the list lives.
 */
using DevExpress.ExpressApp.SystemModule;
using System;


namespace DevExpress.ExpressApp.Spa.SystemModule {
    public class SpaDetailViewLinkController : DetailViewLinkController {
        private void ObjectSpace_Committed(object sender, EventArgs e) {
            // A link with no list view, or one whose list view is already disposed, is skipped
            // instead of committing through a dead view.
            if(this.IsLinkInitialized()) {
                this.Link.ListView.ObjectSpace.CommitChanges();
            }
        }

        private bool IsLinkInitialized() {
            return Link != null && Link.ListView != null && !Link.ListView.IsDisposed;
        }
        protected override void OnActivated() {
            base.OnActivated();
            ObjectSpace.Committed += this.ObjectSpace_Committed;
        }
        protected override void OnDeactivated() {
            base.OnDeactivated();
            // The detach mirrors OnActivated, so a deactivated controller stops forwarding
            // commits.
            ObjectSpace.Committed -= this.ObjectSpace_Committed;
        }
    }
}
