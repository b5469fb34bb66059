/*
 * Defines the columns of the Gantt's task list and the typed collection that holds them. It also
 * holds the helpers that build and host the Gantt's dialog forms, the context-menu item model, and
 * an attribute that loads property descriptions from resources. Column and menu-item properties
 * are kept in the base class's keyed property store, where each key has a default value. Most
 * column setters call OnColumnChanged only when the new value differs from the current one. The
 * dialog utilities hand out a control provider that maps requested control types to concrete ones
 * and configures some of them as they are created. Menu items serialize recursively into nested
 * hashtables, which the item collection gathers into a list.
 */
using System.Web.UI;
using System.ComponentModel;
using DevExpress.Utils;
using DevExpress.Web.Data;
using DevExpress.Web.ASPxGantt.Forms;
using System.Collections;
using DevExpress.Data;
using System.Collections.ObjectModel;
using DevExpress.Web.Internal.Dialogs;
using DevExpress.Web.Internal;
using DevExpress.Web.ASPxGantt.Internal;
using System.Web.UI.HtmlControls;
using DevExpress.Web.Internal.LayoutBuilder;
using DevExpress.Web.Localization.Internal;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System;
using DevExpress.Web.ASPxTreeList;

namespace DevExpress.Web.ASPxGantt {
	using DevExpress.Web.ASPxGantt.Internal;
    #region GanttColumn
    /// <summary>
    /// Base for every Gantt column: it adds a clamped minimum width and a caption hook to the
    /// shared web column behaviour, and maps the design-time column members onto ToString,
    /// VisibleIndex and Visible.
    /// </summary>
    public abstract class GanttColumnBase : WebColumnBase {
        public GanttColumnBase()
            : base() {
        }
        /// <summary>
        /// Null when the owning control is not an ASPxGantt, because the cast uses as.
        /// </summary>
        protected internal ASPxGantt Gantt {
            get { return OwnerControl as ASPxGantt; }
        }
        #region MinWidth
        [
        DevExpressWebASPxGanttLocalizedDescription("GanttColumnBaseMinWidth"),
        Category("Appearance"),
        DefaultValue(0),
        AutoFormatDisable(),
        NotifyParentProperty(true)
        ]
        public int MinWidth {
            get {
                return GetIntProperty("MinWidth", 0);
            }
            // Negative input is clamped before it is stored, so setting -5 stores 0 and the getter
            // never returns a negative width.
            set {
                SetIntProperty("MinWidth", 0, Math.Max(0, value));
            }
        }
        #endregion
        /// <summary>
        /// Base state is copied first; MinWidth is copied only when the source is also a Gantt
        /// column, so other column types contribute just the base state.
        /// </summary>
        public override void Assign(CollectionItem source) {
            base.Assign(source);
            GanttColumnBase src = source as GanttColumnBase;
            if(src == null) return;
            this.MinWidth = src.MinWidth;
        }
        /// <summary>
        /// Returning empty here makes ToString fall back to base.ToString; subclasses override this
        /// to give a real caption.
        /// </summary>
        protected internal virtual string GetCaption() {
            return string.Empty;
        }
        /// <summary>
        /// Also serves as the design-time caption through GetDesignTimeCaption.
        /// </summary>
        public override string ToString() {
            string caption = GetCaption();
            return string.IsNullOrEmpty(caption) ? base.ToString() : caption;
        }
        #region IDesignTimeColumn
        protected override string GetDesignTimeCaption() { return ToString(); }
        protected override int GetDesignTimeVisibleIndex() { return VisibleIndex; }
        protected override void SetDesignTimeVisibleIndex(int index) { VisibleIndex = index; }
        protected override bool GetDesignTimeVisible() { return Visible; }
        protected override void SetDesignTimeVisible(bool visible) { Visible = visible; }
        /// <summary>
        /// No properties are hidden from the designer for Gantt columns.
        /// </summary>
        protected override string[] GetDesignTimeHiddenPropertyNames() {
            return new string[] { };
        }
        #endregion
    }
    /// <summary>
    /// Column bound to one task field, with its own sort index, sort order, sort permission and
    /// display format, each of which raises OnColumnChanged when it changes.
    /// </summary>
    public class TaskDataColumn : GanttColumnBase {
        public TaskDataColumn()
            : base() {
        }
        public TaskDataColumn(GanttTaskField taskField)
            : this() {
            TaskField = taskField;
        }
        #region TaskField
        [Category("Data"),
        DefaultValue(ColumnSortOrder.None),
        NotifyParentProperty(true),
        AutoFormatDisable]
        public virtual GanttTaskField TaskField {
            // With nothing stored, the getter returns Title, so a column built with the
            // parameterless constructor reports the Title field.
            get { return GetEnumProperty("TaskField", GanttTaskField.Title); }
            set {
                // Comparing against the getter, defaults included, means assigning the value
                // already in effect raises no OnColumnChanged.
                if(value != TaskField) {
                    SetEnumProperty("TaskField", GanttTaskField.Title, value);
                    OnColumnChanged();
                }
            }
        }
        #endregion
        #region SortIndex
        [Category("Data"),
        DefaultValue(-1),
        NotifyParentProperty(true),
        AutoFormatDisable]
        public virtual int SortIndex {
            // Reads -1 when no sort index has been stored.
            get { return GetIntProperty("SortIndex", -1); }
            set {
                if(value != SortIndex) {
                    SetIntProperty("SortIndex", -1, value);
                    OnColumnChanged();
                }
            }
        }
        #endregion
        #region SortOrder
        [Category("Data"),
        DefaultValue(ColumnSortOrder.None),
        NotifyParentProperty(true),
        AutoFormatDisable]
        public virtual ColumnSortOrder SortOrder {
            get { return GetEnumProperty("SortOrder", ColumnSortOrder.None); }
            set {
                if(value != SortOrder) {
                    SetEnumProperty("SortOrder", ColumnSortOrder.None, value);
                    OnColumnChanged();
                }
            }
        }
        #endregion
        #region AllowSort
        [Category("Data"),
        DefaultValue(DefaultBoolean.Default),
        NotifyParentProperty(true),
        AutoFormatDisable]
        public virtual DefaultBoolean AllowSort {
            get { return GetEnumProperty("AllowSort", DefaultBoolean.Default); }
            set {
                if(value != AllowSort) {
                    SetEnumProperty("AllowSort", DefaultBoolean.Default, value);
                    OnColumnChanged();
                }
            }
        }
        #endregion
        #region DisplayFormat
        [NotifyParentProperty(true),
        DefaultValue(""),
        AutoFormatDisable,
        Localizable(false)]
        public virtual string DisplayFormat {
            get { return GetStringProperty("DisplayFormat", string.Empty); }
            // Unlike the other setters, this one raises OnColumnChanged on every assignment, even
            // when the value is unchanged.
            set {
                SetStringProperty("DisplayFormat", string.Empty, value);
                OnColumnChanged();
            }
        }
        #endregion
        /// <summary>
        /// Values are copied through the public setters, so each one that differs from the current
        /// value raises its own OnColumnChanged.
        /// </summary>
        public override void Assign(CollectionItem source) {
            base.Assign(source);
            TaskDataColumn src = source as TaskDataColumn;
            if(src != null) {
                TaskField = src.TaskField;
                SortIndex = src.SortIndex;
                SortOrder = src.SortOrder;
                AllowSort = src.AllowSort;
                DisplayFormat = src.DisplayFormat;
            }
        }
        /// <summary>
        /// The enum member's name, e.g. GanttTaskField.Title yields "Title"; GetCaption uses it as
        /// a fallback.
        /// </summary>
        protected internal string FieldName {
            get { return TaskField.ToString(); }
        }
        /// <summary>
        /// Caption resolution order: an explicit Caption wins, then the field name split by
        /// SplitPascalCaseString, then Name, then the base empty string.
        /// </summary>
        protected internal override string GetCaption() {
            if(!string.IsNullOrEmpty(Caption))
                return Caption;
            if(!string.IsNullOrEmpty(FieldName))
                return DevExpress.Web.Internal.CommonUtils.SplitPascalCaseString(FieldName);
            if(!string.IsNullOrEmpty(Name))
                return Name;
            return base.GetCaption();
        }
    }
    /// <summary>
    /// Column that holds the edit, new and delete buttons; they are created once and then
    /// configured in place.
    /// </summary>
    public class GanttCommandColumn : GanttColumnBase {
        public GanttCommandColumn()
            : base() {
            // The tree list command column exists only to satisfy the button constructors; the
            // buttons have private setters and are never replaced, so Assign copies settings into
            // these instances.
            var commandColumn = new TreeListCommandColumn();
            EditButton = new TreeListCommandColumnButton(commandColumn, TreeListCommandColumnButtonType.Edit);
            NewButton = new TreeListCommandColumnButton(commandColumn, TreeListCommandColumnButtonType.New);
            DeleteButton = new TreeListCommandColumnButton(commandColumn, TreeListCommandColumnButtonType.Delete);
        }
        #region EditButton
        [
        DevExpressWebASPxGanttLocalizedDescription("GanttCommandColumnEditButton"),
        Category("Buttons"),
        NotifyParentProperty(true),
        PersistenceMode(PersistenceMode.InnerProperty),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        AutoFormatDisable]
        public TreeListCommandColumnButton EditButton {
            get;
            private set;
        }
        #endregion
        #region NewButton
        [
        DevExpressWebASPxGanttLocalizedDescription("GanttCommandColumnNewButton"),
        Category("Buttons"),
        NotifyParentProperty(true),
        PersistenceMode(PersistenceMode.InnerProperty),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        AutoFormatDisable]
        public TreeListCommandColumnButton NewButton {
            get;
            private set;
        }
        #endregion
        #region DeleteButton
        [
        DevExpressWebASPxGanttLocalizedDescription("GanttCommandColumnDeleteButton"),
        Category("Buttons"),
        NotifyParentProperty(true),
        PersistenceMode(PersistenceMode.InnerProperty),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        AutoFormatDisable]
        public TreeListCommandColumnButton DeleteButton {
            get;
            private set;
        }
        #endregion
        #region ShowNewButtonInHeader
        [
        DevExpressWebASPxGanttLocalizedDescription("GanttCommandColumnShowNewButtonInHeader"),
        Category("Buttons"),
        NotifyParentProperty(true),
        DefaultValue(false),
        AutoFormatDisable]
        public bool ShowNewButtonInHeader {
            get { return GetBoolProperty("ShowNewButtonInHeader", false); }
            set {
                if (value != ShowNewButtonInHeader) {
                    SetBoolProperty("ShowNewButtonInHeader", false, value);
                    OnColumnChanged();
                }
            }
        }
        #endregion
        public override void Assign(CollectionItem source) {
            base.Assign(source);
            GanttCommandColumn src = source as GanttCommandColumn;
            if(src == null) return;
            // Copies button settings into the existing button objects rather than swapping the
            // references.
            EditButton.Assign(src.EditButton);
            NewButton.Assign(src.NewButton);
            DeleteButton.Assign(src.DeleteButton);
            ShowNewButtonInHeader = src.ShowNewButtonInHeader;
        }
        /// <summary>
        /// The three buttons are merged into the state-managed objects so their settings take part
        /// in view-state tracking, saving and loading along with the column's own state.
        /// </summary>
        protected override IStateManager[] GetStateManagedObjects() {
            return ViewStateUtils.GetMergedStateManagedObjects(base.GetStateManagedObjects(), EditButton, NewButton, DeleteButton);
        }
        /// <summary>
        /// Falls back to "#" when no caption is set, so the column never has an empty caption.
        /// </summary>
        protected internal override string GetCaption() {
            return string.IsNullOrEmpty(Caption) ? "#" : Caption;
        }
    }
    #endregion
    #region GanttColumnCollection
    [Editor("DevExpress.Web.Design.CommonDesignerEditor, DevExpress.Web.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a",
        "System.Drawing.Design.UITypeEditor,System.Drawing")]
    public class GanttColumnCollection : WebColumnCollectionBase {
        public GanttColumnCollection(IWebControlObject owner)
            : base(owner) {
        }
        [DevExpressWebASPxGanttLocalizedDescription("GanttColumnCollectionItem")]
        public new GanttColumnBase this[int index] {
            get { return InnerList[index] as GanttColumnBase; }
        }
        protected internal ASPxGantt Gantt {
            get { return Owner as ASPxGantt; }
        }
        /// <summary>
        /// Hides the base InnerList and returns the collection itself as IList, so Add, Remove,
        /// IndexOf and Insert go through the collection's own IList members.
        /// </summary>
        protected new IList InnerList { get { return this; } }
        /// <summary>
        /// Only Add rejects null; Insert and Remove pass their argument on unchecked.
        /// </summary>
        public void Add(GanttColumnBase column) {
            if(column == null)
                throw new ArgumentNullException("column");
            InnerList.Add(column);
        }
        public void Remove(GanttColumnBase column) {
            InnerList.Remove(column);
        }
        public int IndexOf(GanttColumnBase column) {
            return InnerList.IndexOf(column);
        }
        public void Insert(int index, GanttColumnBase column) {
            InnerList.Insert(index, column);
        }
        /// <summary>
        /// Reports GanttColumnBase to the base collection as its known item type.
        /// </summary>
        protected override Type GetKnownType() {
            return typeof(GanttColumnBase);
        }
    }
    #endregion
    #region GanttDialogUtils
    /// <summary>
    /// Gives the dialog layout builder a control provider and CSS hooks; the vertical-layout and
    /// small-button hooks do nothing here and can be overridden.
    /// </summary>
    public class GanttDialogUtils : DevExpress.Web.FormLayout.Internal.RuntimeHelpers.IDialogUtils {
        /// <summary>
        /// The provider comes from a virtual factory called in the constructor, so an override runs
        /// before any subclass constructor body and must not rely on subclass fields.
        /// </summary>
        public GanttDialogUtils(ASPxGantt gantt) {
            ControlProvider = CreateControlProvider(gantt);
        }
        protected virtual DevExpress.Web.Internal.LayoutBuilder.DialogControlProvider CreateControlProvider(ASPxGantt gantt) {
            return new ControlProviderImpl(gantt);
        }
        public DevExpress.Web.Internal.LayoutBuilder.DialogControlProvider ControlProvider { get; private set; }
        public virtual void SetLayoutGroupCssClass(LayoutGroup group, string className) {
            group.CssClass = className;
        }
        public virtual void SetLayoutItemCssClass(LayoutItem item, string className) {
            item.CssClass = className;
        }
        public virtual void SetFormLayoutVertical(IFormLayout formLayout) {
        }
        public virtual void SetButtonSmallSize(ASPxButton button) {
        }
        /// <summary>
        /// Provider bound to one gantt; each registration tells the dialog builder which concrete
        /// type to create for a requested type, optionally under a name and with a setup callback.
        /// </summary>
        class ControlProviderImpl : DialogControlProvider {
            protected ASPxGantt Gantt { get; private set; }
            public ControlProviderImpl(ASPxGantt gantt) {
                Gantt = gantt;
            }
            /// <summary>
            /// ASPxButton is registered twice, once plainly and once under the name
            /// "buttonWithImage"; the two-type-argument forms map a base or interface type to a
            /// concrete implementation.
            /// </summary>
            protected override void RegisterKnownTypes() {
                RegisterControl<ASPxRoundPanel>();
                RegisterControl<ASPxDropDownEdit>();
                RegisterControl<ASPxBinaryImage>();
                RegisterControl<ASPxListBox>();
                RegisterControl<ASPxColorEdit>();
                RegisterControl<ASPxComboBox>();
                RegisterControl<ASPxTextBox>();
                RegisterControl<ASPxTokenBox>();
                RegisterControl<ASPxSpinEdit>();
                RegisterControl<ASPxTimeEdit>();
                RegisterControl<ASPxDateEdit>();
                RegisterControl<ASPxCheckBox>();
                RegisterControl<ASPxRadioButton>();
                RegisterControl<ASPxRadioButtonList>();
                RegisterControl<ASPxCheckBoxList>();
                RegisterControl<ASPxMemo>();
                RegisterControl<ASPxLabel>();
                RegisterControl<ASPxButton>();
                RegisterControl<ASPxButton>("buttonWithImage");
                RegisterControl<ASPxButtonEdit>();
                RegisterControl<ASPxHiddenField>();
                RegisterControl<ASPxPanel>();
                RegisterControl<EditButton>();
                RegisterControl<ListEditItem>();
                RegisterControl<ASPxPopupControl>("folderManagerPopup");
                RegisterControl<ContentControl, PopupControlContentControl>("popupControlContentControl");
                RegisterControl<LayoutItemBase, EmptyLayoutItem>("emptyLayoutItem");
                RegisterControl<LayoutItem>();
                RegisterControl<TabbedLayoutGroup>();
                RegisterControl<LayoutGroup>();
                RegisterControl<TabPage>();
                RegisterControl<ASPxPageControl>();
                // Every form layout created through this provider gets the same provider, so the
                // controls it builds come from the same registrations.
                RegisterControl<IFormLayout, GanttDialogFormLayout>(fl => {
                    fl.ControlProvider = this;
                });
                // Each dialog popup is tied to the gantt and is modal, draggable and centered on
                // the window. It closes through its close button or Escape and never opens on its
                // own. It adapts to the window's inner width with a 300-pixel minimum. It reads
                // Gantt.ID at creation, so the gantt's ID must be set before a dialog is built.
                RegisterControl<ASPxPopupControl, GanttDialogControl>(pc => {
                    pc.Gantt = Gantt;
                    pc.AllowDragging = true;
                    pc.EnableClientSideAPI = true;
                    pc.PopupAnimationType = AnimationType.Fade;
                    pc.Modal = true;
                    pc.CloseAction = CloseAction.CloseButton;
                    pc.CloseOnEscape = true;
                    pc.PopupHorizontalAlign = PopupHorizontalAlign.WindowCenter;
                    pc.PopupVerticalAlign = PopupVerticalAlign.WindowCenter;
                    pc.PopupElementID = Gantt.ID;
                    pc.PopupAction = PopupAction.None;
                    pc.ID = "GTDC";
                    pc.SettingsAdaptivity.Mode = PopupControlAdaptivityMode.OnWindowInnerWidth;
                    pc.SettingsAdaptivity.MinWidth = Unit.Pixel(300);
                    pc.SettingsAdaptivity.VerticalAlign = PopupAdaptiveVerticalAlign.WindowCenter;
                    pc.SettingsAdaptivity.HorizontalAlign = PopupAdaptiveHorizontalAlign.Center;
                });
                // The table view is produced by a factory from the supplied controls instead of a
                // parameterless constructor.
                RegisterControl<DevExpress.Web.FormLayout.Internal.RuntimeHelpers.DialogTableView, IEnumerable<Control>>((controls) => {
                    return new DevExpress.Web.FormLayout.Internal.RuntimeHelpers.DialogTableView(controls);
                });
            }
        }
    }
    [ToolboxItem(false)]
    public abstract class GanttDialogUserControl : UserControl, DevExpress.Web.Internal.IDialogFormElementRequiresLoad, DevExpress.Web.FormLayout.Internal.RuntimeHelpers.IDialogUserControl {
        ASPxGantt gantt;
        /// <summary>
        /// Must run before DialogUtils is read; otherwise Owner is null. The owner must also return
        /// a GanttDialogUtils, or the cast in DialogUtils throws.
        /// </summary>
        public void Initialize(DevExpress.Web.FormLayout.Internal.RuntimeHelpers.IDialogUtilsOwner owner) {
            Owner = owner;
        }
        protected DevExpress.Web.FormLayout.Internal.RuntimeHelpers.IDialogUtilsOwner Owner { get; private set; }
        protected GanttDialogUtils DialogUtils {
            get { return (GanttDialogUtils)Owner.GetDialogUtils(); }
        }
        /// <summary>
        /// Walks the parent chain on first access and caches the result; a null result is not
        /// cached, so later reads search again.
        /// </summary>
        protected ASPxGantt Gantt {
            get {
                if(this.gantt == null)
                    this.gantt = FindParentGantt();
                return this.gantt;
            }
        }
        /// <summary>
        /// The client ID is built by ClientIDHelper from the base value.
        /// </summary>
        public override string ClientID {
            get { return ClientIDHelper.GenerateClientID(this, base.ClientID); }
        }
        protected override void OnInit(EventArgs e) {
            // The client ID mode is updated before base initialization runs.
            ClientIDHelper.UpdateClientIDMode(this);
            base.OnInit(e);
        }
        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            // Runs after base load, so child preparation sees the state loaded by the base.
            PrepareChildControls();
        }
        /// <summary>
        /// Both hooks return empty arrays by default; subclasses return the buttons and editors
        /// they contain.
        /// </summary>
        protected virtual ASPxButton[] GetChildDxButtons() {
            return new ASPxButton[] { };
        }
        protected virtual ASPxEditBase[] GetChildDxEdits() {
            return new ASPxEditBase[] { };
        }
        private ASPxGantt FindParentGantt() {
            for(Control parent = Parent; parent != null; parent = parent.Parent) {
                if(parent is ASPxGantt)
                    return parent as ASPxGantt;
            }
            return null;
        }
        protected virtual void PrepareChildControls() {
            EnsureChildControls();
        }
        /// <summary>
        /// Silently does nothing when the template or the container is null.
        /// </summary>
        protected void AddTemplateToControl(Control destinationContainer, ITemplate template) {
            if(template == null || destinationContainer == null)
                return;
            template.InstantiateIn(destinationContainer);
        }
        #region IDialogFormElementRequiresLoad
        /// <summary>
        /// These let the dialog framework run FrameworkInitialize and OnLoad, and through OnLoad
        /// PrepareChildControls, outside the normal page event sequence.
        /// </summary>
        void IDialogFormElementRequiresLoad.ForceInit() {
            FrameworkInitialize();
        }
        void IDialogFormElementRequiresLoad.ForceLoad() {
            OnLoad(EventArgs.Empty);
        }
        #endregion
    }
    #endregion
    #region GanttPopupMenuItemCollection
    /// <summary>
    /// Context-menu item collection that can fill itself with the default task commands and
    /// serialize itself for output.
    /// </summary>
    public class GanttPopupMenuItemCollection : Collection<GanttPopupMenuItem> {
        protected internal GanttPopupMenuItemCollection() {
        }
        /// <summary>
        /// Clears first, so calling this repeatedly rebuilds the defaults rather than duplicating
        /// them. Each command name is the numeric TaskMenuCommand value as a string, and "Add"
        /// carries the new-task and new-subtask entries as child items.
        /// </summary>
        public void CreateDefaultItems() {
            Clear();
            List<GanttPopupMenuItem> items = new List<GanttPopupMenuItem>();
            GanttPopupMenuItem itemAdd = CreateItem("Add", ((int)TaskMenuCommand.Appointment).ToString());
            itemAdd.Items.Add(CreateItem("New Task", ((int)TaskMenuCommand.AppointmentSame).ToString()));
            itemAdd.Items.Add(CreateItem("New Subtask", ((int)TaskMenuCommand.AppointmentSubtask).ToString()));
            items.Add(itemAdd);
            items.Add(CreateItem("Task Details...", ((int)TaskMenuCommand.OpenTaskForm).ToString()));
            items.Add(CreateItem("Remove Task", ((int)TaskMenuCommand.RemoveTask).ToString()));
            items.Add(CreateItem("Remove Dependency", ((int)TaskMenuCommand.RemoveDependency).ToString()));
            Add(items.ToArray());
        }

        /// <summary>
        /// Every overload funnels into the five-argument version; omitted arguments default to
        /// false for beginGroup and empty strings for the image and group names.
        /// </summary>
        protected GanttPopupMenuItem CreateItem(string text, string commandName) {
            return CreateItem(text , commandName, false, "");
        }
        protected GanttPopupMenuItem CreateItem(string text, string commandName, bool beginGroup) {
            return CreateItem(text, commandName, beginGroup, "");
        }
        protected GanttPopupMenuItem CreateItem(string text, string commandName, string imageName) {
            return CreateItem(text, commandName, false, imageName);
        }
        protected GanttPopupMenuItem CreateItem(string text, string commandName, bool beginGroup, string imageName) {
            return CreateItem(text, commandName, beginGroup, imageName, "");
        }

        protected GanttPopupMenuItem CreateItem(string text, string commandName, string imageName, string checkedGroupName) {
            return CreateItem(text, commandName, false, imageName, checkedGroupName);
        }
        protected GanttPopupMenuItem CreateItem(string text, string commandName, bool beginGroup, string imageName, string checkedGroupName) {
            GanttPopupMenuItem item = new GanttPopupMenuItem(text, commandName);
            item.BeginGroup = beginGroup;
            item.ImageName = imageName;
            item.CheckedGroupName = checkedGroupName;
            return item;
        }

        /// <summary>
        /// Produces one hashtable per top-level item; children are nested inside by each item's own
        /// Serialize.
        /// </summary>
        protected internal List<Hashtable> Serialize() {
            List<Hashtable> list = new List<Hashtable>();
            foreach(var item in this)
                list.Add(item.Serialize());
            return list;
        }
    }
    #endregion
    #region GanttPopupMenuItem
    /// <summary>
    /// A menu item whose scalar settings live in the keyed property store, while its child items
    /// sit in a separate list held directly by the item.
    /// </summary>
    public class GanttPopupMenuItem : CollectionItem {
        List<GanttPopupMenuItem> items = new List<GanttPopupMenuItem>();
        public GanttPopupMenuItem()
            : base() {
        }
        public GanttPopupMenuItem(string text)
            : this(text, String.Empty) {
        }

        /// <summary>
        /// The parameterless constructor runs first, then Text and CommandName are stored.
        /// </summary>
        public GanttPopupMenuItem(string text, string commandName)
            : this() {
            Text = text;
            CommandName = commandName;
        }

        #region Properties
        public string Text {
            get { return GetStringProperty("Text", ""); }
            set { SetStringProperty("Text", "", value); }
        }
        public string CommandName {
            get { return GetStringProperty("CommandName", ""); }
            set { SetStringProperty("CommandName", "", value); }
        }
        public string ImageName {
            get { return GetStringProperty("ImageName", ""); }
            set { SetStringProperty("ImageName", "", value); }
        }
        public bool BeginGroup {
            get { return GetBoolProperty("BeginGroup", false); }
            set { SetBoolProperty("BeginGroup", false, value); }
        }
        public string CheckedGroupName {
            get { return GetStringProperty("CheckedGroupName", ""); }
            set { SetStringProperty("CheckedGroupName", "", value); }
        }
        public List<GanttPopupMenuItem> Items { get { return items; } }
        #endregion
        /// <summary>
        /// After the base copy, the five scalar properties are taken from the source when it is a
        /// menu item.
        /// </summary>
        public override void Assign(CollectionItem source) {
            base.Assign(source);
            var item = source as GanttPopupMenuItem;
            if(item != null) {
                Text = item.Text;
                CommandName = item.CommandName;
                ImageName = item.ImageName;
                BeginGroup = item.BeginGroup;
                CheckedGroupName = item.CheckedGroupName;
                Items.Capacity = item.Items.Capacity;
            }
        }
        public override string ToString() {
            return Text;
        }
        /// <summary>
        /// Always writes the "name" and "text" keys. "beginGroup" is written only when true, and
        /// "imageName" and "groupName" only when non-empty. Because Items is set at construction
        /// and never replaced, "items" is also written, as an empty list for a leaf item. For
        /// example, a "Remove Task" item with defaults gives name, text and an empty items list.
        /// </summary>
        protected internal Hashtable Serialize() {
            Hashtable hash = new Hashtable();
            hash["name"] = CommandName;
            hash["text"] = Text;
            if(BeginGroup)
                hash["beginGroup"] = BeginGroup;
            if(!string.IsNullOrEmpty(ImageName))
                hash["imageName"] = ImageName;
            if (!string.IsNullOrEmpty(CheckedGroupName))
                hash["groupName"] = CheckedGroupName;
            if(Items != null) {
                List<Hashtable> items = new List<Hashtable>();
                foreach(GanttPopupMenuItem item in Items)
                    items.Add(item.Serialize());
                hash["items"] = items;
            }
            return hash;
        }
    }
    #endregion
}
namespace DevExpress.Web.ASPxGantt.Internal {
    using System;
#pragma warning disable 1591
    [AttributeUsage(AttributeTargets.All)]
    internal class DevExpressWebASPxGanttLocalizedDescriptionAttribute : DescriptionAttribute {
        /// <summary>
        /// One resource manager shared by every instance, created lazily under a lock with a second
        /// null check so concurrent first reads create it once.
        /// </summary>
        static System.Resources.ResourceManager rm;
        bool loaded;
        public DevExpressWebASPxGanttLocalizedDescriptionAttribute(string name) : base(name) {
        }
        public override string Description {
            get {
                // The flag is set before the lookup, so each instance queries resources only once;
                // the result replaces DescriptionValue, which base.Description then returns.
                if(!loaded) {
                    loaded = true;
                    if(rm == null) {
                        lock(typeof(DevExpressWebASPxGanttLocalizedDescriptionAttribute)) {
                            if(rm == null)
                                rm = new System.Resources.ResourceManager("DevExpress.Web.ASPxGantt.Descriptions", typeof(DevExpressWebASPxGanttLocalizedDescriptionAttribute).Assembly);
                        }
                    }
                    DescriptionValue = rm.GetString(base.Description);
                }
                return base.Description;
            }
        }
    }
#pragma warning restore 1591
}
