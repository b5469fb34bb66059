/*
 * A component typed "icon" that keeps its image source string under "src" in the property
 * dictionary.
 */
using Newtonsoft.Json;
using System;

namespace DevExpress.ExpressApp.Spa.Model {
    public class Icon : Component {
        public Icon() {
            Type = "icon";
        }

        [JsonProperty(PropertyName = "src")]
        public string Src
        {
            get { return GetPropertyValue<string>("src"); }
            set { SetPropertyValue("src", value); }
        }
    }
}
