/*
 * Maps the task fields (key, parent key, title, start, end and progress) to data-source field
 * names. Each name is a persisted string property with a default equal to a common column name.
 * Setters notify the owner through Changed only when the value differs. PopulateFields keys the
 * base dictionary by GanttTaskField, so GetFieldName(GanttTaskField.Start) returns whatever Start
 * holds. GetFieldKey accepts either that enum or its integer value from the client.
 */
namespace DevExpress.Web.ASPxGantt {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Web.UI;
    using DevExpress.Web.ASPxGantt.Internal;
    using DevExpress.Web.Internal;

    public class GanttTaskMappingInfo : GanttMappingInfoBase {
        private const string DefaultParentKey = "ParentID";
        private const string DefaultTitle = "Title";
        private const string DefaultStart = "Start";
        private const string DefaultEnd = "End";
        private const string DefaultProgressName = "Progress";

        public GanttTaskMappingInfo(ASPxGantt gantt) : base(gantt) { }

        [NotifyParentProperty(true), DefaultValue(DefaultParentKey)]
        public string ParentKey {
            // Stored under the name "ParentKey"; Title, Start, End and Progress instead use their
            // default constant as the stored name.
            get { return GetStringProperty("ParentKey", DefaultParentKey); }
            set {
                if(value != this.ParentKey) {
                    SetStringProperty("ParentKey", DefaultParentKey, value);
                    Changed();
                }
            }
        }
        [NotifyParentProperty(true), DefaultValue(DefaultTitle)]
        public string Title {
            // Unset, this returns "Title"; setting "Name" stores it and calls Changed, while
            // setting "Title" again does nothing.
            get { return GetStringProperty(DefaultTitle, DefaultTitle); }
            set {
                if(value != this.Title) {
                    SetStringProperty(DefaultTitle, DefaultTitle, value);
                    Changed();
                }
            }
        }
        [NotifyParentProperty(true), DefaultValue(DefaultStart)]
        public string Start {
            get { return GetStringProperty(DefaultStart, DefaultStart); }
            set {
                if(value != this.Start) {
                    SetStringProperty(DefaultStart, DefaultStart, value);
                    Changed();
                }
            }
        }
        [NotifyParentProperty(true), DefaultValue(DefaultEnd)]
        public string End {
            // An unset End reads back as "End"; assigning the current value skips Changed.
            get { return GetStringProperty(DefaultEnd, DefaultEnd); }
            set {
                if(value != this.End) {
                    SetStringProperty(DefaultEnd, DefaultEnd, value);
                    Changed();
                }
            }
        }
        [NotifyParentProperty(true), DefaultValue(DefaultProgressName)]
        public string Progress {
            get { return GetStringProperty(DefaultProgressName, DefaultProgressName); }
            set {
                if(value != this.Progress) {
                    SetStringProperty(DefaultProgressName, DefaultProgressName, value);
                    Changed();
                }
            }
        }

        /// <summary>
        /// Copies all five names only when source is another task mapping; Key comes from the base
        /// override.
        /// </summary>
        public override void Assign(PropertiesBase source) {
            base.Assign(source);
            GanttTaskMappingInfo info = source as GanttTaskMappingInfo;
            if(info != null) {
                this.ParentKey = info.ParentKey;
                this.Title = info.Title;
                this.Start = info.Start;
                this.End = info.End;
                this.Progress = info.Progress;
            }
        }

        #region Helpers
        /// <summary>
        /// Adds six entries, pairing GanttTaskField.Key with the inherited Key property and each
        /// other member with its like-named property.
        /// </summary>
        protected internal override void PopulateFields(IDictionary<object, string> fields) {
            fields.Add(GanttTaskField.Key, this.Key);
            fields.Add(GanttTaskField.ParentKey, this.ParentKey);
            fields.Add(GanttTaskField.Title, this.Title);
            fields.Add(GanttTaskField.Start, this.Start);
            fields.Add(GanttTaskField.End, this.End);
            fields.Add(GanttTaskField.Progress, this.Progress);
        }

        protected internal override object GetFieldKey(object key) {
            // A GanttTaskField passes through unchanged; a number such as 2 or "2" becomes the
            // GanttTaskField member with that value.
            return !(key is GanttTaskField) ? (GanttTaskField)Convert.ToInt32(key) : key;
        }
        #endregion
    }
}
