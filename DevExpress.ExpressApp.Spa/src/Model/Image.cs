/*
 * Image editor model that sets its client type and adds a src string, stored and serialized under
 * the key "src".
 */
using Newtonsoft.Json;

namespace DevExpress.ExpressApp.Spa.Model {
    public class Image : Editor {
        public Image() {
            Type = "xaf-image";
        }
        [JsonProperty(PropertyName = "src")]
        public string Src {
            get {
                return GetPropertyValue<string>("src");
            }
            set {
                SetPropertyValue("src", value);
            }
        }
    }
}
