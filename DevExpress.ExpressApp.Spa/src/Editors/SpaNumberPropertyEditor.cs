/*
 * Number editor whose minimum and maximum come from the member's underlying numeric type.
 */
using System;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Spa.Model;
using DevExpress.ExpressApp.Spa.SpaModel;

namespace DevExpress.ExpressApp.Spa.Editors {
    public class SpaNumberPropertyEditor : SpaPropertyEditor {
        public SpaNumberPropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model) {
        }
        protected override Editor CreateEditor() {
            // Reads the static MinValue and MaxValue fields by reflection; for example, Int32
            // gives -2147483648 to 2147483647. A type without these fields makes GetField return
            // null, and GetValue then throws.
            Type underlyingType = GetUnderlyingType();
            return new NumberBox() {
                Max = underlyingType.GetField("MaxValue").GetValue(0),
                Min = underlyingType.GetField("MinValue").GetValue(0)
            };
        }
    }
}
