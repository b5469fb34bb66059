/*
 * An editor typed "xaf-enumListItem" that keeps an enum type name under "enumType", the same key
 * SelectBox uses for its own enum type name.
 */
using System;
using DevExpress.ExpressApp.Spa.Model;
using Newtonsoft.Json;
using DevExpress.ExpressApp.Spa.Model.Utils;

namespace DevExpress.ExpressApp.Spa.SpaModel {
    public class EnumListItem : Editor {
        public EnumListItem() {
            Type = "xaf-enumListItem";
        }
        [JsonProperty(PropertyName = "enumType")]
        public string EnumType {
            get { return GetPropertyValue<string>("enumType"); }
            set { SetPropertyValue("enumType", value); }
        }
    }
}
