/*
 * Records property values and collection membership changes of persistent objects in an
 * ObjectsState, then writes them back onto objects loaded into an object space. Each entry in the
 * store is a dictionary that holds the type's full name under ObjectTypeKey and the object's key,
 * or NewObjectKeyMarker for a new object, under ObjectKeyMarker, plus one entry per recorded
 * property or collection. Entries are filled by StorePropertyValue, by StoreNewObject and by the
 * collection observers that StartCollectionsTracking attaches. SetState can load a captured state
 * instead, but only into an empty store. RestoreObjectsState first loads every target object, then
 * writes the values back, marks the changed objects modified and raises ObjectsStateRestored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Spa;
using DevExpress.ExpressApp.Spa.Utils;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using DevExpress.Xpo.Helpers;
using System.Linq;
using DevExpress.ExpressApp.Core;
using DevExpress.ExpressApp.Localization;
using DevExpress.ExpressApp.Utils.Reflection;

namespace DevExpress.ExpressApp.Spa {
   public class ObjectsStateManager : IDisposable {
        /// <summary>
        /// Key under which each entry keeps the object's key value, as read from the type's key
        /// member.
        /// </summary>
        public const string ObjectKeyMarker = "_!ObjectKey!_";
        /// <summary>
        /// Stored in place of a key for objects that are still new; all new objects of one type
        /// share the single entry that carries this marker.
        /// </summary>
        public const string NewObjectKeyMarker = "_!NewObjectKey!_";
        /// <summary>
        /// Key that holds the type's FullName, which DeserializeType turns back into a Type on
        /// restore.
        /// </summary>
        public const string ObjectTypeKey = "!ObjectType!";
        /// <summary>
        /// GetState hands out this same instance, so callers see later changes to it.
        /// </summary>
        private ObjectsState store = new ObjectsState();
        private bool isDisposed;
        protected internal event EventHandler<ObjectsStateRestoredEventArgs> ObjectsStateRestored;
        /// <summary>
        /// Maps each master object whose collections are observed to its observers, so tracking can
        /// be stopped for one object or for all of them.
        /// </summary>
        private IDictionary<object, IList<CollectionObserver>> trackingObjects = new
                                                     Dictionary<object, IList<CollectionObserver>>(10);
        /// <summary>
        /// Appends a new entry that holds only type and key; it is reached through GetObjectStore,
        /// which reuses an existing entry for the same type and key.
        /// </summary>
        private IDictionary<string, object> CreateObjectStore(object keyValue, Type objType) {
            IDictionary<string, object> info = new Dictionary<string, object>();
            FillObjectStore(info, keyValue, objType);
            store.Add(info);
            return info;
        }
        private Type DeserializeType(object typeName) {
            return (Type)JsonSerializationHelper.ConvertTo(typeName, typeof(Type));
        }
        /// <summary>
        /// Stored values may have been through JSON serialization, so they are converted to the
        /// member's declared type before assignment.
        /// </summary>
        private object DeserializeValue(object sourceValue, IMemberInfo memberInfo) {
            return JsonSerializationHelper.ConvertTo(sourceValue, memberInfo.MemberType);
        }
        private void FillObjectStore(IDictionary<string, object> objectStore, object objKey, Type objType) {
            objectStore[ObjectTypeKey] = objType.FullName;
            objectStore[ObjectKeyMarker] = objKey;
        }
        /// <summary>
        /// Linear search over all entries; both the type name and the key must match under
        /// object.Equals, and null is returned when nothing matches.
        /// </summary>
        private IDictionary<string, object> FindObjectStore(object keyValue, Type objType) {
            IDictionary<string, object> result = null;
            string objTypeFullName = objType.FullName;
            foreach(IDictionary<string, object> objectData in store) {
                if(Equals(objectData[ObjectTypeKey], objTypeFullName) && Equals(objectData[ObjectKeyMarker], keyValue)) {
                    result = objectData;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// The key is read through the type info, or replaced by the marker when isNewObj is set;
        /// non-persistent types return null, and no entry is ever created here.
        /// </summary>
        protected internal IDictionary<string, object> FindObjectStore(object obj, bool isNewObj = false) {
            ITypeInfo objectTypeInfo = XafTypesInfo.Instance.FindTypeInfo(obj.GetType());
            if(objectTypeInfo.IsPersistent) {
                object keyValue = isNewObj ? NewObjectKeyMarker : objectTypeInfo.KeyMember.GetValue(obj);
                return FindObjectStore(keyValue, objectTypeInfo.Type);
            }
            return null;
        }
        /// <summary>
        /// A stored property name that the type no longer has raises InvalidOperationException with
        /// a localized PropertyNotFound message, and this ends the restore.
        /// </summary>
        private IMemberInfo GetMemberInfo(string propertyName, ITypeInfo loadedObjectTypeInfo) {
            IMemberInfo memberInfo = loadedObjectTypeInfo.FindMember(propertyName);
            if(memberInfo == null) {
                throw new InvalidOperationException(
                   ExceptionLocalizerTemplate<SystemExceptionResourceLocalizer, ExceptionId>.GetExceptionMessage(ExceptionId.PropertyNotFound,
                                                                                                                   propertyName, loadedObjectTypeInfo.Type.FullName));
            }
            return memberInfo;
        }
        /// <summary>
        /// New objects have no usable key yet, so they are filed under NewObjectKeyMarker.
        /// </summary>
        private IDictionary<string, object> GetObjectStore(object targetObject, Type objType, bool isNewObject) {
            object keyValue;
            if(!isNewObject)
                keyValue = BaseObjectSpace.GetKeyValue(XafTypesInfo.Instance, targetObject);
            else
                keyValue = NewObjectKeyMarker;
            return GetObjectStore(keyValue, objType);
        }
        private IDictionary<string, object> GetObjectStore(object keyValue, Type objType) {
            IDictionary<string, object> res = FindObjectStore(keyValue, objType);
            if(res == null) {
                res = CreateObjectStore(keyValue, objType);
            }
            return res;
        }
        private object LoadObject(IDictionary<string, object> objectPreviousStateData, IObjectSpace os, object possibleNewObjToRestoreState, out ITypeInfo loadedObjectTypeInfo) {
            Type loadedObjectType = DeserializeType(objectPreviousStateData[ObjectTypeKey]);
            object objectkey = objectPreviousStateData[ObjectKeyMarker];
            return LoadObject(loadedObjectType, objectkey, os, possibleNewObjToRestoreState, out loadedObjectTypeInfo);
        }
        private object LoadObject(Type loadedObjectType, object objectkey, IObjectSpace os) {
            ITypeInfo loadedObjectTypeInfo;
            return LoadObject(loadedObjectType, objectkey, os, null, out loadedObjectTypeInfo);
        }
        /// <summary>
        /// For a new-object entry: with no candidate it creates a fresh instance in the object
        /// space's session only when IsNeedToTrackObjectCreating is set, and with a candidate it
        /// returns it only if the runtime type equals the stored type exactly, so a subclass does
        /// not match. Otherwise the stored key is converted to the key member's type and fetched by
        /// key. Null means the entry is skipped by RestoreObjectState.
        /// </summary>
        private object LoadObject(Type loadedObjectType, object objectkey, IObjectSpace os, object possibleNewObjToRestoreState, out ITypeInfo loadedObjectTypeInfo) {
            loadedObjectTypeInfo = XafTypesInfo.Instance.FindTypeInfo(loadedObjectType);
            if(Equals(objectkey, NewObjectKeyMarker)) {
                if(possibleNewObjToRestoreState == null) {
                    if(IsNeedToTrackObjectCreating) {
                        // The cast to ISessionProvider holds because RestoreObjectsState only
                        // loads objects after it has checked that interface.
                        return TypeHelper.CreateInstance(loadedObjectType, ((ISessionProvider)os).Session);
                    }
                } else if(loadedObjectType == possibleNewObjToRestoreState.GetType()) {
                    return possibleNewObjToRestoreState;
                }
            } else {
                object objectIdForLoad = DeserializeValue(objectkey, loadedObjectTypeInfo.KeyMember);
                return os.GetObjectByKey(loadedObjectType, objectIdForLoad);
            }
            return null;
        }
        protected internal void StorePropertyValue(object targetObject, ITypeInfo targetObjectTypeInfo, string propertyName, object propertyValue, bool isNewObject) {
            IDictionary<string, object> info = GetObjectStore(targetObject, targetObjectTypeInfo.Type, isNewObject);
            // Overwrites any earlier value, so only the latest value for each property is kept.
            info[propertyName] = propertyValue;
        }
        /// <summary>
        /// After isObjectChanged becomes true, later members are assigned without comparing; the
        /// value is always written, even when it is equal to the current one.
        /// </summary>
        protected virtual void RestoreValue(IMemberInfo memberInfo, object targetObject, object newValue, ref bool isObjectChanged) {
            if(!isObjectChanged) {
                object currentValue = memberInfo.GetValue(targetObject);
                isObjectChanged = !Equals(currentValue, newValue);
            }
            memberInfo.SetValue(targetObject, newValue);
        }
        private void RestoreObjectState(object targetObject, ITypeInfo targetObjectTypeInfo, IObjectSpace os, IDictionary<string, object> objectPreviousStateData, List<object> changedObjects, Session s) {
            if(targetObject != null) {
                bool isObjectChanged = false;
                IDictionary<IMemberInfo, object> collectionsDataToRestore = null;
                try {
                    // Plain and reference members are written while the session is in
                    // write-activity state; collections are collected here and replayed only after
                    // Leave.
                    SessionStateStack.Enter(s, SessionState.WriteActivity);
                    foreach (var propertyData in objectPreviousStateData) {
                        if (propertyData.Key != ObjectKeyMarker && propertyData.Key != ObjectTypeKey) {
                            IMemberInfo memberInfo = GetMemberInfo(propertyData.Key, targetObjectTypeInfo);
                            // A non-null value for a member typed as a persistent object is a
                            // stored key, so the referenced object is loaded by key; a null value
                            // goes to the last branch and through DeserializeValue.
                            if (propertyData.Value != null && typeof(IXPSimpleObject).IsAssignableFrom(memberInfo.MemberType)) {
                                object refGenericObj = LoadObject(memberInfo.MemberType, propertyData.Value, os);
                                RestoreValue(memberInfo, targetObject, refGenericObj, ref isObjectChanged);
                            } else if (typeof(XPBaseCollection).IsAssignableFrom(memberInfo.MemberType)) {
                                if (collectionsDataToRestore == null) {
                                    collectionsDataToRestore = new Dictionary<IMemberInfo, object>();
                                }
                                // The value is the item-key-to-change dictionary built by
                                // CollectionObserver_CollectionChanged.
                                collectionsDataToRestore[memberInfo] = propertyData.Value;
                            } else {
                                RestoreValue(memberInfo, targetObject, DeserializeValue(propertyData.Value, memberInfo), ref isObjectChanged);
                            }
                        }
                    }
                }
                finally {
                    SessionStateStack.Leave(s, SessionState.WriteActivity);
                }
                if(collectionsDataToRestore != null) {
                    // Any recorded collection data counts as a change, even if replaying it leaves
                    // the membership as it was.
                    isObjectChanged = true;
                    RestoreCollections(targetObject, collectionsDataToRestore, os, s, changedObjects);
                }
                if(!isObjectChanged) {
                    // An entry for a new object counts as changed even when every restored value
                    // equals the current one, so the new object is still marked modified.
                    isObjectChanged = objectPreviousStateData[ObjectKeyMarker].ToString() == NewObjectKeyMarker;
                }
                if(isObjectChanged) {
                    changedObjects.Add(targetObject);
                }
            }
        }
        /// <summary>
        /// For each collection and each recorded item, the item is loaded by key and the add or
        /// remove is applied again, with the collection's changed events suspended and then resumed
        /// in finally.
        /// </summary>
        private void RestoreCollections(object masterObject, IDictionary<IMemberInfo, object> collectionsDataToRestore, IObjectSpace os, Session s, IList<object> changedObjects) {
            foreach (var collectionData in collectionsDataToRestore) {
                Dictionary<object, XPCollectionChangedType> changedObjectsData = collectionData.Value as Dictionary<object, XPCollectionChangedType>;
                IMemberInfo collectionMemberInfo = collectionData.Key;
                IList collection = (IList)collectionMemberInfo.GetValue(masterObject);
                // The item type comes from the first generic argument, so the member type must be
                // a generic collection type.
                Type itemsType = collectionMemberInfo.MemberType.GetGenericArguments()[0];
                foreach(var changedObjectData in changedObjectsData) {
                    object changedObject = os.GetObjectByKey(itemsType, changedObjectData.Key);
                    XPBaseCollection collectionToSuspend = null;
                    bool isObjectStateChanging = false;
                    // When the other side of the association is a single reference, adding or
                    // removing changes the item itself, so the item is reported modified and the
                    // change runs in write-activity state. When the other side is a collection,
                    // that collection's events are suspended as well.
                    if(collectionMemberInfo.AssociatedMemberInfo != null) {
                        if(typeof(IXPSimpleObject).IsAssignableFrom(collectionMemberInfo.AssociatedMemberInfo.MemberType)) {
                            isObjectStateChanging = true;
                            changedObjects.Add(changedObject);
                        } else if(typeof(XPBaseCollection).IsAssignableFrom(collectionMemberInfo.AssociatedMemberInfo.MemberType)) {
                            collectionToSuspend = collectionMemberInfo.AssociatedMemberInfo.GetValue(changedObject) as XPBaseCollection;
                            collectionToSuspend.SuspendChangedEvents();
                            changedObjects.Add(changedObject);
                        }
                    }
                    try {
                        ((XPBaseCollection)collection).SuspendChangedEvents();
                        if (isObjectStateChanging) {
                            SessionStateStack.Enter(s, SessionState.WriteActivity);
                        }
                        if (changedObjectData.Value == XPCollectionChangedType.AfterAdd) {
                            collection.Add(changedObject);
                        } else if (changedObjectData.Value == XPCollectionChangedType.AfterRemove) {
                            collection.Remove(changedObject);
                        } else {
                            // The observer handler only records adds and removes, so any other
                            // value throws.
                            throw new InvalidOperationException();
                        }
                    } finally {
                        if (isObjectStateChanging) {
                            SessionStateStack.Leave(s, SessionState.WriteActivity);
                        }
                        ((XPBaseCollection)collection).ResumeChangedEvents();
                        if (collectionToSuspend != null) {
                            collectionToSuspend.ResumeChangedEvents();
                        }
                    }
                    
                }
            }
        }
        /// <summary>
        /// The entry is emptied but refilled with type and current key, so it stays in the store
        /// and is reused. Only the entry found by the real key is affected, never the new-object
        /// entry.
        /// </summary>
        public void ClearObjectState(object targetObject) {
            IDictionary<string, object> objectStore = FindObjectStore(targetObject);
            if (objectStore != null) {
                objectStore.Clear();
                ITypeInfo objectTypeInfo = XafTypesInfo.Instance.FindTypeInfo(targetObject.GetType());
                object objectKeyValue = objectTypeInfo.KeyMember.GetValue(targetObject);
                FillObjectStore(objectStore, objectKeyValue, objectTypeInfo.Type);
            }           
        }
        /// <summary>
        /// Drops every entry; collection observers in trackingObjects are not touched.
        /// </summary>
        public void ClearState() {
            store.Clear();
        }
        /// <summary>
        /// Called after SetModified has run for each changed object; the default does nothing.
        /// </summary>
        protected virtual void OnObjectStateSetModified(IList<object> modifiedObjects) {
        }
        protected virtual void OnObjectsStateRestored(IObjectSpace objectSpace) {
            if(ObjectsStateRestored != null) {
                ObjectsStateRestored(this, new ObjectsStateRestoredEventArgs(objectSpace));
            }
        }
        /// <summary>
        /// All entries are resolved to objects before any value is written. If the object space has
        /// no Session, nothing is restored, but ObjectsStateRestored is still raised.
        /// </summary>
        public void RestoreObjectsState(IObjectSpace os, object newObject = null) {
            ISessionProvider objectSpaceWithSession = os as ISessionProvider;
            if (objectSpaceWithSession != null) {
                Session s = objectSpaceWithSession.Session;
                List<object> modifiedObjects = new List<object>(store.Count);
                List<ObjectStateData> emptyObjectsData = new List<ObjectStateData>(store.Count);
                foreach (var obj in store) {
                    ITypeInfo objTypeInfo;
                    // newObject is offered to each new-object entry and is used only by the one
                    // whose stored type matches it.
                    object loadedObj = LoadObject(obj, os, newObject, out objTypeInfo);
                    emptyObjectsData.Add(new ObjectStateData(loadedObj, objTypeInfo, obj));
                }
                foreach (var objData in emptyObjectsData) {
                    RestoreObjectState(objData.Obj, objData.ObjectTypeInfo, os, objData.ObjectState, modifiedObjects, s); 
                }
                for (int i = 0; i < modifiedObjects.Count; i++) {
                    os.SetModified(modifiedObjects[i]);
                }
                OnObjectStateSetModified(modifiedObjects);
            }
            OnObjectsStateRestored(os);
        }
        /// <summary>
        /// When false, new-object entries are skipped on restore unless a matching newObject is
        /// passed.
        /// </summary>
        public bool IsNeedToTrackObjectCreating { get; set; }
        /// <summary>
        /// Does not merge: the store must be empty, so call ClearState first; a null state leaves
        /// it empty.
        /// </summary>
        public void SetState(ObjectsState objectsState) {
            if(store.Count > 0) {
                throw new InvalidOperationException("objectsState should be empty before restoring");
            }
            if(objectsState != null) {
                foreach(var objState in objectsState) {
                    store.Add(objState);
                }
            }
        }
        /// <summary>
        /// Empty names are ignored, and a new object needs saveDataForNewObject or
        /// InvalidOperationException is thrown. Only members that exist, are writable, are not
        /// stream-typed and are not one side of an association are recorded; any other member, and
        /// any non-persistent type, is silently ignored.
        /// </summary>
        public void StorePropertyValue(object targetObject, string propertyName, IObjectSpace os, bool saveDataForNewObject = false) {
            if(string.IsNullOrEmpty(propertyName)) {
                return;
            }
            bool isNewObject =  os.IsNewObject(targetObject);
            if(!saveDataForNewObject && isNewObject) {
                throw new InvalidOperationException("Cannot save the new object state because the 'saveDataForNewObject' parameter is not set to 'true'.");
            }
            ITypeInfo targetObjectTypeInfo = XafTypesInfo.Instance.FindTypeInfo(targetObject.GetType());
            if(targetObjectTypeInfo.IsPersistent) {
                IMemberInfo memberInfo = targetObjectTypeInfo.FindMember(propertyName);
                if(memberInfo != null && !memberInfo.IsReadOnly &&
                    !StreamHelper.IsStreamingType(memberInfo.MemberType) &&
                    memberInfo.AssociatedMemberInfo == null) {
                    object propertyValue = memberInfo.GetValue(targetObject);
                    // A reference to another persistent object is stored as that object's key; for
                    // example, an Order whose Customer has key 5 stores Customer -> 5. If the
                    // referenced object is itself new, nothing is stored for the property.
                    if(propertyValue != null && typeof(IXPSimpleObject).IsAssignableFrom(memberInfo.MemberType)) {
                        if(!os.IsNewObject(propertyValue)) {
                            object objectKeyVal = BaseObjectSpace.GetKeyValue(XafTypesInfo.Instance, propertyValue);
                            StorePropertyValue(targetObject, targetObjectTypeInfo, propertyName, objectKeyVal,
                                    isNewObject);
                        }
                        return;
                    }
                    StorePropertyValue(targetObject, targetObjectTypeInfo, propertyName, propertyValue,
                                    isNewObject);
                    return;
                }
            }
        }
        public ObjectsState GetState() {
            // Returns the live store, not a copy.
            return store;
        }
        /// <summary>
        /// Makes sure a new-object entry exists for the type, so a restore can create or reuse a
        /// new object even when no property was stored.
        /// </summary>
        public void StoreNewObject(object targetObject) {
            ITypeInfo targetObjectTypeInfo = XafTypesInfo.Instance.FindTypeInfo(targetObject.GetType());
            if(targetObjectTypeInfo.IsPersistent) {
                GetObjectStore(targetObject, targetObjectTypeInfo.Type, true);
            }
        }
        /// <summary>
        /// Pairs a loaded object, which may be null, with its type info and stored entry between
        /// the load pass and the restore pass of RestoreObjectsState.
        /// </summary>
        private class ObjectStateData {
            private object obj;
            private ITypeInfo objectTypeInfo;
            private IDictionary<string, object> objectState;

            public ObjectStateData(object obj, ITypeInfo objectTypeInfo, IDictionary<string, object> objectState) {
                this.obj = obj;
                this.objectTypeInfo = objectTypeInfo;
                this.objectState = objectState;
            }
            public object Obj {
                get { return obj; }
            }
            public ITypeInfo ObjectTypeInfo {
                get { return objectTypeInfo; }
            }
            public IDictionary<string, object> ObjectState {
                get { return objectState; }
            }
        }
        
        /// <summary>
        /// Subscribes once per master object and ignores repeated calls; the dictionary is keyed by
        /// the object itself, so its Equals and GetHashCode decide what counts as the same object.
        /// </summary>
        public void StartCollectionsTracking(object masterObject) {
            IList<CollectionObserver> listOfProps;
            if(!trackingObjects.TryGetValue(masterObject, out listOfProps)) {
                listOfProps = new List<CollectionObserver>();
                trackingObjects[masterObject] = listOfProps;
                SubscribeOnCollectionChanged(masterObject, listOfProps);
            }
        }
        protected internal void StopCollectionsTracking(object masterObject) {
            IList<CollectionObserver> listOfProps;
            if(trackingObjects.TryGetValue(masterObject, out listOfProps)) {
                UnsubscribeOnCollectionChanged(listOfProps);
                trackingObjects.Remove(masterObject);
            }
        }
        public void StopCollectionsTracking() {
            if(trackingObjects.Count > 0) {
                // The keys are copied first because StopCollectionsTracking(object) removes
                // entries from the dictionary during the loop.
                List<object> objectsList = new List<object>(trackingObjects.Keys);
                foreach(object obj in objectsList) {
                    StopCollectionsTracking(obj);
                }
                trackingObjects.Clear();
            }
        }
        /// <summary>
        /// One observer is created per member whose type derives from XPBaseCollection; the
        /// collection value is read now, so the observer watches that instance.
        /// </summary>
        private void SubscribeOnCollectionChanged(object masterObject, IList<CollectionObserver> listOfProps) {          
            ITypeInfo masterObjType = XafTypesInfo.Instance.FindTypeInfo(masterObject.GetType());
            foreach(IMemberInfo memberInfo in masterObjType.Members) {
                if(typeof(XPBaseCollection).IsAssignableFrom(memberInfo.MemberType)) {
                    XPBaseCollection prop = (XPBaseCollection) memberInfo.GetValue(masterObject);
                    CollectionObserver observer = new CollectionObserver(masterObject, memberInfo.Name, prop);
                    observer.CollectionChanged += CollectionObserver_CollectionChanged;
                    listOfProps.Add(observer);
                    observer.Subscribe();
                }
            }
        }

        /// <summary>
        /// Keeps the net membership change for each item key. The first add or remove is stored,
        /// and a later opposite operation cancels it. Example: removing item 7 stores 7 -&gt;
        /// AfterRemove, and adding 7 back deletes that record, so nothing is replayed. A repeat of
        /// the same operation keeps the first record.
        /// </summary>
        private void CollectionObserver_CollectionChanged(object sender, CollectionChangedEventArgs e) {
            if(e.CollectionChangedArgs.CollectionChangedType == XPCollectionChangedType.AfterAdd
            || e.CollectionChangedArgs.CollectionChangedType == XPCollectionChangedType.AfterRemove) {
                // The entry is located by the master's current key, so the master must already
                // have one.
                IDictionary<string, object> objectState = GetObjectStore(e.MasterObject, e.MasterObject.GetType(), false);
                object colObj;
                Dictionary<object, XPCollectionChangedType> propsDict;
                if(objectState.TryGetValue(e.CollectionName, out colObj)) {
                    propsDict = (Dictionary<object, XPCollectionChangedType>) colObj;
                }
                else {
                    propsDict = new Dictionary<object, XPCollectionChangedType>();
                    objectState[e.CollectionName] = propsDict;
                }
                object changedObjKey = BaseObjectSpace.GetKeyValue(XafTypesInfo.Instance, e.CollectionChangedArgs.ChangedObject);
                if(!propsDict.ContainsKey(changedObjKey)) {
                    propsDict[changedObjKey] = e.CollectionChangedArgs.CollectionChangedType;
                }
                else {
                    XPCollectionChangedType previousChangeType = propsDict[changedObjKey];
                    XPCollectionChangedType complementaryOperation = e.CollectionChangedArgs.CollectionChangedType ==
                                                                     XPCollectionChangedType.AfterRemove
                                                                         ? XPCollectionChangedType.AfterAdd
                                                                         : XPCollectionChangedType.AfterRemove;
                    if(previousChangeType == complementaryOperation) {
                        propsDict.Remove(changedObjKey);
                    }
                }
            }
        }
        
        
        /// <summary>
        /// Detaches the handler and disposes each observer.
        /// </summary>
        private void UnsubscribeOnCollectionChanged(IList<CollectionObserver> listOfProps) {
            foreach(CollectionObserver observer in listOfProps) {
                observer.CollectionChanged -= CollectionObserver_CollectionChanged;
                observer.Dispose();
            }
        }
        /// <summary>
        /// Only the first call does any work; after it trackingObjects is null, so the tracking
        /// methods cannot be used after disposal.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if(!isDisposed) {
                if (disposing) {
                    StopCollectionsTracking();
                    trackingObjects = null;
                } 
                isDisposed = true;
            }
        }
        /// <summary>
        /// Explicit implementation, so callers need an IDisposable reference or a using statement.
        /// </summary>
        void IDisposable.Dispose() {
            Dispose(true);
        }
    }
}
