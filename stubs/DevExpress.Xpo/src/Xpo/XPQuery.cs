// Stand-in for DevExpress XPO: XPQuery<T> (LINQ over a session's persistent objects) and
// XPCollection<T> (the objects of an association). A query reads the class's rows afresh each
// time it is enumerated and runs the LINQ operators on the loaded objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    public class XPQuery<T> : IOrderedQueryable<T>
    {
        private readonly Session session;
        private readonly bool inTransaction;
        private readonly IQueryable<T> query;

        public XPQuery(Session session) : this(session, false)
        {
        }

        /// <summary>With inTransaction the query also sees the session's uncommitted new
        /// objects and leaves out the ones it deleted.</summary>
        public XPQuery(Session session, bool inTransaction)
        {
            this.session = session;
            this.inTransaction = inTransaction;
            query = Load().AsQueryable();
        }

        public Type ElementType => typeof(T);
        public Expression Expression => query.Expression;
        public IQueryProvider Provider => query.Provider;

        public IEnumerator<T> GetEnumerator() => Load().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private IEnumerable<T> Load()
        {
            foreach (T item in session.GetObjects<T>(inTransaction, false))
                yield return item;
        }
    }

    public class XPCollection<T> : IList<T>, ICollection
    {
        private readonly Session session;
        private readonly PersistentBase owner;
        private readonly XPMemberInfo reference;
        private List<T> items;

        internal XPCollection(Session session, PersistentBase owner, XPMemberInfo collectionMember)
        {
            this.session = session;
            this.owner = owner;
            reference = collectionMember.GetAssociatedReference();
        }

        private List<T> Items
        {
            get
            {
                lock (this)
                {
                    if (items == null)
                        items = session.GetObjects<T>(true, true).Where(o => ReferenceEquals(reference.GetValue(o), owner)).ToList();
                    return items;
                }
            }
        }

        public T this[int index]
        {
            get { return Items[index]; }
            set { throw new NotSupportedException(); }
        }

        public int Count => Items.Count;
        public bool IsReadOnly => false;
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => this;

        /// <summary>Joins the object to the owner: its reference member is set to the owner.</summary>
        public void Add(T item)
        {
            if (!Items.Contains(item))
                Items.Add(item);
            reference.SetValue(item, owner);
        }

        public bool Remove(T item)
        {
            if (!Items.Remove(item))
                return false;
            reference.SetValue(item, null);
            return true;
        }

        public void Insert(int index, T item)
        {
            Add(item);
        }

        public void RemoveAt(int index)
        {
            Remove(Items[index]);
        }

        public void Clear()
        {
            foreach (T item in Items.ToList())
                Remove(item);
        }

        public bool Contains(T item) => Items.Contains(item);
        public int IndexOf(T item) => Items.IndexOf(item);
        public void CopyTo(T[] array, int arrayIndex) => Items.CopyTo(array, arrayIndex);
        void ICollection.CopyTo(Array array, int index) => ((ICollection)Items).CopyTo(array, index);
        public IEnumerator<T> GetEnumerator() => Items.Where(o => !session.IsObjectToDelete(o)).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
