// Stand-in for DevExpress XPO: the base classes of persistent objects. An object made with
// new T(session) is new in that session; SetPropertyValue marks it changed, so a UnitOfWork saves
// it on CommitChanges. Objects that a session loads are made through the same constructor.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    public interface IXPSimpleObject
    {
        Session Session { get; }
        XPClassInfo ClassInfo { get; }
    }

    public abstract class PersistentBase : IXPSimpleObject, INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly Dictionary<string, object> collections = new Dictionary<string, object>();

        protected PersistentBase() : this(Session.DefaultSession)
        {
        }

        protected PersistentBase(Session session)
        {
            Session = session;
            if (session != null && !session.IsLoadingObject)
            {
                session.RegisterNewObject(this);
                AfterConstruction();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Session Session { get; }

        public XPClassInfo ClassInfo => Session.Dictionary.GetClassInfo(GetType());

        public bool IsLoading { get; internal set; }

        /// <summary>Called once for an object made by the caller (not for a loaded one).</summary>
        public virtual void AfterConstruction()
        {
        }

        /// <summary>The value of a member, named as the class declares it.</summary>
        public object GetMemberValue(string propertyName)
        {
            XPMemberInfo member = ClassInfo.FindMember(propertyName);
            return member != null ? member.GetValue(this) : GetType().GetProperty(propertyName)?.GetValue(this, null);
        }

        public virtual void Save()
        {
            Session.Save(this);
        }

        public virtual void Delete()
        {
            Session.Delete(this);
        }

        protected bool SetPropertyValue<T>(string propertyName, ref T propertyValueHolder, T newValue)
        {
            if (EqualityComparer<T>.Default.Equals(propertyValueHolder, newValue))
                return false;
            T oldValue = propertyValueHolder;
            propertyValueHolder = newValue;
            OnChanged(propertyName, oldValue, newValue);
            return true;
        }

        /// <summary>For properties that keep no field of their own.</summary>
        protected bool SetPropertyValue<T>(string propertyName, T newValue)
        {
            T holder = GetPropertyValue<T>(propertyName);
            if (!SetPropertyValue(propertyName, ref holder, newValue))
                return false;
            values[propertyName] = holder;
            return true;
        }

        protected T GetPropertyValue<T>(string propertyName)
        {
            object value;
            return values.TryGetValue(propertyName, out value) ? (T)value : default(T);
        }

        protected virtual void OnChanged(string propertyName, object oldValue, object newValue)
        {
            if (!IsLoading)
                Session?.MarkChanged(this);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>The objects of an association: those whose reference member of the same
        /// association points at this object.</summary>
        protected XPCollection<T> GetCollection<T>(string propertyName)
        {
            lock (collections)
            {
                object collection;
                if (!collections.TryGetValue(propertyName, out collection))
                {
                    collection = new XPCollection<T>(Session, this, ClassInfo.GetMember(propertyName));
                    collections[propertyName] = collection;
                }
                return (XPCollection<T>)collection;
            }
        }
    }

    [NonPersistent]
    public abstract class XPBaseObject : PersistentBase
    {
        protected XPBaseObject() { }
        protected XPBaseObject(Session session) : base(session) { }
    }

    [NonPersistent]
    public abstract class XPLiteObject : XPBaseObject
    {
        protected XPLiteObject() { }
        protected XPLiteObject(Session session) : base(session) { }
    }

    /// <summary>A persistent object with an auto-generated integer key, Oid.</summary>
    [NonPersistent]
    public abstract class XPObject : XPBaseObject
    {
        private int oid = -1;

        protected XPObject() { }
        protected XPObject(Session session) : base(session) { }

        [Key(true)]
        public int Oid
        {
            get { return oid; }
            set { SetPropertyValue(nameof(Oid), ref oid, value); }
        }
    }
}
