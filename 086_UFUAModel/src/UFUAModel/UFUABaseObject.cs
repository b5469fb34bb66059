using System;
using DevExpress.Xpo;

namespace UFUAModel
{
    /// <summary>
    /// Base of the project model's persistent classes: an integer key (Oid) and a Guid NodeId that
    /// the server turns into the node's id in its namespace.
    /// </summary>
    [NonPersistent]
    public abstract class UFUABaseObject : XPObject
    {
        protected UFUABaseObject(Session session) : base(session) { }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            NodeId = Guid.NewGuid();
        }

        public string Name { get => GetPropertyValue<string>(nameof(Name)); set => SetPropertyValue(nameof(Name), value); }

        /// <summary>Name shown to users; the name when none is set.</summary>
        public virtual string DisplayName { get => GetPropertyValue<string>(nameof(DisplayName)) ?? Name; set => SetPropertyValue(nameof(DisplayName), value); }

        [NonPersistent]
        public string BrowseName => Name;

        public Guid NodeId { get => GetPropertyValue<Guid>(nameof(NodeId)); set => SetPropertyValue(nameof(NodeId), value); }

        /// <summary>The key, as the editors name it.</summary>
        [NonPersistent]
        public int Id => Oid;

        /// <summary>The NodeId, as references to the object name it.</summary>
        [NonPersistent]
        public Guid Guid => NodeId;

        public override string ToString() => Name;
    }
}
