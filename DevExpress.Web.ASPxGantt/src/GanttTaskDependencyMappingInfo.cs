/*
 * Maps the ID, predecessor, successor and dependency-type fields of a task dependency to
 * data-source field names. Each name is a persisted string property with its own default.
 * PopulateFields keys the base dictionary by GanttTaskDependencyProperty, and GetFieldKey converts
 * numeric client keys into that enum, so the same names can be read by property or by client
 * number.
 */
namespace DevExpress.Web.ASPxGantt {
    using System.ComponentModel;
    using System;
    using System.Collections.Generic;
    using System.Web.UI;
    using DevExpress.Web.ASPxGantt.Internal;
    using DevExpress.Web.Internal;

    public class GanttTaskDependencyMappingInfo : GanttMappingInfoBase {
        private const string DefaultDependencyPredecessorKey = "PredecessorID";
        private const string DefaultDependencySuccessorKey = "SuccessorID";
        private const string DefaultDependencyType = "DependencyType";

        public GanttTaskDependencyMappingInfo(ASPxGantt gantt) : base(gantt) { }

        [NotifyParentProperty(true), DefaultValue(DefaultDependencyPredecessorKey)]
        public string PredecessorKey {
            get { return GetStringProperty("PredecessorKey", DefaultDependencyPredecessorKey); }
            // Compares with the current value first, so Changed fires only on an actual change;
            // SuccessorKey and DependencyType follow the same pattern.
            set {
                if(value != this.PredecessorKey) {
                    SetStringProperty("PredecessorKey", DefaultDependencyPredecessorKey, value);
                    Changed();
                }
            }
        }
        [NotifyParentProperty(true), DefaultValue(DefaultDependencySuccessorKey)]
        public string SuccessorKey {
            get { return GetStringProperty("SuccessorKey", DefaultDependencySuccessorKey); }
            set {
                if(value != this.SuccessorKey) {
                    SetStringProperty("SuccessorKey", DefaultDependencySuccessorKey, value);
                    Changed();
                }
            }
        }
        [NotifyParentProperty(true), DefaultValue(DefaultDependencyType)]
        public string DependencyType {
            // The stored-property name and the default are both the DependencyType constant, so an
            // unset value reads back as "DependencyType".
            get { return GetStringProperty(DefaultDependencyType, DefaultDependencyType); }
            set {
                if(value != this.DependencyType) {
                    SetStringProperty(DefaultDependencyType, DefaultDependencyType, value);
                    Changed();
                }
            }
        }

        /// <summary>
        /// Copies the three names only from another dependency mapping; Key is copied by the base
        /// override.
        /// </summary>
        public override void Assign(PropertiesBase source) {
            base.Assign(source);
            GanttTaskDependencyMappingInfo info = source as GanttTaskDependencyMappingInfo;
            if(info != null) {
                this.PredecessorKey = info.PredecessorKey;
                this.SuccessorKey = info.SuccessorKey;
                this.DependencyType = info.DependencyType;
            }
        }

        #region Helpers
        /// <summary>
        /// Reads the current properties, so the dictionary holds the names as they were when
        /// FieldMappings was first read.
        /// </summary>
        protected internal override void PopulateFields(IDictionary<object, string> fields) {
            fields.Add(GanttTaskDependencyProperty.ID, this.Key);
            fields.Add(GanttTaskDependencyProperty.PredecessorID, this.PredecessorKey);
            fields.Add(GanttTaskDependencyProperty.SuccessorID, this.SuccessorKey);
            fields.Add(GanttTaskDependencyProperty.DependencyType, this.DependencyType);
        }

        protected internal override object GetFieldKey(object key) {
            // A GanttTaskDependencyProperty passes through; anything else, such as an int from a
            // client Hashtable, goes through Convert.ToInt32 and is cast.
            return !(key is GanttTaskDependencyProperty) ? (GanttTaskDependencyProperty)Convert.ToInt32(key) : key;
        }
        #endregion
    }
}
