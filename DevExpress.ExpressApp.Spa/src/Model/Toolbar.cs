/*
 * Toolbar variant with client type "xaf-toolbar" and a propertyName value. That property has no
 * JsonProperty attribute, unlike the other model properties.
 */
namespace DevExpress.ExpressApp.Spa.Model {
    public class Toolbar : BaseToolbar {
        public Toolbar() {
            Type = "xaf-toolbar";
        }
        public string PropertyName {
            get {
                return GetPropertyValue<string>("propertyName");
            }
            set {
                SetPropertyValue("propertyName", value);
            }
        }
    }
}
