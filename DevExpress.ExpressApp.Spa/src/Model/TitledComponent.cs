/*
 * Adds a title string to Component, stored under "title". Grid, StackPanel and ViewConfig inherit
 * it.
 */
using Newtonsoft.Json;

namespace DevExpress.ExpressApp.Spa.Model {
    public class TitledComponent : Component {
        [JsonProperty(PropertyName = "title")]
        public string Title {
            get {
                return GetPropertyValue<string>("title");
            }
            set {
                SetPropertyValue("title", value);
            }
        }
    }
}
