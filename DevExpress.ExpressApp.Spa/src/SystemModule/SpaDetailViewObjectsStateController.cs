/*
 * Records property changes made in a detail view's object space in an ObjectsStateManager, so the
 * state can be read out and later restored through IObjectsStateController. Activation subscribes
 * to the view's object space and records the current object if it is new. A commit or a full
 * reload clears all tracked state, while a single object reload clears only that object. Changes
 * are kept for the current object and for any other object that is not new.
 */
using System;

namespace DevExpress.ExpressApp.Spa.SystemModule {
    public class SpaDetailViewObjectsStateController : ViewController<DetailView>, IObjectsStateController {
        public SpaDetailViewObjectsStateController() {
            // The manager is created here, before any activation, so GetState and RestoreState
            // work on an inactive controller. A subclass override of CreateObjectsStateManager
            // runs before the subclass's own constructor body.
            objectsStateManager = CreateObjectsStateManager();
        }
        private void Subscribe(IObjectSpace os) {
            os.ObjectChanged += ObjectSpace_ObjectChanged;
            os.Committed += ObjectSpace_Committed;
            os.Reloaded += ObjectSpace_Reloaded;
            os.ObjectReloaded += ObjectSpace_ObjectReloaded;
        }
        private void Unsubscribe(IObjectSpace os) {
            os.ObjectChanged -= ObjectSpace_ObjectChanged;
            os.Committed -= ObjectSpace_Committed;
            os.Reloaded -= ObjectSpace_Reloaded;
            os.ObjectReloaded -= ObjectSpace_ObjectReloaded;
        }
        private void ObjectSpace_Reloaded(object sender, EventArgs e) {
            objectsStateManager.ClearState();
        }
        private void ObjectSpace_Committed(object sender, EventArgs e) {
            objectsStateManager.ClearState();
        }
        private void ObjectSpace_ObjectReloaded(object sender, ObjectManipulatingEventArgs e) {
            objectsStateManager.ClearObjectState(e.Object);
        }
        private void ObjectSpace_ObjectChanged(object sender, ObjectChangedEventArgs e) {
            TraceObjectChange((IObjectSpace)sender, e.Object, e.PropertyName);
        }
        protected virtual void TraceObjectChange(IObjectSpace os, object obj, string propertyName) {
            // Example: a change to a new object other than the current one is ignored. A change to
            // the current object is stored whether it is new or not, and the objIsCurrent flag is
            // passed along with it.
            bool objIsCurrent = object.Equals(View.CurrentObject, obj);
            if(objIsCurrent || !View.ObjectSpace.IsNewObject(obj))
                objectsStateManager.StorePropertyValue(obj, propertyName, os, objIsCurrent);
        }
        protected override void OnActivated() {
            base.OnActivated();
            Subscribe(View.ObjectSpace);
            // A current object that is new is registered with the manager, which works because the
            // manager tracks object creation.
            if(View.CurrentObject != null && View.ObjectSpace.IsNewObject(View.CurrentObject)) {
                ObjectsStateManager.StoreNewObject(View.CurrentObject);
            }
        }

        protected override void OnDeactivated() {
            base.OnDeactivated();
            Unsubscribe(View.ObjectSpace);
        }
        protected virtual ObjectsStateManager CreateObjectsStateManager() {
            // Creation tracking is turned on so that StoreNewObject in OnActivated has an effect.
            return new ObjectsStateManager() { IsNeedToTrackObjectCreating = true };
        }
        protected internal ObjectsStateManager ObjectsStateManager {
            get { return objectsStateManager; }
        }

        void IObjectsStateController.RestoreState(ObjectsState objectsState, IObjectSpace objectSpace, object currentObject) {
            // The supplied state replaces the manager's own before it is applied, so the restore
            // uses exactly what the caller passed in.
            objectsStateManager.SetState(objectsState);
            objectsStateManager.RestoreObjectsState(objectSpace, currentObject);
        }
        ObjectsState IObjectsStateController.GetState() {
            return objectsStateManager.GetState();
        }

        private ObjectsStateManager objectsStateManager;
    }
}
