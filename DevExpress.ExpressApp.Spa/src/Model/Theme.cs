/*
 * Plain theme settings serialized with Newtonsoft. Unlike the component models, it uses
 * auto-properties, and Name travels under the JSON key "themeName".
 */
using Newtonsoft.Json;

namespace DevExpress.ExpressApp.Spa.Model {
    public class Theme {
        [JsonProperty(PropertyName = "themeName")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "appearance")]
        public string Appearance { get; set; }
        [JsonProperty(PropertyName = "primaryColor")]
        public string PrimaryColor { get; set; }
        [JsonProperty(PropertyName = "backgroundColor")]
        public string BackgroundColor { get; set; }
        [JsonProperty(PropertyName = "onPrimaryColor")]
        public string OnPrimaryColor { get; set; }
    }
}
