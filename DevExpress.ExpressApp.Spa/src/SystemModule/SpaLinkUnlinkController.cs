/*
 * A link/unlink controller with AutoCommit on. It also switches an Auto lookup mode to all items
 * with search, and it deactivates the Link action while the nested list's master object is still
 * new.
 */
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Persistent.Base;


namespace DevExpress.ExpressApp.Spa.SystemModule {
    public class SpaLinkUnlinkController : LinkUnlinkController {
        public SpaLinkUnlinkController() {
            AutoCommit = true;
        }
        protected override void OnActivated() {
            base.OnActivated();
            if(LookUpEditorHelper != null && LookUpEditorHelper.EditorMode == DevExpress.Persistent.Base.LookupEditorMode.Auto) {
                this.LookUpEditorHelper.EditorMode = DevExpress.Persistent.Base.LookupEditorMode.AllItemsWithSearch;
            }
            if(Frame != null) {
                // The casts expect the frame's view to be a ListView backed by a
                // PropertyCollectionSource; any other view throws InvalidCastException.
                LinkAction.Active["NotNew"] = !ObjectSpace.IsNewObject(((PropertyCollectionSource)((ListView)Frame.View).CollectionSource).MasterObject);
            }
        }
    }
}
