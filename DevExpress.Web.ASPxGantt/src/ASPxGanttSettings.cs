/*
 * Holds the gantt's view settings and task-list settings as properties stored through the
 * PropertiesBase machinery. GanttViewSettings keeps the view type, the task title position and
 * whether resources are shown. Its setters raise a change only when a value really differs.
 * GetClientInfo turns these values into a Hashtable for the client, and LoadFromState reads the
 * same keys back. GanttSettingsTaskList keeps a column collection, a width and a minimum column
 * width, and adds the columns to view-state tracking. Each Assign runs the base copy first and
 * then copies its own values only from a source of the same kind.
 */
namespace DevExpress.Web.ASPxGantt {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.Linq;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using DevExpress.Compatibility.System.Drawing;
    using DevExpress.Utils.Design;
    using DevExpress.Web.Rendering;
    using DevExpress.Utils;
    using Design = DevExpress.Utils.Design;
    using DevExpress.Utils.About;
    using DevExpress.Web.ASPxGantt.Internal;
    using DevExpress.Web.Internal;

    /// <summary>
    /// Shared base for the settings groups; the ExpandableObjectConverter lets a property grid
    /// expand an instance into its sub-properties.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public abstract class GanttSettingsBase : PropertiesBase {
        internal GanttSettingsBase(IPropertiesOwner gantt) : base(gantt) {
        }

        /// <summary>
        /// Null when the owner passed to the constructor is not an ASPxGantt.
        /// </summary>
        protected ASPxGantt Gantt {
            get { return Owner as ASPxGantt; }
        }

        /// <summary>
        /// The GanttViewSettings setters notify the owner through here after storing a changed
        /// value.
        /// </summary>
        protected void LayoutChanged() {
            Changed();
        }

        /// <summary>
        /// Overload on the settings base type; overrides call it first and then copy their own
        /// values.
        /// </summary>
        public virtual void Assign(GanttSettingsBase source) {
            base.Assign(source);
        }
    }

    public class GanttViewSettings : GanttSettingsBase {
        public GanttViewSettings(ASPxGantt gantt) : base(gantt) {
        }

        [NotifyParentProperty(true), DefaultValue(GanttViewType.Days)]
        public GanttViewType ViewType {
            // Falls back to Days when no value has been stored.
            get { return GetEnumProperty("ViewType", GanttViewType.Days); }
            set {
                // The comparison stops unchanged assignments, such as those made by Assign or
                // LoadFromState, from raising a layout change.
                if(value != ViewType) {
                    SetEnumProperty("ViewType", GanttViewType.Days, value);
                    LayoutChanged();
                }
            }
        }

        [NotifyParentProperty(true), DefaultValue(GanttTaskTitlePosition.Inside)]
        public GanttTaskTitlePosition TaskTitlePosition {
            get { return GetEnumProperty("TaskTitlePosition", GanttTaskTitlePosition.Inside); }
            set {
                if(value != TaskTitlePosition) {
                    SetEnumProperty("TaskTitlePosition", GanttTaskTitlePosition.Inside, value);
                    LayoutChanged();
                }
            }
        }

        [NotifyParentProperty(true), DefaultValue(true), AutoFormatDisable]
        public bool ShowResources {
            get { return GetBoolProperty("ShowResources", true); }
            set {
                if(value != ShowResources) {
                    SetBoolProperty("ShowResources", true, value);
                    LayoutChanged();
                }
            }
        }

        /// <summary>
        /// A source of another settings type still gets the base copy, but these three values are
        /// left as they are.
        /// </summary>
        public override void Assign(GanttSettingsBase source) {
            base.Assign(source);

            GanttViewSettings viewSettings = source as GanttViewSettings;
            if(viewSettings != null) {
                this.ViewType = viewSettings.ViewType;
                this.TaskTitlePosition = viewSettings.TaskTitlePosition;
                this.ShowResources = viewSettings.ShowResources;
            }
        }

        #region internal logic
        /// <summary>
        /// Enums go to the client as their integer values and showResources as a bool. The border,
        /// alternate-row and task-selection flags are fixed constants that are not tied to any
        /// property. LoadFromState reads back only the first three keys.
        /// </summary>
        protected internal virtual object GetClientInfo() {
            Hashtable res = new Hashtable();
            res["viewType"] = (int)this.ViewType;
            res["taskTitlePosition"] = (int)this.TaskTitlePosition;
            res["showResources"] = ShowResources;
            res["areHorizontalBordersEnabled"] = false;
            res["areVerticalBordersEnabled"] = false;
            res["areAlternateRowsEnabled"] = false;
            res["allowSelectTask"] = true;
            return res;
        }

        /// <summary>
        /// Null state is ignored, and an absent key keeps the current value. Each present value is
        /// unboxed directly, so an enum entry must be boxed as that enum or as an int; any other
        /// type throws InvalidCastException.
        /// </summary>
        protected internal void LoadFromState(Hashtable state) {
            if(state == null) return;
            if(state.ContainsKey("viewType"))
                this.ViewType = (GanttViewType)state["viewType"];
            if(state.ContainsKey("taskTitlePosition"))
                this.TaskTitlePosition = (GanttTaskTitlePosition)state["taskTitlePosition"];
            if(state.ContainsKey("showResources"))
                this.ShowResources = (bool)state["showResources"];
        }

        #endregion
    }

    /// <summary>
    /// Settings for the task list: the column collection plus the width and minimum column width.
    /// </summary>
    public class GanttSettingsTaskList : GanttSettingsBase {
        public GanttSettingsTaskList(ASPxGantt gantt) : base(gantt) {
            // Created once here; the private setter means Assign and view state always work on
            // this same instance.
            this.Columns = new GanttColumnCollection(Gantt);
        }

        [Category("Data"), MergableProperty(false), NotifyParentProperty(true), PersistenceMode(PersistenceMode.InnerProperty),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content), DefaultValue(null), AutoFormatDisable,
        TypeConverter(typeof(Design.UniversalCollectionTypeConverter))]
        public GanttColumnCollection Columns {
            get;
            private set;
        }

        [Category("Layout"), DefaultValue(typeof(Unit), ""), NotifyParentProperty(true), AutoFormatEnable]
        public Unit Width {
            get { return GetUnitProperty("Width", Unit.Empty); }
            set {
                // Equal values return early, so Changed fires only on a real change.
                if(value == Width)
                    return;
                SetUnitProperty("Width", Unit.Empty, value);
                Changed();
            }
        }

        [Category("Appearance"), DefaultValue(0), AutoFormatDisable, NotifyParentProperty(true)]
        public int ColumnMinWidth {
            get { return GetIntProperty("ColumnMinWidth", 0); }
            // Negative input is clamped, so -5 is stored as 0.
            set { SetIntProperty("ColumnMinWidth", 0, Math.Max(0, value)); }
        }

        /// <summary>
        /// Appends Columns after the base objects so the column collection is saved and restored
        /// with the rest of the view state.
        /// </summary>
        protected override IStateManager[] GetStateManagedObjects() {
            List<IStateManager> states = new List<IStateManager>(base.GetStateManagedObjects());
            states.Add(Columns);
            return states.ToArray();
        }

        public override void Assign(GanttSettingsBase source) {
            base.Assign(source);

            GanttSettingsTaskList taskListSettings = source as GanttSettingsTaskList;
            if(taskListSettings != null) {
                this.Width = taskListSettings.Width;
                this.ColumnMinWidth = taskListSettings.ColumnMinWidth;
                // Copies into the existing collection rather than swapping references.
                this.Columns.Assign(taskListSettings.Columns);
            }
        }
    }
}
