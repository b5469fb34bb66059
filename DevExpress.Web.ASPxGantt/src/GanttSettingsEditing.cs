/*
 * Holds the Gantt's editing permissions as eleven boolean flags: a master Enabled plus ten flags
 * for task, dependency, resource and resource-assignment operations. Every flag defaults to true.
 * Each setter writes to the base class's property store only when the value changes, then calls
 * LayoutChanged. Assign copies every flag from another settings object of the same type.
 * GetClientInfo packs the flags into a hashtable for the client, where each operation flag reads
 * false whenever Enabled is false.
 */
using System.ComponentModel;
using System.Web.UI;

namespace DevExpress.Web.ASPxGantt {
	public class GanttSettingsEditing : GanttSettingsBase {
		public GanttSettingsEditing(ASPxGantt gantt) : base(gantt) { }
		[NotifyParentProperty(true)]
		[DefaultValue(true)]
		public bool Enabled {
			// true is passed as the fallback, matching the DefaultValue attribute, so a flag that
			// was never set reads as true.
			get { return GetBoolProperty("Enabled", true); }
			set {
				// The current value is compared first, so assigning the same value does not
				// trigger a layout refresh.
				if(value != Enabled) {
					SetBoolProperty("Enabled", true, value);
					// LayoutChanged runs only after the new value is stored, so any refresh it
					// triggers reads the updated flag.
					LayoutChanged();
				}
			}
		}
		[
#pragma warning disable DX0025
		DevExpressWebASPxGanttLocalizedDescription("GanttSettingsEditingAllowTaskUpdate"),
#pragma warning restore DX0025
		NotifyParentProperty(true),
		DefaultValue(true)
		]
		public bool AllowTaskUpdate {
			// This flag is stored apart from Enabled. The two are combined only in GetClientInfo,
			// so turning Enabled off leaves this stored value as it is.
			get { return GetBoolProperty("AllowTaskUpdate", true); }
			set {
				if(value != AllowTaskUpdate) {
					SetBoolProperty("AllowTaskUpdate", true, value);
					LayoutChanged();
				}
			}
		}
		[
#pragma warning disable DX0025
		DevExpressWebASPxGanttLocalizedDescription("GanttSettingsEditingAllowTaskInsert"),
#pragma warning restore DX0025
		NotifyParentProperty(true),
		DefaultValue(true)
		]
		public bool AllowTaskInsert {
			// Same pattern as the other flags: the stored value defaults to true and the setter
			// refreshes the layout only on a real change.
			get { return GetBoolProperty("AllowTaskInsert", true); }
			set {
				if(value != AllowTaskInsert) {
					SetBoolProperty("AllowTaskInsert", true, value);
					LayoutChanged();
				}
			}
		}
		[
#pragma warning disable DX0025
		DevExpressWebASPxGanttLocalizedDescription("GanttSettingsEditingAllowTaskDelete"),
#pragma warning restore DX0025
		NotifyParentProperty(true),
		DefaultValue(true)
		]
		public bool AllowTaskDelete {
			get { return GetBoolProperty("AllowTaskDelete", true); }
			set {
				if(value != AllowTaskDelete) {
					SetBoolProperty("AllowTaskDelete", true, value);
					LayoutChanged();
				}
			}
		}
		[
#pragma warning disable DX0025
		DevExpressWebASPxGanttLocalizedDescription("GanttSettingsEditingAllowDependencyInsert"),
#pragma warning restore DX0025
		NotifyParentProperty(true),
		DefaultValue(true)
		]
		public bool AllowDependencyInsert {
			// Dependency insert and delete are separate flags, so either can be turned off alone.
			get { return GetBoolProperty("AllowDependencyInsert", true); }
			set {
				if(value != AllowDependencyInsert) {
					SetBoolProperty("AllowDependencyInsert", true, value);
					LayoutChanged();
				}
			}
		}
		[
#pragma warning disable DX0025
		DevExpressWebASPxGanttLocalizedDescription("GanttSettingsEditingAllowDependencyDelete"),
#pragma warning restore DX0025
		NotifyParentProperty(true),
		DefaultValue(true)
		]
		public bool AllowDependencyDelete {
			get { return GetBoolProperty("AllowDependencyDelete", true); }
			set {
				if(value != AllowDependencyDelete) {
					SetBoolProperty("AllowDependencyDelete", true, value);
					LayoutChanged();
				}
			}
		}
		[
#pragma warning disable DX0025
		DevExpressWebASPxGanttLocalizedDescription("GanttSettingsEditingAllowResourceUpdate"),
#pragma warning restore DX0025
		NotifyParentProperty(true),
		DefaultValue(true)
		]
		public bool AllowResourceUpdate {
			// Resource update, insert and delete are independent of the resource-assignment flags
			// below.
			get { return GetBoolProperty("AllowResourceUpdate", true); }
			set {
				if(value != AllowResourceUpdate) {
					SetBoolProperty("AllowResourceUpdate", true, value);
					LayoutChanged();
				}
			}
		}
		[
#pragma warning disable DX0025
		DevExpressWebASPxGanttLocalizedDescription("GanttSettingsEditingAllowResourceInsert"),
#pragma warning restore DX0025
		NotifyParentProperty(true),
		DefaultValue(true)
		]
		public bool AllowResourceInsert {
			get { return GetBoolProperty("AllowResourceInsert", true); }
			set {
				if(value != AllowResourceInsert) {
					SetBoolProperty("AllowResourceInsert", true, value);
					LayoutChanged();
				}
			}
		}
		[
#pragma warning disable DX0025
		DevExpressWebASPxGanttLocalizedDescription("GanttSettingsEditingAllowResourceDelete"),
#pragma warning restore DX0025
		NotifyParentProperty(true),
		DefaultValue(true)
		]
		public bool AllowResourceDelete {
			get { return GetBoolProperty("AllowResourceDelete", true); }
			set {
				if(value != AllowResourceDelete) {
					SetBoolProperty("AllowResourceDelete", true, value);
					LayoutChanged();
				}
			}
		}
		[
#pragma warning disable DX0025
		DevExpressWebASPxGanttLocalizedDescription("GanttSettingsEditingAllowResourceAssignmentInsert"),
#pragma warning restore DX0025
		NotifyParentProperty(true),
		DefaultValue(true)
		]
		public bool AllowResourceAssignmentInsert {
			// Assigning resources is governed here apart from AllowResourceInsert, so resources
			// can be created while assignment stays off, or the other way round.
			get { return GetBoolProperty("AllowResourceAssignmentInsert", true); }
			set {
				if(value != AllowResourceAssignmentInsert) {
					SetBoolProperty("AllowResourceAssignmentInsert", true, value);
					LayoutChanged();
				}
			}
		}
		[
#pragma warning disable DX0025
		DevExpressWebASPxGanttLocalizedDescription("GanttSettingsEditingAllowResourceAssignmentDelete"),
#pragma warning restore DX0025
		NotifyParentProperty(true),
		DefaultValue(true)
		]
		public bool AllowResourceAssignmentDelete {
			get { return GetBoolProperty("AllowResourceAssignmentDelete", true); }
			set {
				if(value != AllowResourceAssignmentDelete) {
					SetBoolProperty("AllowResourceAssignmentDelete", true, value);
					LayoutChanged();
				}
			}
		}

		/// <summary>
		/// Base state is always copied. The flags are copied only when the source is a
		/// GanttSettingsEditing, so a source of any other type copies base state only.
		/// </summary>
		public override void Assign(GanttSettingsBase source) {
			base.Assign(source);
			GanttSettingsEditing src = source as GanttSettingsEditing;
			if(src != null) {
				// Going through the setters means LayoutChanged fires once for each flag that
				// actually differs from the source.
				Enabled = src.Enabled;
				AllowTaskUpdate = src.AllowTaskUpdate;
				AllowTaskInsert = src.AllowTaskInsert;
				AllowTaskDelete = src.AllowTaskDelete;
				AllowDependencyInsert = src.AllowDependencyInsert;
				AllowDependencyDelete = src.AllowDependencyDelete;
				AllowResourceUpdate = src.AllowResourceUpdate;
				AllowResourceInsert = src.AllowResourceInsert;
				AllowResourceDelete = src.AllowResourceDelete;
				AllowResourceAssignmentInsert = src.AllowResourceAssignmentInsert;
				AllowResourceAssignmentDelete = src.AllowResourceAssignmentDelete;
			}
		}
		/// <summary>
		/// Only "enabled" carries a raw value. Each other entry is Enabled ANDed with its flag, so
		/// the client sees the permission that is in effect.
		/// </summary>
		protected internal virtual object GetClientInfo() {
			System.Collections.Hashtable result = new System.Collections.Hashtable();
			result["enabled"] = Enabled;
			// For example, Enabled false with AllowTaskUpdate true gives allowTaskUpdate false.
			// Both true gives true.
			result["allowTaskUpdate"] = Enabled && AllowTaskUpdate;
			result["allowTaskInsert"] = Enabled && AllowTaskInsert;
			result["allowTaskDelete"] = Enabled && AllowTaskDelete;
			result["allowDependencyInsert"] = Enabled && AllowDependencyInsert;
			result["allowDependencyDelete"] = Enabled && AllowDependencyDelete;
			result["allowResourceUpdate"] = Enabled && AllowResourceUpdate;
			result["allowResourceInsert"] = Enabled && AllowResourceInsert;
			result["allowResourceDelete"] = Enabled && AllowResourceDelete;
			result["allowResourceAssignmentInsert"] = Enabled && AllowResourceAssignmentInsert;
			result["allowResourceAssignmentDelete"] = Enabled && AllowResourceAssignmentDelete;
			return result;
		}
	}
}
