/*
 * An input typed "datebox" that keeps a picker format enum under "format" and a display format
 * string under "displayFormat".
 */
using Newtonsoft.Json;
using System;

namespace DevExpress.ExpressApp.Spa.Model {
    public class DateBox : Input {
        public DateBox() {
            Type = "datebox";
        }
        [JsonProperty(PropertyName = "format")]
        public PickerFormat PickerFormat
        {
            // Because the type is an enum, an unset value returns the zero value of PickerFormat
            // rather than null.
            get { return GetPropertyValue<PickerFormat>("format"); }
            set { SetPropertyValue("format", value); }
        }
        [JsonProperty(PropertyName = "displayFormat")]
        public string DisplayFormat
        {
            get { return GetPropertyValue<string>("displayFormat"); }
            set { SetPropertyValue("displayFormat", value); }
        }
    }
}
