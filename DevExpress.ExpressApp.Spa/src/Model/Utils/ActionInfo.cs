/*
 * Pairs two configuration dictionaries, a base one and a client one, behind read-only properties.
 * The constructor keeps the given references, so later changes to either dictionary show through.
 */
using System.Collections.Generic;

namespace DevExpress.ExpressApp.Spa.Model.Utils {
    class ActionInfo {
        private IDictionary<string, object> baseConfig;
        private IDictionary<string, object> clientConfig;
        public ActionInfo(IDictionary<string, object> baseConfig, IDictionary<string, object> clientConfig) {
            this.baseConfig = baseConfig;
            this.clientConfig = clientConfig;
        }
        public IDictionary<string, object> BaseConfig { get { return baseConfig; } }
        public IDictionary<string, object> ClientConfig { get { return clientConfig; } }
    }
}
