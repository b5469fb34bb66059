/*
 * Property editor for enumeration members: inside a grid column it produces an enum list item, and
 * elsewhere a select box bound to the current object property.
 */
using System;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Spa.Model;
using DevExpress.ExpressApp.Spa.SpaModel;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Utils.Reflection;

namespace DevExpress.ExpressApp.Spa.Editors {
    public class SpaEnumPropertyEditor : SpaPropertyEditor {
        private bool isNullable;
        public SpaEnumPropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model) {
            isNullable = TypeHelper.IsNullable(MemberInfo.MemberType);
            // For nullable enum members with no placeholder from the model, the standard
            // null-value caption is used, so an empty selection still shows text.
            if (isNullable && string.IsNullOrEmpty(NullText)) {
                NullText = CaptionHelper.NullValueText;
            }
        }
        protected override Editor CreateEditor() {
            // A column model means the editor renders in a grid cell, where only the enum type
            // name is sent.
            if (Model is IModelColumn) {
                return new EnumListItem() { EnumType = MemberInfo.MemberType.FullName };
            }
            return new SelectBox() {
                DisplayExpr = "text",
                ValueExpr = "value",
                DefaultValue = BindToCurrentObjectProperty(),
                EnumType = MemberInfo.MemberType.FullName
            };
        }
    }
}
