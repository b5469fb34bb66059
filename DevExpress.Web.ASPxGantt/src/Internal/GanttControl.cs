/*
 * Builds the server-side markup of the Gantt control. GanttControl creates a root div holding a
 * main container with three child divs for the task list, a separator and the chart area, and then
 * adds a dialog popup and a context popup menu beside it. CreateControlHierarchy runs these steps
 * in a fixed order: the tree list and separator need their containers to exist, and the width
 * split is applied last. GanttControlDesignTime replaces this hierarchy with a static two-column
 * table of three sample tasks and leaves out the dialog and the menu. GanttPopupMenuControl wraps
 * a popup menu, and GanttDialogControl is a popup with dialog styles that skips restoring saved
 * window state.
 */
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Utils;
using DevExpress.Web;
using DevExpress.Web.Internal;

namespace DevExpress.Web.ASPxGantt.Internal {
	/// <summary>
	/// Every other member reaches the owner through RenderHelper, so a null helper passed to the
	/// constructor fails at the first read of Gantt.
	/// </summary>
	public class GanttControl : ASPxInternalWebControl {
		public GanttControl(GanttRenderHelper helper) {
			RenderHelper = helper;
		}
		protected GanttRenderHelper RenderHelper { get; private set; }
		/// <summary>
		/// Read from the helper on each access rather than cached here.
		/// </summary>
		protected ASPxGantt Gantt {
			get { return RenderHelper.Gantt; }
		}
		protected WebControl MainContainer { get; set; }
		protected internal GanttTreeList TreeList { get; set; }
		protected WebControl TreeListContainer { get; set; }
		protected WebControl SeparatorContainer { get; set; }
		protected WebControl ChartContainer { get; set; }
		protected ASPxPopupControl DialogControl { get; private set; }
		protected GanttPopupMenuControl PopupMenu { get; private set; }
		/// <summary>
		/// Reports that this control renders its own root tag; TagKey makes that tag a div.
		/// </summary>
		protected override bool HasRootTag() {
			return true;
		}
		protected override HtmlTextWriterTag TagKey {
			get { return HtmlTextWriterTag.Div; }
		}
		/// <summary>
		/// Runs after the base preparation. It copies the owner's control style and attributes onto
		/// this root first, and only then lets the helper add its main-control attributes and
		/// style.
		/// </summary>
		protected override void PrepareControlHierarchy() {
			base.PrepareControlHierarchy();
			Gantt.GetControlStyle().AssignToControl(this, true);
			RenderUtils.AssignAttributes(Gantt, this);
			RenderHelper.AssignMainControlAttributes(this);
			RenderHelper.AssignMainControlStyle(this);
		}
		/// <summary>
		/// With no task list width set, each side gets 50%. With a width such as 400px, only the
		/// left side gets it, and the right side keeps whatever width it already had.
		/// </summary>
		protected virtual void SetContainersWidth(WebControl left, WebControl right) {
			if(Gantt.SettingsTaskList.Width.IsEmpty) {
				left.Width = Unit.Percentage(50);
				right.Width = Unit.Percentage(50);
			} else {
				left.Width = Gantt.SettingsTaskList.Width;
			}
		}
		/// <summary>
		/// The order matters: containers are created before the tree list and separator are placed
		/// in them, and SetContainersWidth runs last because it reads TreeListContainer and
		/// ChartContainer.
		/// </summary>
		protected override void CreateControlHierarchy() {
			base.CreateControlHierarchy();
			CreateControlContainers();
			CreateTreeList(TreeListContainer);
			CreateSeparator(SeparatorContainer);
			CreateDialogControl();
			CreatePopupMenu();
			SetContainersWidth(TreeListContainer, ChartContainer);
		}
		/// <summary>
		/// Drops the layout container references so the next build recreates them; TreeList,
		/// DialogControl and PopupMenu are reassigned on that build instead.
		/// </summary>
		protected override void ClearControlFields() {
			base.ClearControlFields();
			MainContainer = null;
			TreeListContainer = null;
			SeparatorContainer = null;
			ChartContainer = null;
		}
		/// <summary>
		/// The three containers are siblings inside MainContainer, added left to right: task list,
		/// separator, chart. Each class name comes from the helper.
		/// </summary>
		protected virtual void CreateControlContainers() {
			MainContainer = RenderUtils.CreateDiv(new string[] { RenderHelper.GetGanttContainerClassName() });
			this.Controls.Add(MainContainer);
			TreeListContainer = RenderUtils.CreateDiv(new string[] { RenderHelper.GetGanttTreeListContainerClassName() }); 
			MainContainer.Controls.Add(TreeListContainer);
			SeparatorContainer = RenderUtils.CreateDiv(new string[] { RenderHelper.GetGanttSeparatorContainerClassName() });
			MainContainer.Controls.Add(SeparatorContainer);
			ChartContainer = RenderUtils.CreateDiv(new string[] { RenderHelper.GetGanttChartContainerClassName() });
			MainContainer.Controls.Add(ChartContainer);
		}
		/// <summary>
		/// The helper creates and configures the tree list; keeping it in TreeList lets other code
		/// in the assembly reach it.
		/// </summary>
		protected virtual void CreateTreeList(WebControl container) {
			TreeList = RenderHelper.CreateTreeList();
			container.Controls.Add(TreeList);
		}
		/// <summary>
		/// The separator is a div holding a bar div with three empty child divs, all styled by
		/// class names from the helper.
		/// </summary>
		protected virtual void CreateSeparator(WebControl container) {
			WebControl sepDiv = RenderUtils.CreateDiv(new string[] { RenderHelper.GetGanttSeparatorDivClassName() });
			container.Controls.Add(sepDiv);
			WebControl barDiv = RenderUtils.CreateDiv(new string[] { RenderHelper.GetGanttSeparatorBarClassName() });
			sepDiv.Controls.Add(barDiv);
			barDiv.Controls.Add(RenderUtils.CreateDiv());
			barDiv.Controls.Add(RenderUtils.CreateDiv());
			barDiv.Controls.Add(RenderUtils.CreateDiv());
		}
		/// <summary>
		/// The owner must implement IDialogUtilsOwner, or this explicit cast throws; the popup
		/// itself is created by the owner's dialog utilities.
		/// </summary>
		protected virtual void CreateDialogControl() {
			DialogControl = ((FormLayout.Internal.RuntimeHelpers.IDialogUtilsOwner)Gantt).GetDialogUtils().ControlProvider.CreateControl<ASPxPopupControl>();
			this.Controls.Add(DialogControl);
		}
		protected virtual void CreatePopupMenu() {
			PopupMenu = CreatePopupMenuControl();
			this.Controls.Add(PopupMenu);
		}
		/// <summary>
		/// Subclasses can override this to supply a different menu control; CreatePopupMenu adds
		/// whatever it returns to the root.
		/// </summary>
		protected virtual GanttPopupMenuControl CreatePopupMenuControl() {
			return new GanttPopupMenuControl(Gantt);
		}
	}
	/// <summary>
	/// Renders a fixed preview for the designer in place of the live task list and chart.
	/// </summary>
	public class GanttControlDesignTime : GanttControl {
		public GanttControlDesignTime(GanttRenderHelper helper) : base(helper) { }
		/// <summary>
		/// Does not call the base version, so no live containers, tree list or separator are
		/// created. Instead it builds a full-size table whose header row (first cell 50px high) and
		/// body row are each split by SetContainersWidth.
		/// </summary>
		protected override void CreateControlHierarchy() {
			InternalTable designTimeRoot = RenderUtils.CreateTable(true);
			designTimeRoot.BorderCollapse = BorderCollapse.Separate;
			designTimeRoot.Height = Unit.Percentage(100);
			designTimeRoot.Width = Unit.Percentage(100);
			this.Controls.Add(designTimeRoot);
			TableRow headerRow = RenderUtils.CreateTableRow();
			designTimeRoot.Controls.Add(headerRow);
			TableCell headerCell1 = RenderUtils.CreateTableCell();
			TableCell headerCell2 = RenderUtils.CreateTableCell();
			headerCell1.CssClass = "dx-gantt-si dxgntExternalTD_DT";
			headerCell2.CssClass = "dx-gantt-si dxgntExternalTD_DT";
			headerCell1.Height = Unit.Pixel(50);
			headerRow.Controls.Add(headerCell1);
			headerRow.Controls.Add(headerCell2);
			SetContainersWidth(headerCell1, headerCell2);
			TableRow bodyRow = RenderUtils.CreateTableRow();
			designTimeRoot.Controls.Add(bodyRow);
			TableCell bodyCell1 = RenderUtils.CreateTableCell();
			TableCell bodyCell2 = RenderUtils.CreateTableCell();
			bodyCell1.CssClass = "dxgntExternalTD_DT";
			bodyCell2.CssClass = "dxgntExternalTD_DT";
			bodyCell1.VerticalAlign = VerticalAlign.Top;
			bodyCell2.VerticalAlign = VerticalAlign.Top;
			bodyRow.Controls.Add(bodyCell1);
			bodyRow.Controls.Add(bodyCell2);
			InternalTable tasksTable = RenderUtils.CreateTable(false);
			tasksTable.Width = Unit.Percentage(100);
			tasksTable.CssClass = "dxgntTableDT";
			bodyCell1.Controls.Add(tasksTable);
			// Fills the left column with three sample rows labelled "Task 1" to "Task 3".
			for(int i = 0; i < 3; i++) {
				TableRow row = RenderUtils.CreateTableRow();
				tasksTable.Controls.Add(row);
				TableCell cell = RenderUtils.CreateTableCell();
				cell.Text = "Task " + (i + 1).ToString();
				row.Controls.Add(cell);
			}
			InternalTable tasksChartTable = RenderUtils.CreateTable(false);
			tasksChartTable.Width = Unit.Percentage(100);
			tasksChartTable.CssClass = "dxgntTableDT";
			bodyCell2.Controls.Add(tasksChartTable);
			bodyCell2.Controls.Add(tasksChartTable);
			for(int i = 0; i < 3; i++) {
				TableRow row = RenderUtils.CreateTableRow();
				tasksChartTable.Controls.Add(row);
				TableCell cell = RenderUtils.CreateTableCell();
				// Offsets each bar to suggest a timeline: rows 0, 1 and 2 get left padding of
				// 50px, 150px and 250px (i * 100 + 50).
				cell.Style.Add("padding-left", (i * 100 + 50).ToString() + "px");
				WebControl taskDiv = RenderUtils.CreateDiv(new string[] { "dx-gantt-task" });
				cell.Controls.Add(taskDiv);
				// A title is added only when the position is not None; Inside selects
				// dx-gantt-titleIn, and any other value selects dx-gantt-titleOut.
				if(Gantt.SettingsGanttView.TaskTitlePosition != GanttTaskTitlePosition.None) {
					WebControl taskTitle = RenderUtils.CreateDiv();
					Label taskTitleText = RenderUtils.CreateLabel();
					taskTitleText.Text = "Task " + (i + 1).ToString();
					taskTitle.Controls.Add(taskTitleText);
					string taskTitleClassName = Gantt.SettingsGanttView.TaskTitlePosition == GanttTaskTitlePosition.Inside ? "dx-gantt-titleIn" : "dx-gantt-titleOut";
					taskTitle.CssClass = "dx-gantt-taskTitle " + taskTitleClassName;
					taskDiv.Controls.Add(taskTitle);
				}
				// The resource label goes into the cell after the task div, not inside it.
				if(Gantt.SettingsGanttView.ShowResources) {
					WebControl taskRes = RenderUtils.CreateDiv();
					taskRes.CssClass = "dx-gantt-taskRes";
					Label taskResText = RenderUtils.CreateLabel();
					taskResText.Text = "Resource " + (i + 1).ToString();
					taskRes.Controls.Add(taskResText);
					cell.Controls.Add(taskRes);
				}
				row.Controls.Add(cell);
			}
		}
		/// <summary>
		/// These empty overrides keep the dialog and popup menu out of the designer preview.
		/// </summary>
		protected override void CreateDialogControl() {}
		protected override void CreatePopupMenu() {}
	}
	[ToolboxItem(false)]
	public class GanttDialogControl : ASPxPopupControl {
		public GanttDialogControl()
			: base(null) {
		}
		public ASPxGantt Gantt { get; set; }
		/// <summary>
		/// Returning false skips restoring any saved popup window state.
		/// </summary>
		protected override bool LoadWindowsState(string state) { return false; }
		protected override StylesBase CreateStyles() {
			return new GanttDialogFormStyles(this);
		}
		protected override void PrepareControlHierarchy() {
			base.PrepareControlHierarchy();
			// Adds the dxgtDialog class on top of the base popup classes.
			RenderUtils.AppendDefaultDXClassName(this, "dxgtDialog");
		}
	}
	[ToolboxItem(false)]
	public class GanttPopupMenuControl : ASPxWebControlBase {
		public GanttPopupMenuControl(ASPxGantt gantt) {
			Gantt = gantt;
		}
		public ASPxPopupMenu PopupMenu { get; private set; }
		protected ASPxGantt Gantt { get; private set; }
		protected override void ClearControlFields() {
			base.ClearControlFields();
			PopupMenu = null;
		}
		/// <summary>
		/// The created menu is added to Controls before SetupMenuControl configures it. The item
		/// features are set only when the menu implements IPopupMenuExt, so a CreateMenuControl
		/// override that returns another menu type skips that step.
		/// </summary>
		protected override void CreateControlHierarchy() {
			base.CreateControlHierarchy();
			PopupMenu = CreateMenuControl();
			PopupMenu.ID = "GTPUM";
			IPopupMenuExt popuMenu = PopupMenu as IPopupMenuExt;
			if(popuMenu != null)
				popuMenu.AvailableItemsFeatures = 
					(MenuSamplesFlags.TextProperty | 
					MenuSamplesFlags.SourcePath | 
					MenuSamplesFlags.DepthProperty);
			Controls.Add(PopupMenu);
			SetupMenuControl();
		}
		protected virtual ASPxPopupMenu CreateMenuControl() {
			return new ASPxPopupMenuExt();
		}
		/// <summary>
		/// Accessibility mode is turned off on touch platforms. The menu closes on a click outside
		/// it, follows the Gantt's HTML encoding, keeps no view state and gets an empty client
		/// ItemClick handler.
		/// </summary>
		protected void SetupMenuControl() {
			PopupMenu.AccessibilityCompliant = !RenderUtils.Browser.Platform.IsTouchUI;
			PopupMenu.EnableScrolling = true;
			PopupMenu.CloseAction = PopupMenuCloseAction.OuterMouseClick;
			PopupMenu.EncodeHtml = Gantt.EncodeHtml;
			PopupMenu.EnableViewState = false;
			PopupMenu.ClientSideEvents.ItemClick = "function(){}";
		}
	}
}
