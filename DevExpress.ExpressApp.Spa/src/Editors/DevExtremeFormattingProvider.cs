/*
 * Supplies default display formats for the DevExtreme client. A null type gets an empty string,
 * DateTime and DateTime? get "shortDate", and every other type gets null.
 */
using System;
using System.Linq.Expressions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.Utils;

namespace DevExpress.ExpressApp.Spa.Editors {
    public class DevExtremeFormattingProvider : FormattingProvider {
        public const string DateTimeDefaultDisplayFormat = "shortDate";
        protected override string GetDisplayFormatCore(Type type) {
            if(type == null) {
                return string.Empty;
            }
            // Unwraps Nullable<T>, so DateTime? is matched like DateTime.
            Type typeToCheck = Nullable.GetUnderlyingType(type) ?? type;
            if(typeToCheck == typeof(DateTime)) {
                return DateTimeDefaultDisplayFormat;
            }
            return null;
        }
    }
}
