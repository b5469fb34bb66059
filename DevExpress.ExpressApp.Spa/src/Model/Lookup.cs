/*
 * Models a lookup editor. It holds a property name, display and search expressions, a search
 * switch and a data source, each kept as a base-class value.
 */
using Newtonsoft.Json;

namespace DevExpress.ExpressApp.Spa.Model {
    public class Lookup : Editor {
        public Lookup() {
            Type = "xaf-lookup";
        }
        [JsonProperty(PropertyName = "propertyName")]
        public string PropertyName {
            get {
                return GetPropertyValue<string>("propertyName");
            }
            set {
                SetPropertyValue("propertyName", value);
            }
        }
        /// <summary>
        /// The C# name and the stored key differ: DisplayExpression reads and writes "displayExpr",
        /// matching its JSON name rather than its property name. SearchExpression does the same
        /// with "searchExpr".
        /// </summary>
        [JsonProperty(PropertyName = "displayExpr")]
        public string DisplayExpression {
            get {
                return GetPropertyValue<string>("displayExpr");
            }
            set {
                SetPropertyValue("displayExpr", value);
            }
        }
        [JsonProperty(PropertyName = "searchExpr")]
        public string SearchExpression {
            get {
                return GetPropertyValue<string>("searchExpr");
            }
            set {
                SetPropertyValue("searchExpr", value);
            }
        }
        /// <summary>
        /// Typed as dynamic, so callers can store a value of any type and member access on the
        /// result is bound at run time.
        /// </summary>
        [JsonProperty(PropertyName = "searchEnabled")]
        public dynamic SearchEnabled {
            get {
                return GetPropertyValue<dynamic>("searchEnabled");
            }
            set {
                SetPropertyValue("searchEnabled", value);
            }
        }
        [JsonProperty(PropertyName = "dataSource")]
        public DataSource DataSource {
            get {
                return GetPropertyValue<DataSource>("dataSource");
            }
            set {
                SetPropertyValue("dataSource", value);
            }
        }
    }
}
