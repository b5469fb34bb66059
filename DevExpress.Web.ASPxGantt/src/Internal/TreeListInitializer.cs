/*
 * Builds and fills the Gantt's task-list tree list from the owner's settings and tasks.
 * CreateAndInitializeTreeList creates the list and gives it the ID "gtl". It then, in order, links
 * the list to the owner, applies behavior and editing settings, sets "ID"/"ParentID" as key
 * fields, sizes it to 100%, adds columns and appends one node per task. Columns come from the
 * configured task list columns or, when none are set, from Title, Start and End defaults.
 * GanttTaskKeyTree groups tasks by parent key, so each parent node is appended before its
 * children.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxTreeList;
using System.Collections.Generic;

namespace DevExpress.Web.ASPxGantt.Internal {
	public class TreeListInitializer {
		public const string GanttTreeListIdPostfix = "gtl";
		public TreeListInitializer(ASPxGantt owner) {
			Owner = owner;
		}
		public GanttSettingsTaskList Settings
		{
			get { return Owner.SettingsTaskList; }
		}
		public GanttTreeList CreateAndInitializeTreeList() {
			GanttTreeList treeList = CreateTreeList();
			treeList.ID = GanttTreeListIdPostfix;
			Initialize(treeList);
			return treeList;
		}
		protected virtual GanttTreeList CreateTreeList() {
			return new GanttTreeList();
		}
		/// <summary>
		/// Tasks are selected only when the owner's list is null or empty, so an already filled
		/// list is reused. Nodes are created after the columns exist.
		/// </summary>
		protected virtual void Initialize(GanttTreeList treeList) {
			treeList.Owner = Owner;
			InitializeSettings(treeList);
			InitializeDataSettings(treeList);
			InitializeSizes(treeList);
			PopulateColumns(treeList);
			if(Owner.Tasks == null || Owner.Tasks.Count == 0)
				Owner.PerformSelectTasks();
			CreateTreeListNodes(treeList, Owner.Tasks);
		}
		protected void InitializeSizes(GanttTreeList treeList) {
			treeList.Width = Unit.Percentage(100);
			treeList.Height = Unit.Percentage(100);
		}
		/// <summary>
		/// Uses the owner's theme, or the global theme when the owner has none; a theme named X
		/// gives "~/App_Themes/X/TreeList/sprite.css". With neither theme set, the sprite path is
		/// left as it was.
		/// </summary>
		protected void InitializeSettings(GanttTreeList treeList) {
			treeList.ParentSkinOwner = Owner;
			string theme = !string.IsNullOrEmpty(Owner.Theme) ? Owner.Theme : ASPxWebControl.GlobalTheme;
			if(!string.IsNullOrEmpty(theme))
				treeList.Images.SpriteCssFilePath = string.Format("~/App_Themes/{0}/TreeList/sprite.css", theme);
			treeList.EnableViewState = false;
			treeList.Settings.HorizontalScrollBarMode = ScrollBarMode.Visible;
			treeList.Settings.VerticalScrollBarMode = ScrollBarMode.Auto;
			treeList.Settings.SuppressOuterGridLines = true;
			treeList.Settings.GridLines = GridLines.Vertical;
			treeList.SettingsResizing.ColumnResizeMode = ColumnResizeMode.NextColumn;
			treeList.SettingsResizing.Visualization = ResizingMode.Postponed;
			treeList.SettingsBehavior.AllowEllipsisInText = true;
			treeList.SettingsBehavior.AutoExpandAllNodes = true;
			treeList.SettingsBehavior.AllowFocusedNode = true;
			// Batch editing is switched on only when IsEditingEnabled is true. The three
			// data-security flags below are copied from the owner whether editing is enabled or
			// not.
			if(IsEditingEnabled()) {
				treeList.SettingsEditing.Mode = TreeListEditMode.Batch;
				treeList.SettingsEditing.AllowRecursiveDelete = true;
			}
			treeList.SettingsDataSecurity.AllowEdit = Owner.SettingsEditing.AllowTaskUpdate;
			treeList.SettingsDataSecurity.AllowInsert = Owner.SettingsEditing.AllowTaskInsert;
			treeList.SettingsDataSecurity.AllowDelete = Owner.SettingsEditing.AllowTaskDelete;
		}
		/// <summary>
		/// Returns false whenever editing is disabled, even if update, insert or delete is allowed;
		/// otherwise at least one of the three must be allowed.
		/// </summary>
		protected bool IsEditingEnabled() {
			GanttSettingsEditing settingsEditing = Owner.SettingsEditing;
			if(!settingsEditing.Enabled)
				return false;
			return settingsEditing.AllowTaskUpdate || settingsEditing.AllowTaskInsert || settingsEditing.AllowTaskDelete;
		}
		/// <summary>
		/// Title takes 60% and Start and End 15% each (90% total), with minimum widths of 300, 100
		/// and 100. Dates show day/month/year with 12-hour time and AM/PM.
		/// </summary>
		protected List<GanttColumnBase> CreateDefaultGanttColumns() {
			var result = new List<GanttColumnBase>() {
				new TaskDataColumn(GanttTaskField.Title) {
					Width = Unit.Percentage(60d),
					MinWidth = 300,
				},
				new TaskDataColumn(GanttTaskField.Start) {
					Width = Unit.Percentage(15d),
					MinWidth = 100,
					DisplayFormat = "dd/MM/yyyy hh:mm tt"
				},
				new TaskDataColumn(GanttTaskField.End) {
					Width = Unit.Percentage(15d),
					MinWidth = 100,
					DisplayFormat = "dd/MM/yyyy hh:mm tt"
				}
			};
			return result;
		}
		protected void PopulateColumns(GanttTreeList treeList) {
			IEnumerable<GanttColumnBase> columns;
			// Configured columns replace the defaults entirely; the two sets are never merged.
			if(Settings.Columns.IsEmpty) {
				var defaultColumns = CreateDefaultGanttColumns();
				columns = defaultColumns;
			} else {
				IEnumerable<GanttColumnBase> specifiedColumns = Settings.Columns;
				columns = specifiedColumns;
			}
			foreach(var column in columns) {
				treeList.Columns.Add((TreeListColumn)CreateTreeListColumn(column));
			}
		}
		/// <summary>
		/// TaskDataColumn becomes a data column and GanttCommandColumn a command column; any other
		/// type returns null.
		/// </summary>
		protected TreeListColumn CreateTreeListColumn(GanttColumnBase ganttColumn) {
			TaskDataColumn treeColumn = ganttColumn as TaskDataColumn;
			if(treeColumn != null)
				return CreateTreeListDataColumn(treeColumn);
			GanttCommandColumn commandColumn = ganttColumn as GanttCommandColumn;
			if(commandColumn != null)
				return CreateTreeCommandColumn(commandColumn);
			return null;
		}
		/// <summary>
		/// Key, ParentKey and Title become text columns, Progress a spin-edit column, and Start and
		/// End date-time columns.
		/// </summary>
		protected TreeListDataColumn CreateTreeListDataColumn(TaskDataColumn ganttColumn) {
			TreeListDataColumn result = null;
			switch(ganttColumn.TaskField) {
				case GanttTaskField.Key:
				case GanttTaskField.ParentKey:
				case GanttTaskField.Title:
					result = new TreeListTextColumn();
					break;
				case GanttTaskField.Progress:
					result = new TreeListSpinEditColumn();
					break;
				case GanttTaskField.Start:
				case GanttTaskField.End:
					result = new TreeListDateTimeColumn();
					break;
			}
			AssignDataColumnSettings(result, ganttColumn);
			return result;
		}
		/// <summary>
		/// Copies the shared column settings first, then the edit, new and delete button settings
		/// and the header new-button flag.
		/// </summary>
		protected TreeListCommandColumn CreateTreeCommandColumn(GanttCommandColumn ganttColumn) {
			TreeListCommandColumn result = new TreeListCommandColumn();
			result.Assign(ganttColumn);
			result.EditButton.Assign(ganttColumn.EditButton);
			result.NewButton.Assign(ganttColumn.NewButton);
			result.DeleteButton.Assign(ganttColumn.DeleteButton);
			result.ShowNewButtonInHeader = ganttColumn.ShowNewButtonInHeader;
			return result;
		}
		/// <summary>
		/// For date columns the editor also shows the time section and uses the display format for
		/// editing, or "G" when no display format is set.
		/// </summary>
		private void AssignDataColumnSettings(TreeListDataColumn treeListcolumn, TaskDataColumn ganttColumn) {
			treeListcolumn.Assign(ganttColumn);
			treeListcolumn.FieldName = ganttColumn.FieldName;
			treeListcolumn.MinWidth = ganttColumn.MinWidth;
			treeListcolumn.SortIndex = ganttColumn.SortIndex;
			treeListcolumn.SortOrder = ganttColumn.SortOrder;
			treeListcolumn.AllowSort = ganttColumn.AllowSort;
			treeListcolumn.DisplayFormat = ganttColumn.DisplayFormat;
			TreeListDateTimeColumn dateColumn = treeListcolumn as TreeListDateTimeColumn;
			if(dateColumn != null) {
				dateColumn.PropertiesDateEdit.TimeSectionProperties.Visible = true;
				dateColumn.PropertiesDateEdit.EditFormatString = String.IsNullOrEmpty(dateColumn.DisplayFormat) ? "G" : dateColumn.DisplayFormat;
			}
		}
		/// <summary>
		/// These names match the keys written into each node by CreateTreeListNodeCore.
		/// </summary>
		protected void InitializeDataSettings(GanttTreeList treeList) {
			treeList.KeyFieldName = "ID";
			treeList.ParentFieldName = "ParentID";
		}
		/// <summary>
		/// Top-level tasks are the root's children; ProcessTreeItem then recurses depth first,
		/// appending each parent before its children.
		/// </summary>
		protected void CreateTreeListNodes(GanttTreeList treeList, IEnumerable<GanttTask> tasks) {
			GanttTaskKeyTree tree = GanttTaskKeyTree.Create(tasks);
			tree.Root.Children.ForEach(item => {
				ProcessTreeItem(treeList, item, null);
			});
		}
		protected void ProcessTreeItem(GanttTreeList treeList, GanttTaskKeyTreeItem item, TreeListNode parentNode) {
			TreeListNode node = CreateTreeListNodeCore(treeList, item.Task, parentNode);
			item.Children.ForEach(i => {
				ProcessTreeItem(treeList, i, node);
			});
		}
		protected TreeListNode CreateTreeListNodeCore(GanttTreeList treeList, GanttTask task, TreeListNode parentNode) {
			// The node key is the task ID, and each value is stored under the same name the
			// columns and key settings use.
			TreeListNode node = treeList.AppendNode(task.ID, parentNode);
			node["ID"] = task.ID;
			node["ParentID"] = task.ParentID;
			node["Title"] = task.Title;
			node["Start"] = task.Start;
			node["End"] = task.End;
			node["Progress"] = task.Progress;
			return node;
		}
		protected ASPxGantt Owner { get; private set; }
	}
	public class GanttTaskKeyTree {
		public GanttTaskKeyTree() {
			Root = new GanttTaskKeyTreeItem(null);
		}
		public GanttTaskKeyTreeItem Root { get; private set; }
		/// <summary>
		/// Null input yields a tree with only the root. A duplicate or null task ID makes
		/// ToDictionary throw. A task whose ParentID is null or not among the tasks goes under
		/// Root; for example, tasks 1 (parent null), 2 (parent 1) and 3 (parent 9) give root
		/// children 1 and 3, with 2 under 1.
		/// </summary>
		public static GanttTaskKeyTree Create(IEnumerable<GanttTask> Tasks) {
			GanttTaskKeyTree tree = new GanttTaskKeyTree();
			if(Tasks != null) {
				Dictionary<object, GanttTaskKeyTreeItem> items = Tasks.ToDictionary(t => t.ID, t => new GanttTaskKeyTreeItem(t));
				foreach(var pair in items) {
					object key = pair.Key;
					GanttTaskKeyTreeItem item = pair.Value;
					object parentKey = item.Task.ParentID;
					GanttTaskKeyTreeItem parentNode = parentKey != null && items.ContainsKey(parentKey) ? items[parentKey] : tree.Root;
					item.Parent = parentNode;
					parentNode.Children.Add(item);
				}
			}
			return tree;
		}
	}
	public class GanttTaskKeyTreeItem {
		/// <summary>
		/// The root item has a null task and so a null key. Parent is usually filled in later by
		/// Create rather than passed here.
		/// </summary>
		public GanttTaskKeyTreeItem(GanttTask task, GanttTaskKeyTreeItem parent = null) {
			Task = task;
			Key = task != null ? task.ID : null;
			Parent = parent;
			Children = new List<GanttTaskKeyTreeItem>();
		}
		public object Key { get; private set; }
		public GanttTask Task { get; private set; }
		public GanttTaskKeyTreeItem Parent { get; set; }
		public List<GanttTaskKeyTreeItem> Children { get; private set; }
	}
}
