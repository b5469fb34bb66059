/*
 * Common state for SPA list editors. Setup provides the collection source and application, and the
 * binding manager arrives through ISupportControlBinding. The selection is a list that is replaced
 * as a whole when keys come back from the client.
 */
using System.Collections;
using System.Collections.Generic;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;

namespace DevExpress.ExpressApp.Spa.Editors {
    public abstract class SpaListEditorBase : ListEditor, IComplexListEditor, ISupportControlBinding {
        protected BindingManager bindingManager;
        protected SpaApplication application;
        protected CollectionSourceBase collectionSource;
        private ArrayList selectedObjects = new ArrayList();
        public SpaListEditorBase(IModelListView model) : base(model) {
        }
        public override IList GetSelectedObjects() {
            return selectedObjects;
        }
        /// <summary>
        /// Resolves each client key, as a string, to an object of the editor's type through the
        /// collection source's object space. Keys that match no object are dropped, and selection
        /// change is raised even when the result is empty. Setup must have run first.
        /// </summary>
        public void RestoreSelectedObjects(IEnumerable<object> selectedObjectKeys) {
            ArrayList restoredObjects = new ArrayList();
            foreach (object key in selectedObjectKeys) {
                object obj = collectionSource.ObjectSpace.GetObjectByKey(ObjectTypeInfo.Type, collectionSource.ObjectSpace.GetObjectKey(ObjectTypeInfo.Type, key.ToString()));
                if (obj != null) {
                    restoredObjects.Add(obj);
                }
            }
            selectedObjects = restoredObjects;
            OnSelectionChanged();
        }
        public void Setup(CollectionSourceBase collectionSource, XafApplication application) {
            this.collectionSource = collectionSource;
            this.application = (SpaApplication)application;
        }
        void ISupportControlBinding.SetBindingManager(BindingManager bindingManager) {
            this.bindingManager = bindingManager;
        }
    }
}
