/*
 * Deletes objects with AutoCommit switched on, so each delete is committed at once.
 */
using DevExpress.ExpressApp.SystemModule;

namespace DevExpress.ExpressApp.Spa.SystemModule {
    public class SpaDeleteObjectsViewController : DeleteObjectsViewController {
        public SpaDeleteObjectsViewController() {
            AutoCommit = true;
        }
    }
}
