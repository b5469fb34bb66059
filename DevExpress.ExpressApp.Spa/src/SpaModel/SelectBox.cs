/*
 * An editor typed "xaf-enum" whose dictionary holds a list of items, the display and value
 * expression names, a default value, an enum type name and a clear-button flag. Items are plain
 * SelectBoxItem objects written through their own attribute names, so each one appears as an
 * object with text, value and icon fields.
 */
using System;
using System.Collections.Generic;
using DevExpress.ExpressApp.Spa.Model;
using Newtonsoft.Json;
using DevExpress.ExpressApp.Spa.Model.Utils;

namespace DevExpress.ExpressApp.Spa.SpaModel {
    public class SelectBox : Editor {
        public SelectBox() {
            Type = "xaf-enum";
        }
        [JsonProperty(PropertyName = "items")]
        public List<SelectBoxItem> Items {
            // Returns null until a list is assigned. Changing the returned list changes the stored
            // one, because the dictionary holds the same reference.
            get { return GetPropertyValue<List<SelectBoxItem>>("items"); }
            set { SetPropertyValue("items", value); }
        }
        [JsonProperty(PropertyName = "displayExpr")]
        public string DisplayExpr {
            get { return GetPropertyValue<string>("displayExpr"); }
            set { SetPropertyValue("displayExpr", value); }
        }
        [JsonProperty(PropertyName = "valueExpr")]
        public string ValueExpr {
            get { return GetPropertyValue<string>("valueExpr"); }
            set { SetPropertyValue("valueExpr", value); }
        }
        [JsonProperty(PropertyName = "defaultValue")]
        public string DefaultValue {
            get { return GetPropertyValue<string>("defaultValue"); }
            set { SetPropertyValue("defaultValue", value); }
        }
        [JsonProperty(PropertyName = "enumType")]
        public string EnumType {
            get { return GetPropertyValue<string>("enumType"); }
            set { SetPropertyValue("enumType", value); }
        }
        [JsonProperty(PropertyName = "showClearButton")]
        public bool ShowClearButton {
            // An unset flag returns false through default(bool), so callers cannot tell false from
            // never-set. Only an assigned value is present in the serialized dictionary.
            get { return GetPropertyValue<bool>("showClearButton"); }
            set { SetPropertyValue("showClearButton", value); }
        }
    }
    public class SelectBoxItem {
        [JsonProperty(PropertyName = "text")]
        public string Text { get; set; }
        [JsonProperty(PropertyName = "value")]
        public object Value { get; set; }
        [JsonProperty(PropertyName = "icon")]
        public string Icon { get; set; }
    }
}
