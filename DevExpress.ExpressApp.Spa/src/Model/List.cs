/*
 * Models a list component bound to a data source. It has a grouping flag and two component lists,
 * one for groups and one for items, each kept as a base-class value under its JSON name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DevExpress.ExpressApp.Spa.Model {
    public class List : Component {
        public List() {
            Type = "xaf-list";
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
        [JsonProperty(PropertyName = "grouped")]
        public bool Grouped {
            get {
                return GetPropertyValue<bool>("grouped");
            }
            set {
                SetPropertyValue("grouped", value);
            }
        }
        /// <summary>
        /// List&lt;Component&gt; here resolves to the generic collection: the enclosing class List
        /// takes no type arguments, so name lookup moves on to System.Collections.Generic.
        /// </summary>
        [JsonProperty(PropertyName = "groupComponents")]
        public List<Component> GroupComponents {
            get {
                return GetPropertyValue<List<Component>>("groupComponents");
            }
            set {
                SetPropertyValue("groupComponents", value);
            }
        }
        [JsonProperty(PropertyName = "itemComponents")]
        public List<Component> ItemComponents {
            get {
                return GetPropertyValue<List<Component>>("itemComponents");
            }
            set {
                SetPropertyValue("itemComponents", value);
            }
        }
    }
}
