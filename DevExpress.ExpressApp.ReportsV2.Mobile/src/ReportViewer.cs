/*
 * Describes the client-side report viewer component, of type "reportviewer", that is sent to the
 * mobile client. Each property is stored in the component's key-value indexer under the same key
 * as its JSON property name, so the serialized name and the stored key stay identical.
 */
using System;
using DevExpress.ExpressApp.Mobile.MobileModel;
using Newtonsoft.Json;

namespace DevExpress.ExpressApp.ReportsV2.Mobile {
    public class ReportViewer : CustomComponent {
        public ReportViewer() {
            Type = "reportviewer";
        }
        [JsonProperty(PropertyName = "reportKeyPropertyName")]
        public string ReportKeyPropertyName {
            // TryGetValue is used for reading, so an unset value is returned rather than raising.
            get { return TryGetValue<string>("reportKeyPropertyName"); }
            set { this["reportKeyPropertyName"] = value; }
        }
        [JsonProperty(PropertyName = "reportHandlerUri")]
        public string ReportHandlerUri {
            get { return TryGetValue<string>("reportHandlerUri"); }
            set { this["reportHandlerUri"] = value; }
        }
        [JsonProperty(PropertyName = "customizeFunction")]
        public string OnCustomize {
            get { return TryGetValue<string>("customizeFunction"); }
            set { this["customizeFunction"] = value; }
        }
        [JsonProperty(PropertyName = "beforeInitializeFunction")]
        public string BeforeInitialize {
            get { return TryGetValue<string>("beforeInitializeFunction"); }
            set { this["beforeInitializeFunction"] = value; }
        }
    }
}
