using System;
using DevExpress.Xpo;

namespace UFUAModel
{
    /// <summary>
    /// Base of the project model's persistent classes: a Guid key (Oid) and a Guid NodeId that
    /// the server turns into the node's id in its namespace.
    /// </summary>
    [NonPersistent]
    public abstract class UFUABaseObject : XPBaseObject
    {
        protected UFUABaseObject(Session session) : base(session) { }

        [Key(true)]
        public Guid Oid { get => GetPropertyValue<Guid>(nameof(Oid)); set => SetPropertyValue(nameof(Oid), value); }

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

        /// <summary>The object's number in the project: the editors list objects by it, and only
        /// positive numbers are listed.</summary>
        public int Id { get => GetPropertyValue<int>(nameof(Id)); set => SetPropertyValue(nameof(Id), value); }

        /// <summary>The NodeId, as references to the object name it.</summary>
        [NonPersistent]
        public Guid Guid => NodeId;

        public override string ToString() => Name;
    }
}
