/*
 * Adapts the tree list used as the Gantt's task list. GanttTreeList turns off partial callbacks
 * and data caching, names its client class, and reaches the owning Gantt through Owner, which must
 * be set before any postback or callback is handled. On postback it reselects the tasks before the
 * base handling runs; on callback it adds a "ganttInfo" table filled by the Gantt, first passing
 * along the sorted node key order when any column is sorted. GanttTreelistRenderHelper adjusts
 * layout flags and the empty-row column span.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxTreeList;
using DevExpress.Web.ASPxTreeList.Internal;

namespace DevExpress.Web.ASPxGantt.Internal {
	[ToolboxItem(false)]
	public class GanttTreeList : ASPxTreeList {
		public GanttTreeList() {
		}
		protected internal ASPxGantt Owner { get; set; }
		protected override TreeListRenderHelper CreateRenderHelper() {
			return new GanttTreelistRenderHelper(this);
		}
		protected internal override bool IsPartialCallbackPossible() {
			return false;
		}
		protected internal override bool IsDataCacheEnabled() { return false; }
		protected override string GetClientObjectClassName() {
			return "ASPx.GanttTreeList";
		}
		/// <summary>
		/// Owner.PerformSelectTasks runs before the base handler processes the argument.
		/// </summary>
		protected override void RaisePostBackEventCore(string arg) {
			Owner.PerformSelectTasks();
			base.RaisePostBackEventCore(arg);
		}
		/// <summary>
		/// SetTaskIdOrder is called before AppendGanttClientInfo. When no data column is sorted, no
		/// order is passed at all.
		/// </summary>
		protected internal override void AddExtraClientCallbackInfo(IDictionary properties) {
			Hashtable ganttInfo = new Hashtable();
			bool isSorted = RenderHelper.AllDataColumns.Any(c => c.IsSorted());
			if(isSorted) {
				Owner.SetTaskIdOrder(GetOrderedNodeIds());
			}
			Owner.AppendGanttClientInfo(ganttInfo);
			properties.Add("ganttInfo", ganttInfo);
		}
		/// <summary>
		/// Walks every node from the iterator created with false and collects each node's "ID"
		/// value in iteration order.
		/// </summary>
		IEnumerable<object> GetOrderedNodeIds() {
			TreeListNodeIterator sortIterator = CreateNodeIterator(false);
			List<object> result = new List<object>();
			foreach(TreeListNode node in sortIterator.All)
				result.Add(node["ID"]);
			return result;
		}
	}
	public class GanttTreelistRenderHelper : TreeListRenderHelper {
		public GanttTreelistRenderHelper(GanttTreeList treelist) : base(treelist) { }
		public override bool RequireClientTreeKeyInfo { get { return true; } }
		public override bool NeedExactStyleTable { get { return false; } }
		public override bool NeedHideVerticalScrollBar { get { return true; } }
		protected override bool CanRenderStyleTable { get { return true; } }
		/// <summary>
		/// Takes the wide data cell span from column 0 and adds one when the maximum visible level
		/// is 0; for example, a flat list with a span of 3 returns 4.
		/// </summary>
		public override int GetEmptyRowColSpan() {
			int colSpan = GetWideDataCellColumnSpan(0);
			if(TreeDataHelper.MaxVisibleLevel == 0)
				colSpan++;
			return colSpan;
		}
		protected override bool NeedHorzScrollExtraCel { get { return false; } }
		/// <summary>
		/// A plain Unit number is in pixels, so the minimum width is 600px.
		/// </summary>
		public override Unit DataTableMinWidth { get { return new Unit(600); } }
	}
}
