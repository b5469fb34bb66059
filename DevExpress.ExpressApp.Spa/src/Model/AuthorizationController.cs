/*
 * Plain configuration classes that Newtonsoft serializes through their own attribute names, unlike
 * the dictionary-backed components. They cover per-device platform settings and an authorization
 * block with a login view, a global anonymous flag and per-view entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DevExpress.ExpressApp.Spa.Model {
    public class ApplicationConfig {
        public ApplicationConfig() {
        }

        [JsonProperty(PropertyName = "mobile")]
        public PlatformConfig Mobile { get; set; }

        [JsonProperty(PropertyName = "tablet")]
        public PlatformConfig Tablet { get; set; }

        [JsonProperty(PropertyName = "desktop")]
        public PlatformConfig Desktop { get; set; }
    }

    public class Authorization {
        public Authorization() {
            // Starts as an empty list so entries can be added without a null check. The public
            // setter can still replace it with null.
            Locations = new List<AuthorizationLocation>();
        }
        [JsonProperty(PropertyName = "loginView")]
        public string LoginView { get; set; }
        [JsonProperty(PropertyName = "allowAnonymous")]
        public bool AllowAnonymous { get; set; }
        [JsonProperty(PropertyName = "locations")]
        public List<AuthorizationLocation> Locations { get; set; }
    }

    public class AuthorizationLocation {
        [JsonProperty(PropertyName = "view")]
        public string View { get; set; }

        [JsonProperty(PropertyName = "allowAnonymous")]
        public bool AllowAnonymous { get; set; }
    }
}
