/*
 * Maps the ID, task and resource fields of a task-to-resource assignment to data-source field
 * names. TaskKey and ResourceKey are persisted string properties defaulting to "TaskID" and
 * "ResourceID", and they raise Changed only on a differing value. PopulateFields keys the base
 * dictionary by GanttTaskResourceAssignmentProperty, and GetFieldKey lets client integers address
 * the same entries.
 */
namespace DevExpress.Web.ASPxGantt {
    using System.ComponentModel;
    using System;
    using System.Collections.Generic;
    using System.Web.UI;
    using DevExpress.Web.ASPxGantt.Internal;
    using DevExpress.Web.Internal;

    public class GanttTaskResourceAssignmentMappingInfo : GanttMappingInfoBase {
        private const string DefaultTaskKey = "TaskID";
        private const string DefaultResourceKey = "ResourceID";

        public GanttTaskResourceAssignmentMappingInfo(ASPxGantt gantt) : base(gantt) { }

        [NotifyParentProperty(true), DefaultValue(DefaultTaskKey)]
        public string TaskKey {
            // Falls back to "TaskID" when no name has been stored.
            get { return GetStringProperty("TaskKey", DefaultTaskKey); }
            set {
                if(value != this.TaskKey) {
                    SetStringProperty("TaskKey", DefaultTaskKey, value);
                    Changed();
                }
            }
        }

        [NotifyParentProperty(true), DefaultValue(DefaultResourceKey)]
        public string ResourceKey {
            get { return GetStringProperty("ResourceKey", DefaultResourceKey); }
            set {
                if(value != this.ResourceKey) {
                    SetStringProperty("ResourceKey", DefaultResourceKey, value);
                    Changed();
                }
            }
        }

        /// <summary>
        /// Copies both names only from another assignment mapping; Key is copied by the base
        /// override.
        /// </summary>
        public override void Assign(PropertiesBase source) {
            base.Assign(source);
            GanttTaskResourceAssignmentMappingInfo info = source as GanttTaskResourceAssignmentMappingInfo;
            if(info != null) {
                this.TaskKey = info.TaskKey;
                this.ResourceKey = info.ResourceKey;
            }
        }

        #region Helpers
        /// <summary>
        /// Three entries, with the ID member paired to the inherited Key.
        /// </summary>
        protected internal override void PopulateFields(IDictionary<object, string> fields) {
            fields.Add(GanttTaskResourceAssignmentProperty.ID, this.Key);
            fields.Add(GanttTaskResourceAssignmentProperty.TaskID, this.TaskKey);
            fields.Add(GanttTaskResourceAssignmentProperty.ResourceID, this.ResourceKey);
        }

        protected internal override object GetFieldKey(object key) {
            // Non-enum keys are converted with Convert.ToInt32 and cast, so a client-sent 1
            // selects the member with value 1.
            return !(key is GanttTaskResourceAssignmentProperty) ? (GanttTaskResourceAssignmentProperty)Convert.ToInt32(key) : key;
        }
        #endregion
    }
}
