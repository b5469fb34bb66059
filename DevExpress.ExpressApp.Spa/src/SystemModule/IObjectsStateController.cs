/*
 * Contract for capturing an objects state and later restoring it into a given object space and
 * current object.
 */
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.SystemModule;

namespace DevExpress.ExpressApp.Spa.SystemModule {
    public interface IObjectsStateController {
        ObjectsState GetState();
        void RestoreState(ObjectsState objectsState, IObjectSpace objectSpace, object currentObject);
    }
}
