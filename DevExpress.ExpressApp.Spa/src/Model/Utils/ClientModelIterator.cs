/*
 * Walks a source client model, a tree of dictionaries, components and lists, in step with a second
 * tree and an optional third, pairing nodes by their "id" entry and properties by name. A pair of
 * nodes enters at ProcessLeafCore. Matching ids send each source property through the
 * ProcessProperty overloads, which dispatch on the value's shape and recurse into nested
 * dictionaries and collections. A counterpart missing from the second tree is looked for in the
 * third, which then takes the second tree's place. Derived classes supply every outcome through
 * the abstract hooks, and the aggregateDelegate is passed along unchanged for them to use.
 */
using System.Collections;
using System.Collections.Generic;
using System;

namespace DevExpress.ExpressApp.Spa.Model.Utils {
    abstract class ClientModelIterator {
        protected void ProcessLeafCore(IDictionary<string, object> source, IDictionary<string, object> secondComponentInfo, IDictionary<string, object> thirdComponentInfo, Action<object> aggregateDelegate) {
            // Object.Equals treats two missing ids as equal and compares boxed values by Equals,
            // so "a" against "a" goes to ProcessLeaf, while "a" against "b", or a boxed int 5
            // against a boxed long 5, goes to ProcessMismatchComponents. secondComponentInfo must
            // not be null, because its id is read directly; every call in this class passes a
            // non-null one.
            if(Object.Equals(GetKeyValue(source), GetKeyValue(secondComponentInfo))) {
                ProcessLeaf(source, secondComponentInfo, thirdComponentInfo, aggregateDelegate);
            }
            else {
                ProcessMismatchComponents(source, secondComponentInfo, thirdComponentInfo, aggregateDelegate);
            }
        }
        protected abstract void ProcessMismatchComponents(IDictionary<string, object> source, IDictionary<string, object> secondComponentInfo, IDictionary<string, object> thirdComponentInfo, Action<object> aggregateDelegate);
        protected virtual void ProcessLeaf(IDictionary<string, object> source, IDictionary<string, object> secondComponentInfo, IDictionary<string, object> thirdComponentInfo, Action<object> aggregateDelegate) {
            // The keys are copied first so that a ProcessProperty override may add or remove
            // entries of source during the walk. Changing a Dictionary while enumerating its live
            // Keys throws.
            List<string> names = new List<string>(source.Keys);
            foreach(string name in names) {
                ProcessProperty(source, name, source[name], secondComponentInfo, thirdComponentInfo, aggregateDelegate);
            }
        }
        /// <summary>
        /// Hook for a scalar source value: anything that is not a dictionary, component or list,
        /// including null.
        /// </summary>
        protected abstract void ProcessLeafProperty(IDictionary<string, object> source, string propertyName, object propertyValue, IDictionary<string, object> secondTreeComponentInfo, IDictionary<string, object> thirdTreeComponentInfo, Action<object> aggregateDelegate);
        /// <summary>
        /// Hook for a nested dictionary found in neither the second nor the third tree.
        /// </summary>
        protected abstract void ProcessProperty(IDictionary<string, object> source, object propertyValue, Action<object> aggregateDelegate);
        protected virtual void ProcessProperty(IDictionary<string, object> source, string propertyName, object propertyValue, IDictionary<string, object> secondComponentInfo, IDictionary<string, object> thirdComponentInfo, Action<object> aggregateDelegate) {
            // The order of the checks decides the route: dictionaries first, then components, then
            // lists. A string, though enumerable, is not an IList, so it is handled as a leaf.
            if(propertyValue is IDictionary<string, object>) {
                ProcessProperty(source, propertyName, (IDictionary<string, object>)propertyValue, secondComponentInfo, thirdComponentInfo, aggregateDelegate);
            }
            else if(propertyValue is BaseComponent) {
                ProcessProperty(source, propertyName, (BaseComponent)propertyValue, secondComponentInfo, thirdComponentInfo, aggregateDelegate);
            }
            else if(propertyValue is IList) {
                ProcessProperty(source, propertyName, (IList)propertyValue, secondComponentInfo, thirdComponentInfo, aggregateDelegate);
            }
            else {
                ProcessLeafProperty(source, propertyName, propertyValue, secondComponentInfo, thirdComponentInfo, aggregateDelegate);
            }
        }
        /// <summary>
        /// Unwraps a component to its Values dictionary and continues as for a nested dictionary,
        /// so components and raw dictionaries are compared alike.
        /// </summary>
        protected void ProcessProperty(IDictionary<string, object> source, string propertyName, BaseComponent propertyValue, IDictionary<string, object> secondTreeComponentInfo, IDictionary<string, object> thirdTreeComponentInfo, Action<object> aggregateDelegate) {
            ProcessProperty(source, propertyName, propertyValue.Values, secondTreeComponentInfo, thirdTreeComponentInfo, aggregateDelegate);
        }
        protected virtual void ProcessProperty(IDictionary<string, object> source, string propertyName, IDictionary<string, object> propertyValue, IDictionary<string, object> secondTreeComponentInfo, IDictionary<string, object> thirdTreeComponentInfo, Action<object> aggregateDelegate) {
            Object secondValue;
            // secondTreeComponentInfo must be non-null here. thirdTreeComponentInfo may be null,
            // because FindValueByName accepts null.
            secondTreeComponentInfo.TryGetValue(propertyName, out secondValue);
            // The second tree's value is normalized to a dictionary. The third tree's value is
            // used only if it already is an IDictionary<string, object>, with no conversion.
            IDictionary<string, object> secondTreeElement = ConvertToDataElement(secondValue);
            IDictionary<string, object> thirdTreeElement = FindValueByName(propertyName, thirdTreeComponentInfo) as IDictionary<string, object>;
            // With a second counterpart, the value is compared against both the second and the
            // third. With only a third counterpart, the third takes the second's place and there
            // is no further fallback. With neither, the dictionary goes to the single-value
            // ProcessProperty hook. Example: the source has settings {id: 1}, the second node
            // lacks settings and the third has settings {id: 1}, which gives
            // ProcessLeafCore(source value, third value, null).
            if(secondTreeElement == null) {
                if(thirdTreeElement != null) {
                    ProcessLeafCore(propertyValue, thirdTreeElement, null, aggregateDelegate);
                }
                else {
                    ProcessProperty(source, (object)propertyValue, aggregateDelegate);
                }
            }
            else {
                ProcessLeafCore(propertyValue, secondTreeElement, thirdTreeElement, aggregateDelegate);
            }
        }
        /// <summary>
        /// Pairs the source list with the lists stored under the same name in the other trees. A
        /// counterpart that is not an IList counts as absent.
        /// </summary>
        void ProcessProperty(IDictionary<string, object> source, string propertyName, IList collection, IDictionary<string, object> secondTreeComponentInfo, IDictionary<string, object> thirdTreeComponentInfo, Action<object> aggregateDelegate) {
            Object secondValue = null;
            secondTreeComponentInfo.TryGetValue(propertyName, out secondValue);
            ProcessCollectionCore(source, collection, secondValue as IList, FindValueByName(propertyName, thirdTreeComponentInfo) as IList, aggregateDelegate);
        }
        void ProcessCollectionCore(IDictionary<string, object> source, IList collection, IList secondCollection, IList thirdCollection, Action<object> aggregateDelegate) {
            // With no counterpart list anywhere, the whole list goes to the list-level hook, even
            // when it is empty. With a counterpart, an empty source list produces no calls at all.
            if(secondCollection == null && thirdCollection == null) {
                ProcessCollection(source, collection, aggregateDelegate);
            }
            else {
                if(collection.Count > 0) {
                    ProcessCollection(source, collection, secondCollection, thirdCollection, aggregateDelegate);
                }
            }
        }
        protected virtual void ProcessCollection(IDictionary<string, object> source, IList collection, IList secondCollection, IList thirdCollection, Action<object> aggregateDelegate) {
            // Items that are neither components nor dictionaries are skipped silently.
            for(int count = 0; count < collection.Count; count++) {
                IDictionary<string, object> collectionItem = null;
                if(collection[count] is BaseComponent) {
                    collectionItem = ((BaseComponent)collection[count]).Values;
                }
                else if(collection[count] is IDictionary<string, object>) {
                    collectionItem = ((IDictionary<string, object>)collection[count]);
                }
                if(collectionItem != null) {
                    // Each item is matched by id: first in the second list, paired with the third
                    // list's match or null; failing that, in the third list alone; failing both,
                    // it goes to ProcessSingleCollectionItem. Example: the source holds "new" and
                    // "save", the second list holds "save" and the third holds "new". "save" is
                    // compared with the second's "save", and "new" with the third's "new".
                    IDictionary<string, object> secondClientModel = FindItemByKey(GetKeyValue(collectionItem), secondCollection);
                    if(secondClientModel != null) {
                        ProcessLeafCore(collectionItem, secondClientModel, FindItemByKey(GetKeyValue(collectionItem), thirdCollection), aggregateDelegate);
                    }
                    else {
                        IDictionary<string, object> baseClientModel = FindItemByKey(GetKeyValue(collectionItem), thirdCollection);
                        if(baseClientModel != null) {
                            ProcessLeafCore(collectionItem, baseClientModel, null, aggregateDelegate);
                        }
                        else {
                            ProcessSingleCollectionItem(source, collectionItem, aggregateDelegate);
                        }
                    }
                }
            }
        }
        protected abstract void ProcessSingleCollectionItem(IDictionary<string, object> source, IDictionary<string, object> collectionItem, Action<object> aggregateDelegate);
        /// <summary>
        /// Hook for a whole source list when neither other tree has a list under that name.
        /// </summary>
        protected abstract void ProcessCollection(IDictionary<string, object> source, IList collection, Action<object> aggregateDelegate);
        /// <summary>
        /// A null dictionary and a missing key both give null, which lets the third tree be absent
        /// at any depth.
        /// </summary>
        protected object FindValueByName(string propertyName, IDictionary<string, object> componentInfo) {
            if(componentInfo != null) {
                object result;
                componentInfo.TryGetValue(propertyName, out result);
                return result;
            }
            return null;
        }
        protected IDictionary<string, object> ConvertToDataElement(object source) {
            if(source != null) {
                if(source is BaseComponent) {
                    return ((BaseComponent)source).Values;
                }
                if(source is IDictionary<string, object>) {
                    return (IDictionary<string, object>)source;
                }
                // Any other object is turned into a JObject and converted back to a dictionary
                // through JsonSerializationHelper. JObject.FromObject throws if the value
                // serializes to a JSON primitive or array rather than an object.
                return (IDictionary<string, object>)new JsonSerializationHelper().JTokenToObject(Newtonsoft.Json.Linq.JObject.FromObject(source));
            }
            return null;
        }
        /// <summary>
        /// The "id" entry is the node's key. A missing id reads as null, so nodes without ids match
        /// each other. source itself must not be null.
        /// </summary>
        protected object GetKeyValue(IDictionary<string, object> source) {
            object result;
            source.TryGetValue("id", out result);
            return result;
        }
        /// <summary>
        /// A linear scan that returns the first match, so with duplicate ids the later items are
        /// never found. Components are compared through their Id property and dictionaries through
        /// their "id" entry; a component match returns its Values. A null list or no match gives
        /// null.
        /// </summary>
        IDictionary<string, object> FindItemByKey(object key, IList items) {
            if(items != null) {
                IDictionary<string, object> result = null;
                foreach(object item in items) {
                    if(item is BaseComponent) {
                        if(!Object.Equals(((BaseComponent)item).Id, key)) {
                            continue;
                        }
                        result = ((BaseComponent)item).Values;
                        break;
                    }
                    else if(CheckDataElementKey(item, key)) {
                        result = (IDictionary<string, object>)item;
                        break;
                    }
                }
                return result;
            }
            return null;
        }
        bool CheckDataElementKey(object item, object key) {
            return item is IDictionary<string, object> && Object.Equals(key, GetKeyValue((IDictionary<string, object>)item));
        }
    }
}
