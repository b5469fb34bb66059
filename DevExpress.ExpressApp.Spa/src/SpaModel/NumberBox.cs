/*
 * An editor typed "numberbox" with optional lower and upper bounds.
 */
using System;
using DevExpress.ExpressApp.Spa.Model;
using Newtonsoft.Json;
using DevExpress.ExpressApp.Spa.Model.Utils;

namespace DevExpress.ExpressApp.Spa.SpaModel {
    public class NumberBox : Editor {
        [JsonProperty(PropertyName = "min")]
        public object Min {
            // Typed as object so any numeric type can be stored and serialized as it is. Both Min
            // and Max return null until they are set.
            get { return GetPropertyValue<object>("min"); }
            set { SetPropertyValue("min", value); }
        }
        [JsonProperty(PropertyName = "max")]
        public object Max {
            get { return GetPropertyValue<object>("max"); }
            set { SetPropertyValue("max", value); }
        }
        public NumberBox() {
            Type = "numberbox";
        }
    }
}
