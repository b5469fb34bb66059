/*
 * A store descriptor that keeps the name of its key field under "key".
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace DevExpress.ExpressApp.Spa.Model {
    public class Store : BaseComponent {
        public Store() {
        }
        [JsonProperty(PropertyName = "key")]
        [DefaultValue(typeof(string), "Oid")]
        public string Key
        {
            // Reads only the dictionary, so Key returns null until it is assigned.
            get { return GetPropertyValue<string>("key"); }
            set { SetPropertyValue("key", value); }
        }
    }
}
