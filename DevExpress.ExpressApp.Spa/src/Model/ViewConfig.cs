/*
 * Models a view's configuration: the inherited title, the id of the widget to focus, a pane name,
 * the child components, the parameters and free-form popup options, each kept in the base class
 * under its JSON name.
 */
using Newtonsoft.Json;


namespace DevExpress.ExpressApp.Spa.Model {
    public class ViewConfig : TitledComponent {
        [JsonProperty(PropertyName = "autoFocusWidgetId")]
        public string AutoFocusWidgetId {
            get {
                return GetPropertyValue<string>("autoFocusWidgetId");
            }
            set {
                SetPropertyValue("autoFocusWidgetId", value);
            }
        }
        [JsonProperty(PropertyName = "pane")]
        public string Pane {
            get {
                return GetPropertyValue<string>("pane");
            }
            set {
                SetPropertyValue("pane", value);
            }
        }
        /// <summary>
        /// Components and Params fully qualify the generic List because this file has no using
        /// directive for System.Collections.Generic.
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
        [JsonProperty(PropertyName = "params")]
        public System.Collections.Generic.List<Parameter> Params {
            get {
                return GetPropertyValue<System.Collections.Generic.List<Parameter>>("params");
            }
            set {
                SetPropertyValue("params", value);
            }
        }
        /// <summary>
        /// A concrete Dictionary&lt;string, object&gt;, so popup options are open-ended key/value
        /// pairs rather than typed properties. Newtonsoft writes each entry as a JSON member.
        /// </summary>
        [JsonProperty(PropertyName = "popupOptions")]
        public System.Collections.Generic.Dictionary<string, object> PopupOptions {
            get {
                return GetPropertyValue<System.Collections.Generic.Dictionary<string, object>>("popupOptions");
            }
            set {
                SetPropertyValue("popupOptions", value);
            }
        }
    }
}
