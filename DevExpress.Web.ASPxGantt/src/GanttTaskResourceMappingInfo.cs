/*
 * Maps a resource's ID and name fields to data-source field names. PopulateFields keys them by
 * GanttTaskResourceProperty, and GetFieldKey converts numeric client keys into that enum.
 */
namespace DevExpress.Web.ASPxGantt {
    using System.ComponentModel;
    using System;
    using System.Collections.Generic;
    using System.Web.UI;
    using DevExpress.Web.ASPxGantt.Internal;
    using DevExpress.Web.Internal;

    public class GanttTaskResourceMappingInfo : GanttMappingInfoBase {
        private const string DefaultResourceName = "Name";

        public GanttTaskResourceMappingInfo(ASPxGantt gantt) : base(gantt) { }

        [NotifyParentProperty(true), DefaultValue(DefaultResourceName)]
        public string Name {
            // The default constant doubles as the stored-property name, so an unset value reads
            // back as "Name".
            get { return GetStringProperty(DefaultResourceName, DefaultResourceName); }
            set {
                if(value != this.Name) {
                    SetStringProperty(DefaultResourceName, DefaultResourceName, value);
                    Changed();
                }
            }
        }

        /// <summary>
        /// Copies Name only from another resource mapping; Key is copied by the base override.
        /// </summary>
        public override void Assign(PropertiesBase source) {
            base.Assign(source);
            GanttTaskResourceMappingInfo info = source as GanttTaskResourceMappingInfo;
            if(info != null) {
                this.Name = info.Name;
            }
        }

        #region Helpers
        /// <summary>
        /// Two entries: the ID member paired with the inherited Key, and Name.
        /// </summary>
        protected internal override void PopulateFields(IDictionary<object, string> fields) {
            fields.Add(GanttTaskResourceProperty.ID, this.Key);
            fields.Add(GanttTaskResourceProperty.Name, this.Name);
        }

        protected internal override object GetFieldKey(object key) {
            // Numbers or numeric strings become the matching GanttTaskResourceProperty member.
            return !(key is GanttTaskResourceProperty) ? (GanttTaskResourceProperty)Convert.ToInt32(key) : key;
        }
        #endregion
    }
}
