// Stand-in for DevExpress XPO: Session, UnitOfWork and NestedUnitOfWork. A session keeps an
// identity map of the objects it loaded (one object per row), the objects made in it, changed
// and deleted; CommitChanges (or CommitTransaction) writes them to the data store in one store
// transaction, referenced new objects first.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    public enum LockingOption { None, Optimistic }

    public class Session : IDisposable
    {
        [ThreadStatic]
        private static Session loadingSession;
        private static Session defaultSession;

        private readonly object sync = new object();
        private readonly Dictionary<XPClassInfo, Dictionary<object, PersistentBase>> identityMap = new Dictionary<XPClassInfo, Dictionary<object, PersistentBase>>();
        private readonly Dictionary<XPClassInfo, List<PersistentBase>> loadedTables = new Dictionary<XPClassInfo, List<PersistentBase>>();
        private readonly List<PersistentBase> newObjects = new List<PersistentBase>();
        private readonly HashSet<PersistentBase> newSet = new HashSet<PersistentBase>(ReferenceComparer.Instance);
        private readonly HashSet<PersistentBase> changed = new HashSet<PersistentBase>(ReferenceComparer.Instance);
        private readonly HashSet<PersistentBase> deleted = new HashSet<PersistentBase>(ReferenceComparer.Instance);
        private StoreTransaction explicitTransaction;
        private bool inTransaction;
        private readonly IDisposable[] disposeOnDisconnect;

        public Session() : this(XpoDefault.GetDefaultDataLayer())
        {
        }

        /// <param name="disposeOnDisconnect">Disposed with the session (the objects that
        /// XpoDefault.GetDataLayer handed out with the layer).</param>
        public Session(IDataLayer layer, params IDisposable[] disposeOnDisconnect)
        {
            DataLayer = layer;
            this.disposeOnDisconnect = disposeOnDisconnect;
        }

        public static Session DefaultSession
        {
            get { return defaultSession ?? (defaultSession = new Session()); }
            set { defaultSession = value; }
        }

        public IDataLayer DataLayer { get; }
        public XPDictionary Dictionary => DataLayer.Dictionary;
        /// <summary>Kept for the callers; this stand-in does no optimistic lock check.</summary>
        public LockingOption LockingOption { get; set; } = LockingOption.Optimistic;
        protected virtual bool TracksChanges => inTransaction;

        internal bool IsLoadingObject => loadingSession == this;
        private DataLayerBase Layer => (DataLayerBase)DataLayer;

        public XPClassInfo GetClassInfo(Type classType) => Dictionary.GetClassInfo(classType);

        public XPQuery<T> Query<T>() => new XPQuery<T>(this);

        public T GetObjectByKey<T>(object id) => (T)GetObjectByKey(GetClassInfo(typeof(T)), id);

        public object GetObjectByKey(XPClassInfo classInfo, object id)
        {
            lock (sync)
            {
                XPClassInfo root = classInfo.Root;
                object key = XPMemberInfo.ChangeType(id, root.KeyProperty.MemberType);
                PersistentBase found;
                if (!MapOf(root).TryGetValue(key, out found))
                {
                    Layer.EnsureSchema(classInfo);
                    var rows = RunInStore(tx => Layer.Store.SelectRows(tx, root.Table, root.KeyProperty.MappingField, key), false);
                    found = rows.Count == 0 ? null : Materialize(root, rows[0]);
                }
                return found != null && classInfo.ClassType.IsInstanceOfType(found) ? found : null;
            }
        }

        public bool IsNewObject(object theObject)
        {
            lock (sync)
                return newSet.Contains((PersistentBase)theObject);
        }

        public void Save(object theObject)
        {
            var obj = (PersistentBase)theObject;
            if (TracksChanges)
                MarkChanged(obj);
            else
                Flush(new[] { obj }, new PersistentBase[0]);
        }

        public void Delete(object theObject)
        {
            var obj = (PersistentBase)theObject;
            if (TracksChanges)
                lock (sync)
                    deleted.Add(obj);
            else
                Flush(new PersistentBase[0], new[] { obj });
        }

        public void Delete(ICollection objects)
        {
            foreach (object o in objects.Cast<object>().ToList())
                Delete(o);
        }

        public void BeginTransaction()
        {
            inTransaction = true;
        }

        public void CommitTransaction()
        {
            FlushPending();
            inTransaction = false;
        }

        public void RollbackTransaction()
        {
            DropChanges();
            inTransaction = false;
        }

        /// <summary>Opens a store transaction that raw SQL and later commits join until
        /// ExplicitCommitTransaction.</summary>
        public void ExplicitBeginTransaction()
        {
            ExplicitBeginTransaction(IsolationLevel.Unspecified);
        }

        public void ExplicitBeginTransaction(IsolationLevel isolationLevel)
        {
            lock (sync)
            {
                if (explicitTransaction != null)
                    throw new InvalidOperationException("An explicit transaction is already open.");
                explicitTransaction = Layer.Store.BeginTransaction(true, isolationLevel);
            }
        }

        public void ExplicitCommitTransaction()
        {
            lock (sync)
            {
                if (explicitTransaction == null)
                    return;
                try
                {
                    FlushPending();
                    explicitTransaction.Commit();
                }
                finally
                {
                    explicitTransaction.Dispose();
                    explicitTransaction = null;
                }
            }
        }

        /// <summary>Runs SQL as given on the store's connection (inside the explicit transaction
        /// when one is open) and returns the number of rows it touched.</summary>
        public int ExecuteNonQuery(string sql)
        {
            lock (sync)
                return RunInStore(tx => Layer.Store.ExecuteNonQuery(tx, sql), true);
        }

        /// <summary>Creates or extends the tables of the given classes, as the data layer's
        /// AutoCreateOption allows.</summary>
        public void UpdateSchema(params Type[] types)
        {
            foreach (Type type in types)
            {
                XPClassInfo classInfo = GetClassInfo(type);
                if (classInfo.IsPersistent)
                    Layer.EnsureSchema(classInfo);
            }
        }

        public void UpdateSchema()
        {
            UpdateSchema(Dictionary.Classes.Select(c => c.ClassType).ToArray());
        }

        public NestedUnitOfWork BeginNestedUnitOfWork()
        {
            return new NestedUnitOfWork(this);
        }

        /// <summary>Forgets the loaded objects, so the next queries read them afresh.</summary>
        public void DropIdentityMap()
        {
            lock (sync)
            {
                identityMap.Clear();
                loadedTables.Clear();
            }
        }

        /// <summary>A session of this stand-in holds no connection between calls.</summary>
        public void Disconnect()
        {
        }

        public void Dispose()
        {
            lock (sync)
            {
                explicitTransaction?.Dispose();
                explicitTransaction = null;
                DropChanges();
                DropIdentityMap();
                foreach (IDisposable item in disposeOnDisconnect ?? new IDisposable[0])
                    item.Dispose();
            }
        }

        internal void RegisterNewObject(PersistentBase obj)
        {
            XPClassInfo classInfo = GetClassInfo(obj.GetType());
            if (!classInfo.IsPersistent)
                return;
            lock (sync)
                if (newSet.Add(obj))
                    newObjects.Add(obj);
            XPMemberInfo key = classInfo.KeyProperty;
            if (key.IsAutoGenerate && key.MemberType == typeof(Guid) && (Guid)key.GetValue(obj) == Guid.Empty)
                key.SetValue(obj, Guid.NewGuid());
        }

        public System.Collections.ICollection GetObjectsToSave() { lock (sync) return newObjects.Concat(changed).Where(o => !deleted.Contains(o)).Distinct().ToList(); }
        public System.Collections.ICollection GetObjectsToDelete() { lock (sync) return deleted.ToList(); }
        internal bool IsObjectToDelete(object o) { lock (sync) return deleted.Contains((PersistentBase)o); }
        internal void MarkChanged(PersistentBase obj)
        {
            lock (sync)
                changed.Add(obj);
        }

        /// <summary>The objects of the class as the store holds them; with inTransaction also
        /// this session's new objects, without the ones it deleted.</summary>
        internal List<T> GetObjects<T>(bool inTransaction, bool fromCache)
        {
            lock (sync)
            {
                XPClassInfo classInfo = GetClassInfo(typeof(T));
                List<PersistentBase> all;
                if (!fromCache || !loadedTables.TryGetValue(classInfo.Root, out all))
                    all = LoadTable(classInfo);
                IEnumerable<PersistentBase> result = all;
                if (inTransaction)
                    result = result.Concat(newObjects).Where(o => !deleted.Contains(o));
                return result.OfType<T>().ToList();
            }
        }

        protected void FlushPending()
        {
            lock (sync)
                Flush(newObjects.Concat(changed).ToList(), deleted.ToList());
        }

        private void DropChanges()
        {
            lock (sync)
            {
                newObjects.Clear();
                newSet.Clear();
                changed.Clear();
                deleted.Clear();
            }
        }

        private Dictionary<object, PersistentBase> MapOf(XPClassInfo root)
        {
            Dictionary<object, PersistentBase> map;
            if (!identityMap.TryGetValue(root, out map))
                identityMap[root] = map = new Dictionary<object, PersistentBase>();
            return map;
        }

        private List<PersistentBase> LoadTable(XPClassInfo classInfo)
        {
            if (!classInfo.IsPersistent)
                throw new InvalidOperationException(string.Format("The class {0} is not persistent.", classInfo.FullName));
            Layer.EnsureSchema(classInfo);
            XPClassInfo root = classInfo.Root;
            var rows = RunInStore(tx => Layer.Store.SelectRows(tx, root.Table, null, null), false);
            var objects = rows.Select(r => Materialize(root, r)).Where(o => o != null).ToList();
            loadedTables[root] = objects;
            return objects;
        }

        private PersistentBase Materialize(XPClassInfo root, IDictionary<string, object> row)
        {
            object typeName;
            Type type = row.TryGetValue(XPClassInfo.ObjectTypeColumn, out typeName) && typeName is string name
                ? Dictionary.ResolveType(name) ?? root.ClassType : root.ClassType;
            XPClassInfo classInfo = GetClassInfo(type);
            object key = XPMemberInfo.ChangeType(row[root.KeyProperty.MappingField], root.KeyProperty.MemberType);
            Dictionary<object, PersistentBase> map = MapOf(root);
            PersistentBase obj;
            if (map.TryGetValue(key, out obj))
                return obj;
            if (type.IsAbstract)
                return null;

            Session previous = loadingSession;
            loadingSession = this;
            try
            {
                obj = (PersistentBase)classInfo.CreateObject(this);
            }
            finally
            {
                loadingSession = previous;
            }
            map[key] = obj;
            obj.IsLoading = true;
            try
            {
                foreach (XPMemberInfo member in classInfo.PersistentProperties)
                {
                    object stored;
                    if (row.TryGetValue(member.MappingField, out stored))
                        member.SetValue(obj, member.FromStorage(stored, this));
                }
            }
            finally
            {
                obj.IsLoading = false;
            }
            return obj;
        }

        private T RunInStore<T>(Func<StoreTransaction, T> action, bool write)
        {
            if (explicitTransaction != null)
                return action(explicitTransaction);
            using (StoreTransaction tx = Layer.Store.BeginTransaction(write, IsolationLevel.Unspecified))
            {
                T result = action(tx);
                tx.Commit();
                return result;
            }
        }

        private void Flush(IList<PersistentBase> toSave, IList<PersistentBase> toDelete)
        {
            lock (sync)
            {
                var deleting = new HashSet<PersistentBase>(ReferenceComparer.Instance);
                foreach (PersistentBase obj in toDelete)
                    CollectAggregated(obj, deleting);
                var saving = new List<PersistentBase>();
                var visited = new HashSet<PersistentBase>(ReferenceComparer.Instance);
                foreach (PersistentBase obj in toSave)
                    OrderForSave(obj, visited, saving, deleting);

                // Tables are made or extended before the writes begin, so no schema change
                // waits on the open store transaction.
                foreach (XPClassInfo classInfo in saving.Select(o => o.ClassInfo).Distinct())
                    Layer.EnsureSchema(classInfo);
                var inserted = new HashSet<PersistentBase>(ReferenceComparer.Instance);
                var generatedKeys = new List<KeyValuePair<PersistentBase, object>>();
                try
                {
                    RunInStore(tx =>
                    {
                        var later = new List<PersistentBase>();
                        foreach (PersistentBase obj in saving)
                        {
                            XPClassInfo classInfo = obj.ClassInfo;
                            bool pending;
                            Dictionary<string, object> values = RowOf(obj, classInfo, inserted, out pending);
                            if (pending)
                                later.Add(obj);
                            XPMemberInfo key = classInfo.KeyProperty;
                            if (newSet.Contains(obj))
                            {
                                object keyValue = key.GetValue(obj);
                                bool identity = classInfo.Root.Table.PrimaryKey.IsIdentity && Convert.ToInt64(keyValue) <= 0;
                                if (identity)
                                    values.Remove(key.MappingField);
                                object generated = Layer.Store.InsertRow(tx, classInfo.Root.Table, values);
                                if (identity)
                                {
                                    generatedKeys.Add(new KeyValuePair<PersistentBase, object>(obj, keyValue));
                                    SetLoaded(obj, key, XPMemberInfo.ChangeType(generated, key.MemberType));
                                }
                                inserted.Add(obj);
                            }
                            else
                                Layer.Store.UpdateRow(tx, classInfo.Root.Table, values, classInfo.StoredKeyOf(obj));
                        }
                        foreach (PersistentBase obj in later)
                        {
                            bool pending;
                            XPClassInfo classInfo = obj.ClassInfo;
                            Layer.Store.UpdateRow(tx, classInfo.Root.Table, RowOf(obj, classInfo, inserted, out pending), classInfo.StoredKeyOf(obj));
                        }
                        foreach (PersistentBase obj in deleting)
                        {
                            if (!newSet.Contains(obj))
                            {
                                XPClassInfo classInfo = obj.ClassInfo;
                                Layer.Store.DeleteRow(tx, classInfo.Root.Table, classInfo.StoredKeyOf(obj));
                            }
                        }
                        return 0;
                    }, true);
                }
                catch
                {
                    foreach (var pair in generatedKeys)
                        SetLoaded(pair.Key, pair.Key.ClassInfo.KeyProperty, pair.Value);
                    throw;
                }

                foreach (PersistentBase obj in saving)
                {
                    newSet.Remove(obj);
                    changed.Remove(obj);
                    XPClassInfo classInfo = obj.ClassInfo;
                    List<PersistentBase> table;
                    if (inserted.Contains(obj) && loadedTables.TryGetValue(classInfo.Root, out table))
                        table.Add(obj);
                    MapOf(classInfo.Root)[classInfo.RootKeyOf(obj)] = obj;
                }
                foreach (PersistentBase obj in deleting)
                {
                    newSet.Remove(obj);
                    changed.Remove(obj);
                    deleted.Remove(obj);
                    XPClassInfo classInfo = obj.ClassInfo;
                    MapOf(classInfo.Root).Remove(classInfo.RootKeyOf(obj));
                }
                foreach (List<PersistentBase> table in loadedTables.Values)
                    table.RemoveAll(deleting.Contains);
                newObjects.RemoveAll(o => !newSet.Contains(o));
            }
        }

        private static void SetLoaded(PersistentBase obj, XPMemberInfo member, object value)
        {
            obj.IsLoading = true;
            try
            {
                member.SetValue(obj, value);
            }
            finally
            {
                obj.IsLoading = false;
            }
        }

        /// <summary>The deleted object and, through aggregated members, the objects it owns.</summary>
        private void CollectAggregated(PersistentBase obj, HashSet<PersistentBase> deleting)
        {
            if (obj == null || !deleting.Add(obj))
                return;
            foreach (XPMemberInfo member in obj.ClassInfo.Members.Where(m => m.IsAggregated))
            {
                object value = member.GetValue(obj);
                if (value is IEnumerable items)
                    foreach (PersistentBase item in items.Cast<PersistentBase>().ToList())
                        CollectAggregated(item, deleting);
                else
                    CollectAggregated(value as PersistentBase, deleting);
            }
        }

        /// <summary>Orders the objects to save so that new objects they reference come first.</summary>
        private void OrderForSave(PersistentBase obj, HashSet<PersistentBase> visited, List<PersistentBase> order, HashSet<PersistentBase> deleting)
        {
            if (deleting.Contains(obj) || !visited.Add(obj) || !obj.ClassInfo.IsPersistent)
                return;
            foreach (XPMemberInfo member in obj.ClassInfo.PersistentProperties.Where(m => m.IsReference))
            {
                var referenced = member.GetValue(obj) as PersistentBase;
                if (referenced != null && newSet.Contains(referenced))
                    OrderForSave(referenced, visited, order, deleting);
            }
            order.Add(obj);
        }

        /// <summary>The column values of an object; pending is set when it references a new
        /// object not written yet (a cycle), whose key is written by a later update.</summary>
        private Dictionary<string, object> RowOf(PersistentBase obj, XPClassInfo classInfo, HashSet<PersistentBase> inserted, out bool pending)
        {
            pending = false;
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (XPMemberInfo member in classInfo.PersistentProperties)
            {
                object value = member.GetValue(obj);
                if (member.IsReference && value is PersistentBase referenced && newSet.Contains(referenced) && !inserted.Contains(referenced))
                {
                    pending = true;
                    values[member.MappingField] = null;
                    continue;
                }
                values[member.MappingField] = member.ToStorage(value);
            }
            values[XPClassInfo.ObjectTypeColumn] = classInfo.FullName;
            return values;
        }

        private sealed class ReferenceComparer : IEqualityComparer<PersistentBase>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();
            public bool Equals(PersistentBase x, PersistentBase y) => ReferenceEquals(x, y);
            public int GetHashCode(PersistentBase obj) => RuntimeHelpers.GetHashCode(obj);
        }
    }

    public class UnitOfWork : Session
    {
        public UnitOfWork() { }
        public UnitOfWork(IDataLayer layer, params IDisposable[] disposeOnDisconnect) : base(layer, disposeOnDisconnect) { }

        protected override bool TracksChanges => true;

        /// <summary>Writes the new, changed and deleted objects of this unit of work.</summary>
        public void CommitChanges()
        {
            FlushPending();
        }
    }

    /// <summary>A unit of work begun from another session. In this stand-in it works on the
    /// parent's data layer, so CommitChanges writes to the store directly.</summary>
    public class NestedUnitOfWork : UnitOfWork
    {
        internal NestedUnitOfWork(Session parent) : base(parent.DataLayer)
        {
            Parent = parent;
        }

        public Session Parent { get; }
    }
}
