/*
 * Supplies the base model store's master dictionary through a value manager under a fixed key. The
 * dictionary therefore lives wherever that value manager keeps its value, rather than in a field
 * of this instance.
 */
using DevExpress.ExpressApp.Model.Core;
using DevExpress.Persistent.Base;

namespace DevExpress.ExpressApp.Spa {
    public class SpaModelMultipleMasterStore : ModelMultipleMasterStore {
        const string StoreName = "SpaModelMultipleMasterStore";
        protected override System.Collections.Generic.Dictionary<ModelNode, ModelMultipleMasterStoreItem> MasterStore {
            get {
                IValueManager<System.Collections.Generic.Dictionary<ModelNode, ModelMultipleMasterStoreItem>> valueManager = ValueManager.GetValueManager<System.Collections.Generic.Dictionary<ModelNode, ModelMultipleMasterStoreItem>>(StoreName);
                System.Collections.Generic.Dictionary<ModelNode, ModelMultipleMasterStoreItem> localStoreDictionary = valueManager.Value;
                // The first read under the key creates an empty dictionary and stores it, so later
                // reads get that same instance.
                if(localStoreDictionary == null) {
                    localStoreDictionary = new System.Collections.Generic.Dictionary<ModelNode, ModelMultipleMasterStoreItem>();
                    valueManager.Value = localStoreDictionary;
                }
                return localStoreDictionary;
            }
        }
    }
}
