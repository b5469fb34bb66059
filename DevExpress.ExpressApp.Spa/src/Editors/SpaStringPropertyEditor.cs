/*
 * String property editor that picks a text area, password box or single-line input from the model,
 * each limited to the member's maximum length.
 */
using System;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Spa.Model;

namespace DevExpress.ExpressApp.Spa.Editors {
    public class SpaStringPropertyEditor : SpaPropertyEditor {
        public SpaStringPropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model) {
        }
        protected override Editor CreateEditor() {
            Input input = null;
            // A row count above 1 takes priority over the password flag; for example, RowCount 3
            // with IsPassword set gives a text area of height 80.
            if (((IModelCommonMemberViewItem)Model).RowCount > 1) {
                input = new TextArea();
                input.SetPropertyValue("height", "80");
            }
            else if (((IModelCommonMemberViewItem)Model).IsPassword) {
                input = new Passbox();
            }
            else {
                input = new Input();
            }
            input.MaxLength = MaxLength;
            return input;
        }
    }
}
