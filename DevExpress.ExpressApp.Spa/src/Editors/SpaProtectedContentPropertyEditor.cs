/*
 * Editor shown for a property whose content is protected. It renders only a label carrying the
 * model id, and creates no value editor.
 */
using System;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Spa.Model;

namespace DevExpress.ExpressApp.Spa.Editors {
    public class SpaProtectedContentPropertyEditor : SpaPropertyEditor, IProtectedContentEditor {
        public SpaProtectedContentPropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model) {
        }
        protected override object CreateControlCore() {
            Label label = new Label();
            label.Id = ((IModelLayoutElement)Model).Id;
            return label;
        }
        /// <summary>
        /// Returns null; CreateControlCore here builds the label itself and does not call
        /// CreateEditor.
        /// </summary>
        protected override Editor CreateEditor() {
            return null;
        }
        public string ProtectedContentText { get; set; }
    }
}
