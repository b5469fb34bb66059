/*
 * Supplies a DateBox editor for a member. The DateBox gets the member's DisplayFormat, and the
 * picker kind is chosen from that same format string.
 */
using System;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Spa.Model;

namespace DevExpress.ExpressApp.Spa.Editors {
    public class SpaDateTimePropertyEditor : SpaPropertyEditor {
        public SpaDateTimePropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model) { }
        /// <summary>
        /// Maps a format name to a picker kind. Date-only names such as "shortDate" or "year" give
        /// Date, and time-only names such as "shortTime" give Time. "default", null, and any custom
        /// or unlisted string fall to DateTime. Matching is exact and case-sensitive, so
        /// "ShortDate" gives DateTime.
        /// </summary>
        protected internal static PickerFormat GetPickerType(string displayFormat) {
            switch(displayFormat) {
                case "longDate":
                case "monthAndDay":
                case "monthAndYear":
                case "quarterAndYear":
                case "shortDate":
                case "day":
                case "dayOfWeek":
                case "month":
                case "quarter":
                case "year":
                    return PickerFormat.Date;
                case "longTime":
                case "shortTime":
                case "millisecond":
                case "second":
                case "minute":
                case "hour":
                    return PickerFormat.Time;
                case "default":
                default:
                    return PickerFormat.DateTime;
            }
        }
        protected override Editor CreateEditor() {
            return new DateBox() {
                DisplayFormat = DisplayFormat,
                PickerFormat = GetPickerType(DisplayFormat)
            };
        }
        /// <summary>
        /// Always reports true, whatever the member's type or format.
        /// </summary>
        public override bool CanFormatPropertyValue { get { return true; } }
    }
}
