/*
 * A view model that can be serialized, raises change events and holds one flag saying whether a
 * child project can be started. Clone copies it.
 */
namespace UFProjectManager
{
    using UFInterfaces;
    using System;
    using System.Runtime.Serialization;
    using ViewModelLib;
    using System.ComponentModel;
    [DataContract(Name ="ChildProjectData", Namespace = "http://vendor.example")]
    public class UFChildProjectData : ViewModelBase, ICloneable
    {
                /// <summary>
                /// The serializer sets this private field directly, without calling a constructor
                /// or raising a change event.
                /// </summary>
                [DataMember]
        private bool isStartable;
                public UFChildProjectData()
        {
            }
                /// <summary>
                /// A null template leaves IsStartable false.
                /// </summary>
                internal UFChildProjectData(UFChildProjectData template)
        {
            if ((object)template == null)
                return;
            isStartable = template.isStartable;
        }
                public bool IsStartable
        {
            get
            {
                return this.isStartable;
            }
            set
            {
                this.Set<bool>(ref this.isStartable, value, "IsStartable");
            }
        }
                /// <summary>
                /// Raises a change event only when the new value differs, so setting the current
                /// value again does nothing.
                /// </summary>
                protected void Set<T>(ref T field, T value, string propertyName)
        {
            if (!object.Equals((object)field, (object)value))
            {
                field = value;
                this.OnPropertyChanged(propertyName);
            }
        }
                [EditorBrowsable(EditorBrowsableState.Never)]
        public object Clone()
        {
            return (object)new UFChildProjectData(this);
        }
    }
}
