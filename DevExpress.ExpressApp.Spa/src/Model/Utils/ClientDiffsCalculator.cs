/*
 * Computes what a server-side model component changed relative to a default config and the
 * client's last known state. The base iterator's traversal calls the hooks overridden here with a
 * server node and its default and client counterparts. Each hook reports through a callback, and
 * the callbacks nest: property-level DiffInfo values collect into one dictionary per leaf, item
 * results collect into lists, and MakeDiffs keeps the last non-null dictionary. Anything found
 * equal reports nothing, so an unchanged component yields null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp.Spa.Model.Adapters;
using DevExpress.ExpressApp.Spa.Model.Utils;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Base;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Type = DevExpress.ExpressApp.Spa.Model.Type;

namespace DevExpress.ExpressApp.Spa.Model.Utils {
    internal class ClientDiffsCalculator : ClientModelIterator {
        /// <summary>
        /// One changed property of a leaf: the leaf's key value, the property name and the value to
        /// send.
        /// </summary>
        class DiffInfo {
            readonly string propertyName;
            readonly object keyPropertyValue;
            readonly object diff;

            public DiffInfo(object keyPropertyValue, string propertyName, object diff) {
                this.keyPropertyValue = keyPropertyValue;
                this.propertyName = propertyName;
                this.diff = diff;
            }

            public object KeyPropertyValue => keyPropertyValue;
            public string PropertyName => propertyName;
            public object Diff => diff;
        }
        /// <summary>
        /// Treats a null on either side as a match, so the caller compares the raw values with
        /// Equals; otherwise the runtime types must be identical.
        /// </summary>
        bool AreTypesEqual(object x, object y) {
            if (x == null || y == null || x == null && y != null || x != null && y == null) {
                return true;
            }
            return x.GetType() == y.GetType();
        }

        /// <summary>
        /// Starts a leaf's diff object, tagged with "id" when the leaf has a key so it can be
        /// matched; a null key gives an untagged object.
        /// </summary>
        private IDictionary<string, object> CreateDiffElement(object key) {
            IDictionary<string, object> result = new Dictionary<string, object>();
            if (key != null) {
                result["id"] = key;
            }
            return result;
        }
        /// <summary>
        /// Gathers every DiffInfo reported for this leaf into one dictionary, created on the first
        /// change; for example, changes to caption and visible give {id, caption, visible}. The
        /// store is passed on even when null, so a leaf with no changes reports null.
        /// </summary>
        protected override void ProcessLeaf(IDictionary<string, object> source, IDictionary<string, object> configInfo, IDictionary<string, object> clientInfo, Action<object> aggregateDelegate) {
            IDictionary<string, object> store = null;
            var action = new Action<object>((processorResult) => {
                DiffInfo diffInfo = (DiffInfo)processorResult;
                if (diffInfo != null) {
                    if (store == null) {
                        store = CreateDiffElement(diffInfo.KeyPropertyValue);
                    }
                    store[diffInfo.PropertyName] = diffInfo.Diff;
                }
            });
            base.ProcessLeaf(source, configInfo, clientInfo, action);
            aggregateDelegate(store);
        }
        protected override void ProcessProperty(IDictionary<string, object> component, string propertyName, object propertyValue, IDictionary<string, object> defaultConfigInfo, IDictionary<string, object> clientStateInfo, Action<object> aggregateDelegate) {
            // The id is the key that CreateDiffElement already writes, so it is not compared as a
            // property.
            if (propertyName != "id") {
                var action = new Action<object>((propertyProcessorResult) => {
                    aggregateDelegate(new DiffInfo(GetKeyValue(component), propertyName, propertyProcessorResult));
                });
                base.ProcessProperty(component, propertyName, propertyValue, defaultConfigInfo, clientStateInfo, action);
            }
        }
        /// <summary>
        /// When the trees do not line up, the whole server component is reported instead of a
        /// property diff.
        /// </summary>
        protected override void ProcessMismatchComponents(IDictionary<string, object> component, IDictionary<string, object> configInfo, IDictionary<string, object> clientInfo, Action<object> aggregateDelegate) {
            aggregateDelegate(component);
        }
        /// <summary>
        /// Forwards only non-null results for a nested object property, so an unchanged nested
        /// object adds no entry to the leaf.
        /// </summary>
        protected override void ProcessProperty(IDictionary<string, object> component, string propertyName, IDictionary<string, object> serverValue, IDictionary<string, object> defaultState, IDictionary<string, object> clientState, Action<object> aggregateDelegate) {
            var action = new Action<object>((processorResult) => {
                if (processorResult != null) {
                    aggregateDelegate(processorResult);
                }
            });
            base.ProcessProperty(component, propertyName, serverValue, defaultState, clientState, action);
        }
        protected override void ProcessProperty(IDictionary<string, object> component, object propertyValue, Action<object> aggregateDelegate) {
            object dataElement = ConvertToDataElement(propertyValue);
            if (dataElement != null) {
                aggregateDelegate(dataElement);
            }
        }
        /// <summary>
        /// Decides whether one property differs. A value in the client state takes priority over
        /// the default config. Nested objects on either path are turned into dictionaries and
        /// compared recursively, and a changed scalar reports the raw server value.
        /// </summary>
        protected override void ProcessLeafProperty(IDictionary<string, object> component, string propertyName, object propertyValue, IDictionary<string, object> defaultConfigInfo, IDictionary<string, object> clientStateInfo, Action<object> aggregateDelegate) {
            bool isChanged = false;
            object defaultValue = FindValueByName(propertyName, clientStateInfo);
            if (defaultValue != null) {
                if (defaultValue is IDictionary && propertyValue != null) {
                    IDictionary<string, object> serverValue = (IDictionary<string, object>)new JsonSerializationHelper().JTokenToObject(JObject.FromObject(propertyValue));
                    ProcessProperty(component, propertyName, serverValue, defaultConfigInfo, clientStateInfo, aggregateDelegate);
                }
                else {
                    // The server value is round-tripped through JSON before comparing; for
                    // example, an int 5 comes back as a long 5, which equals a long 5.
                    isChanged = !Object.Equals(defaultValue, JsonConvert.DeserializeObject(JsonConvert.SerializeObject(propertyValue)));
                }
            }
            else {
                // A property absent from the defaults counts as changed, because there is no
                // baseline for it.
                if (!defaultConfigInfo.TryGetValue(propertyName, out object configValue)) {
                    isChanged = true;
                }
                else {
                    if (propertyValue != null && (configValue is IDictionary || SimpleTypes.IsClass(propertyValue.GetType()))) {
                        isChanged = false;
                        var serverValue = (IDictionary<string, object>)new JsonSerializationHelper().JTokenToObject(JObject.FromObject(propertyValue));
                        ProcessProperty(component, propertyName, serverValue, defaultConfigInfo, clientStateInfo, aggregateDelegate);
                    }
                    else {
                        // Example: configValue 5L and server value 5 differ by type, so the else
                        // branch serializes 5, reads back 5L and finds them equal. Values of the
                        // same type, or a null on either side, are compared with Equals directly.
                        if (AreTypesEqual(configValue, propertyValue)) {
                            isChanged = !Object.Equals(configValue, propertyValue);
                        }
                        else {
                            isChanged = !Object.Equals(configValue, JsonConvert.DeserializeObject(JsonConvert.SerializeObject(propertyValue)));

                        }
                    }
                }
            }
            if (isChanged) {
                aggregateDelegate(propertyValue);
            }
        }
        /// <summary>
        /// Without baselines to compare against, the whole server collection is reported.
        /// </summary>
        protected override void ProcessCollection(IDictionary<string, object> component, IList serverCollection, Action<object> aggregateDelegate) {
            if (serverCollection != null) {
                aggregateDelegate(serverCollection);
            }
        }
        /// <summary>
        /// Collects the non-null per-item results into a list, created on first use with the server
        /// collection's size as its capacity. The list is reported only when at least one item
        /// differed.
        /// </summary>
        protected override void ProcessCollection(IDictionary<string, object> component, IList collection, IList defaultCollection, IList clientCollection, Action<object> aggregateDelegate) {
            IList diffCollection = null;
            var action = new Action<object>((processorResult) => {
                if (processorResult != null) {
                    if (diffCollection == null) {
                        diffCollection = new List<object>(collection.Count);
                    }
                    diffCollection.Add(processorResult);
                }
            });
            base.ProcessCollection(component, collection, defaultCollection, clientCollection, action);
            if (diffCollection != null) {
                aggregateDelegate(diffCollection);
            }
        }
        protected override void ProcessSingleCollectionItem(IDictionary<string, object> component, IDictionary<string, object> collectionItem, Action<object> aggregateDelegate) {
            aggregateDelegate(collectionItem);
        }

        /// <summary>
        /// The overloads unwrap BaseComponent values into dictionaries. The server tree is the
        /// first argument, the defaults the second and the client diffs the optional third.
        /// </summary>
        public IDictionary<string, object> MakeDiffs(BaseComponent component, BaseComponent configInfo, IDictionary<string, object> clientInfo = null) {
            return MakeDiffs(component, configInfo.Values, clientInfo);
        }
        public IDictionary<string, object> MakeDiffs(BaseComponent component, IDictionary<string, object> configInfo, IDictionary<string, object> clientInfo = null) {
            return MakeDiffs(component.Values, configInfo, clientInfo);
        }
        /// <summary>
        /// Keeps the last non-null dictionary reported by the traversal; null means no differences
        /// were found.
        /// </summary>
        public IDictionary<string, object> MakeDiffs(IDictionary<string, object> component, IDictionary<string, object> configInfo, IDictionary<string, object> clientInfo = null) {
            IDictionary<string, object> result = null;
            var action = new Action<object>((processorResult) => {
                if (processorResult != null) {
                    result = (IDictionary<string, object>)processorResult;
                }
            });
            ProcessLeafCore(component, configInfo, clientInfo, action);
            return result;
        }
    }
}
