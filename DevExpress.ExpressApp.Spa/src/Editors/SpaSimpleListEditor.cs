/*
 * Minimal list editor that emits an empty client list with the id main-list, and has no selection,
 * refresh or data binding.
 */
using System.Collections;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Spa.Model;

namespace DevExpress.ExpressApp.Spa.Editors {
    public class SpaSimpleListEditor : ListEditor {
        public SpaSimpleListEditor() {
        }
        public SpaSimpleListEditor(IModelListView model) : base(model) {
        }
        public override SelectionType SelectionType {
            get {
                return SelectionType.None;
            }
        }
        /// <summary>
        /// Returns a new empty list on each call, in line with SelectionType None.
        /// </summary>
        public override IList GetSelectedObjects() {
            return new ArrayList();
        }
        public override void Refresh() {
        }
        protected override void AssignDataSourceToControl(object dataSource) {
        }
        protected override object CreateControlsCore() {
            List list = new List();
            list.Id = "main-list";
            return list;
        }
    }
}
