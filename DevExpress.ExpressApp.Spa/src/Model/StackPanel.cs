/*
 * Models a titled panel that holds child components, with string settings for orientation and
 * vertical and horizontal alignment. Each value is kept in the base class under its JSON name.
 */
using Newtonsoft.Json;

namespace DevExpress.ExpressApp.Spa.Model {
    public class StackPanel : TitledComponent {
        public StackPanel() {
            Type = "stackPanel";
            // The panel starts with an empty list stored under "components" rather than none, so
            // children can be added right after construction.
            Components = new System.Collections.Generic.List<Component>();
        }
        /// <summary>
        /// The generic List is fully qualified because this file has no using directive for
        /// System.Collections.Generic.
        /// </summary>
        [JsonProperty(PropertyName = "components")]
        public System.Collections.Generic.List<Component> Components {
            get {
                return GetPropertyValue<System.Collections.Generic.List<Component>>("components");
            }
            set {
                SetPropertyValue("components", value);
            }
        }
        [JsonProperty(PropertyName = "orientation")]
        public string Orientation {
            get {
                return GetPropertyValue<string>("orientation");
            }
            set {
                SetPropertyValue("orientation", value);
            }
        }
        [JsonProperty(PropertyName = "verticalAlign")]
        public string VerticalAlign {
            get {
                return GetPropertyValue<string>("verticalAlign");
            }
            set {
                SetPropertyValue("verticalAlign", value);
            }
        }
        [JsonProperty(PropertyName = "horizontalAlign")]
        public string HorizontalAlign {
            get {
                return GetPropertyValue<string>("horizontalAlign");
            }
            set {
                SetPropertyValue("horizontalAlign", value);
            }
        }
    }
}
