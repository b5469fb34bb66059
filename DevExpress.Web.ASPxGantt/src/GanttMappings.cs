/*
 * Groups the task, dependency, resource and resource-assignment mapping infos under one gantt
 * property and indexes them by GanttDataObjectType. The constructor creates the four infos and
 * then builds Map from those same instances. The private setters keep Map and the properties
 * pointing at identical objects. ToClient serializes every mapping as nested integer-keyed
 * dictionaries. LoadFromClient sends each incoming entry to the info chosen by its integer type
 * key. Assign and view-state tracking cover all four children.
 */
namespace DevExpress.Web.ASPxGantt {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Web.UI;
    using DevExpress.Compatibility.System.Drawing;
    using DevExpress.Utils.About;
    using DevExpress.Web.ASPxGantt.Internal;
    using DevExpress.Web.Internal;
    using DevExpress.Utils;

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class GanttMappings : PropertiesBase {
        public GanttMappings(ASPxGantt gantt) : base(gantt) {
            this.Task = new GanttTaskMappingInfo(gantt);
            this.Dependency = new GanttTaskDependencyMappingInfo(gantt);
            this.Resource = new GanttTaskResourceMappingInfo(gantt);
            this.ResourceAssignment = new GanttTaskResourceAssignmentMappingInfo(gantt);
            // Must run after the four assignments, because Map stores the property values held at
            // that moment.
            this.CreateMap();
        }

        protected ASPxGantt Gantt {
            get { return Owner as ASPxGantt; }
        }

        [NotifyParentProperty(true), PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GanttTaskMappingInfo Task { get; private set; }
        [NotifyParentProperty(true), PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GanttTaskDependencyMappingInfo Dependency { get; private set; }
        [NotifyParentProperty(true), PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GanttTaskResourceMappingInfo Resource { get; private set; }
        [NotifyParentProperty(true), PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GanttTaskResourceAssignmentMappingInfo ResourceAssignment { get; private set; }

        public override void Assign(PropertiesBase source) {
            base.Assign(source);
            GanttMappings gm = source as GanttMappings;
            // Children are assigned in place rather than replaced, so the Map entries stay valid.
            if(gm == null) return;
            this.Task.Assign(gm.Task);
            this.Dependency.Assign(gm.Dependency);
            this.Resource.Assign(gm.Resource);
            this.ResourceAssignment.Assign(gm.ResourceAssignment);
        }

        /// <summary>
        /// Merges the four child infos with the base objects so their view state is saved and
        /// loaded with this object.
        /// </summary>
        protected override IStateManager[] GetStateManagedObjects() {
            return ViewStateUtils.GetMergedStateManagedObjects(base.GetStateManagedObjects(),
                new IStateManager[] { this.Task, this.Dependency, this.Resource, this.ResourceAssignment });
        }
        #region Internal logic implementation
        /// <summary>
        /// False when there is no owner or the owner is not an ASPxGantt.
        /// </summary>
        protected internal bool DesignMode { get { return Gantt != null && Gantt.DesignMode; } }
        protected internal GanttMappingInfoBase this[GanttDataObjectType type] {
            get {
                // Throws KeyNotFoundException for a type not added in CreateMap.
                return Map[type];
            }
        }

        protected Dictionary<GanttDataObjectType, GanttMappingInfoBase> Map { get; set; }

        private void CreateMap() {
            Map = new Dictionary<GanttDataObjectType, GanttMappingInfoBase>();
            Map.Add(GanttDataObjectType.Task, Task);
            Map.Add(GanttDataObjectType.Dependency, Dependency);
            Map.Add(GanttDataObjectType.Resource, Resource);
            Map.Add(GanttDataObjectType.ResourceAssignment, ResourceAssignment);
        }

        protected internal object ToClient() {
            // Maps each type's integer value to that info's CreateClientItem dictionary, which in
            // turn maps field numbers to field names.
            return Map.ToDictionary(m => (int)m.Key, m => m.Value.CreateClientItem());
        }
        /// <summary>
        /// Input that is not a Hashtable is ignored. Each key goes through Convert.ToInt32 and is
        /// cast to GanttDataObjectType, and the matching info parses the value; a type number
        /// missing from Map throws KeyNotFoundException.
        /// </summary>
        protected internal void LoadFromClient(object data) {
            Hashtable obj = data as Hashtable;
            if(obj == null) return;
            IEnumerable<DictionaryEntry> items = obj.OfType<DictionaryEntry>();
            foreach(DictionaryEntry item in items) {
                GanttDataObjectType key = (GanttDataObjectType)Convert.ToInt32(item.Key);
                this.Map[key].LoadFromClientData(item.Value);
            }
        }
        #endregion
    }
}
