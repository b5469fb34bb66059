/*
 * Supplies a new Checkbox component each time the SpaPropertyEditor base asks CreateEditor for
 * this member's editor.
 */
using System;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Spa.Model;

namespace DevExpress.ExpressApp.Spa.Editors {
    public class SpaBooleanPropertyEditor : SpaPropertyEditor {
        public SpaBooleanPropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model) { }
        protected override Editor CreateEditor() {
            return new Checkbox();
        }
    }
}
