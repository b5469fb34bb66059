/*
 * An ASP.NET Gantt control that binds four separate data sources: tasks, dependencies, resources
 * and resource assignments. Each source is reached through a named data helper, and each bound
 * sequence is turned into a typed list by DataUpdateHelper. When the control renders, its
 * settings, work-time rules and the client model built from those lists are written into the
 * properties of the ASPxClientGantt client object. On a postback or callback, the client-modified
 * values held in client object state are applied first. The callback argument is then parsed: a
 * command callback creates and runs a GanttCommand, and any other callback renders the dialog form
 * that CreateDialogs built from the "currentDialog" state value. Item insert, update and delete
 * events are stored in Events under static keys and raised through protected internal Raise
 * methods.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress;
using DevExpress.Web;
using DevExpress.Web.FormLayout.Internal.RuntimeHelpers;
using DevExpress.Utils;
using DevExpress.Utils.Design;
using DevExpress.Web.ASPxGantt.Internal;
using System.ComponentModel.Design;
using DevExpress.Web.Internal;
using System.Web.UI.Design;
using DevExpress.Web.Design;
using System.ComponentModel;
using DevExpress.Web.Data;
namespace DevExpress.Web.ASPxGantt {
    [
	ToolboxBitmap(typeof(GanttToolboxBitmapAccess), "ASPxGantt.bmp"),
	ToolboxTabName("DX.19.2: Data & Analytics"),
	Designer("DevExpress.Web.ASPxGantt.Design.ASPxGanttDesigner, DevExpress.Web.v19.2.Design, Version=19.2.6.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a"),
	DXWebToolboxItem(true),
	LicenseProvider(typeof(DevExpress.Web.ASPxGantt.Internal.ASPxGanttLicenseProvider)),
	DXClientDocumentationProviderWeb("ASPxGantt")
	]
    public class ASPxGantt : ASPxDataWebControl, IControlDesigner, IDialogUtilsOwner {
        /// <summary>
        /// Key in client object state for the Hashtable of values changed on the client;
        /// ApplyPostData reads it before any command runs.
        /// </summary>
        internal const string ClientChangedDataKey = "batchEditClientModifiedValues";
        /// <summary>
        /// These four helper names are used both when registering helpers in RegisterDataHelpers
        /// and as case labels in PerformDataBinding, so they must stay constant and distinct;
        /// renaming one without the other makes PerformDataBinding throw for that source.
        /// </summary>
        internal const string TasksDataHelperName = "Tasks";
        internal const string DependenciesDataHelperName = "Dependencies";
        internal const string ResourcesDataHelperName = "Resources";
        internal const string ResourceAssignmentsDataHelperName = "ResourceAssignments";
        internal const string GanttResourcePath = "DevExpress.Web.ASPxGantt.";
        internal const string ResourceImagesPath = "DevExpress.Web.ASPxGantt.Images.";
        internal const string GanttResourceScriptsPath = "DevExpress.Web.ASPxGantt.Scripts.";
        /// <summary>
        /// Embedded script resources registered at the end of RegisterIncludeScripts, after the
        /// grid and tree list helper scripts.
        /// </summary>
        internal const string ScriptResourceName = "DevExpress.Web.ASPxGantt.Scripts.Gantt.js";
        internal const string DialogsScriptResourceName = "DevExpress.Web.ASPxGantt.Scripts.Dialogs.js";
        internal const string GanttCoreScriptResourceName = "DevExpress.Web.ASPxGantt.Scripts.GanttCore.js";
        internal const string GanttDataUpdateDispatcherScriptResourceName = "DevExpress.Web.ASPxGantt.Scripts.DataUpdateDispatcher.js";
        internal const string GanttTreeListScriptResourceName = "DevExpress.Web.ASPxGantt.Scripts.TreeList.js";
        internal const string GanttCssPath = "DevExpress.Web.ASPxGantt.Css.";
        /// <summary>
        /// The default render stylesheet is registered separately from the two system stylesheets,
        /// in RegisterDefaultRenderCssFile.
        /// </summary>
        internal const string GanttDefaultCssName = "DevExpress.Web.ASPxGantt.Css.Default.css";
        internal const string GanttCoreSystemCssName = "DevExpress.Web.ASPxGantt.Css.System_GanttCore.css";
        internal const string GanttSystemCssName = "DevExpress.Web.ASPxGantt.Css.System.css";
        internal const string GanttDialogContainerID = "GTDC";
        internal const string GanttPopupMenuContainerID = "GTPUM";
        internal const string GanttSkinControlName = "Gantt";
        /// <summary>
        /// Each key object is shared by an event's add/remove accessors and its matching Raise
        /// method; a handler added under one key is found only by a Raise method that reads the
        /// same key.
        /// </summary>
        static readonly object EventGanttDataUpdate = new object();
        static readonly object EventTaskUpdated = new object();
        static readonly object EventTaskDeleted = new object();
        static readonly object EventTaskInserted = new object();
        static readonly object EventDependencyDeleted = new object();
        static readonly object EventDependencyInserted = new object();
        static readonly object EventResourceInserted = new object();
        static readonly object EventResourceUpdated = new object();
        static readonly object EventResourceDeleted = new object();
        static readonly object EventResourceAssignmentDeleted = new object();
        static readonly object EventResourceAssignmentInserted = new object();
        /// <summary>
        /// Dialog control built by CreateDialogs for the current request; it stays null when client
        /// state names no dialog or the control is in design mode.
        /// </summary>
        Control currentDialogForm = null;

        /// <summary>
        /// The helpers receive this instance before any settings exist, and Mappings comes from the
        /// virtual CreateMappings, so an override runs before a derived constructor body has
        /// executed.
        /// </summary>
        public ASPxGantt() {
            DataUpdateHelper = new GanttDataUpdateHelper(this);
            RenderHelper = new GanttRenderHelper(this);
            CallbackHelper = new GanttCallbackHelper(this);
            EnableCallBacksInternal = true;
            Mappings = CreateMappings();
            WorkTimeRules = new WorkTimeRulesCollection(this);
            SettingsGanttView = new GanttViewSettings(this);
            SettingsEditing = new GanttSettingsEditing(this);
            SettingsTaskList = new GanttSettingsTaskList(this);
            // The loading panel delay is set to zero, so the panel is not postponed.
            SettingsLoadingPanel.Delay = 0;
        }
        [AutoFormatEnable, Category("Styles"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), PersistenceMode(PersistenceMode.InnerProperty)]
        public GanttStyles Styles {
            get { return (GanttStyles)StylesInternal; }
        }
        [AutoFormatDisable, Category("Data"), DevExpressWebASPxGanttLocalizedDescription("ASPxGanttMappings"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), NotifyParentProperty(true), PersistenceMode(PersistenceMode.InnerProperty), TypeConverter(typeof(ExpandableObjectConverter)), MergableProperty(false)]
        public GanttMappings Mappings { get; private set; }

        [AutoFormatDisable, Browsable(false), Category("Client-Side"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Dictionary<string, object> JSProperties {
            get { return JSPropertiesInternal; }
        }
        protected GanttControl MainControl { get; private set; }

        protected override void CreateControlHierarchy() {
            // Design mode gets a design-time control; both variants share the same RenderHelper.
            MainControl = DesignMode ? new GanttControlDesignTime(RenderHelper) : new GanttControl(RenderHelper);
            Controls.Add(MainControl);
            base.CreateControlHierarchy();
            // Dialogs are created after the main control and the base hierarchy, so the dialog
            // form is added to the control tree after them.
            CreateDialogs();
        }
        /// <summary>
        /// Builds a dialog only at run time and only when client state names one. On a callback the
        /// form is data-bound first and only then given the request's post data, so the submitted
        /// editor values overwrite the bound values before GetCallbackResult renders the form.
        /// </summary>
        protected virtual void CreateDialogs()
        {
            if (!DesignMode && !string.IsNullOrEmpty(CurrentDialogName))
            {
                CurrentDialogForm = CreateDialogFromControl(CurrentDialogName, this);
                if (Page != null && Page.IsCallback)
                {
                    CurrentDialogForm.DataBind();
                    RenderUtils.LoadPostDataRecursive(CurrentDialogForm, Request.Params, true);
                }
            }
        }
        /// <summary>
        /// Creation fails with ArgumentException for any name CreateDefaultForm does not know.
        /// Initialize is called only when the form implements IDialogUserControl. The form is then
        /// prepared under the given parent with the dialog name.
        /// </summary>
        protected internal Control CreateDialogFromControl(string  dialogName, WebControl parent) {
            Control dialog = CreateDefaultForm(dialogName);
            (dialog as IDialogUserControl)?.Initialize(this);
            PrepareUserControl(dialog, parent, dialogName, true);
            return dialog;
        }

        /// <summary>
        /// Set in RaiseCallbackEvent and read in GetCallbackResult; it is null outside a callback.
        /// </summary>
        protected GanttCallbackArgsReader CallbackArgumentsReader { get; set; }
        protected internal GanttDataUpdateHelper DataUpdateHelper {get; private set; }
        protected internal GanttRenderHelper RenderHelper { get; private set; }
        
        protected internal GanttCallbackHelper CallbackHelper { get; private set; }
        /// <summary>
        /// Returns the Tasks list itself, which stays null until task data has been bound through
        /// LoadTasksData.
        /// </summary>
        protected internal object TreeListData {
            get { return  Tasks; }
        }
        protected internal virtual TreeListInitializer CreateTreeListInitializer() {
            return new TreeListInitializer(this);
        }

        protected Control CurrentDialogForm {
            get { return currentDialogForm; }
            set { currentDialogForm = value; }
        }
        /// <summary>
        /// Comes from the "currentDialog" entry in client object state; a null or empty value means
        /// no dialog is open, so CreateDialogs does nothing.
        /// </summary>
        protected string CurrentDialogName {
            get { return GetClientObjectStateValue<string>("currentDialog"); }
        }
        protected virtual GanttMappings CreateMappings() {
            return new GanttMappings(this);
        }
        protected override string GetSkinControlName() {
            return GanttSkinControlName;
        }
        protected override void RegisterSystemCssFile() {
            // Both the control's own system stylesheet and the core system stylesheet are
            // registered after the base control's system CSS.
            base.RegisterSystemCssFile();
            ResourceManager.RegisterCssResource(Page, typeof(ASPxGantt), GanttSystemCssName);
            ResourceManager.RegisterCssResource(Page, typeof(ASPxGantt), GanttCoreSystemCssName);
        }
        protected override void RegisterDefaultRenderCssFile() {
            ResourceManager.RegisterCssResource(Page, typeof(ASPxGantt), GanttDefaultCssName);
        }
        /// <summary>
        /// Registers the shared dialog, scroll, drag-and-drop and office utility scripts. It then
        /// registers the grid helper scripts and the tree list scripts, and finally the control's
        /// own scripts, in that order.
        /// </summary>
        protected override void RegisterIncludeScripts() {
            base.RegisterIncludeScripts();
            this.RegisterDialogUtilsScripts();
            this.RegisterScrollUtilsScripts();
            this.RegisterDragAndDropUtilsScripts();
            this.RegisterOfficeUtilsScripts();
            RegisterIncludeScript(typeof(ASPxWebControl), "DevExpress.Web.Scripts.Grid.Helpers.HelperBase.js");
            RegisterIncludeScript(typeof(ASPxWebControl), "DevExpress.Web.Scripts.Grid.Helpers.Table.js");
            RegisterIncludeScript(typeof(ASPxWebControl), "DevExpress.Web.Scripts.Grid.Helpers.Scrolling.js");
            RegisterIncludeScript(typeof(ASPxWebControl), "DevExpress.Web.Scripts.Grid.Helpers.NavigationHelper.js");
            RegisterIncludeScript(typeof(ASPxWebControl), "DevExpress.Web.Scripts.Grid.Helpers.BatchEditing.js");
            RegisterIncludeScript(typeof(ASPxWebControl), "DevExpress.Web.Scripts.Grid.Helpers.CellFocus.js");
            RegisterIncludeScript(typeof(ASPxWebControl), "DevExpress.Web.Scripts.Grid.Helpers.Resizing.js");
            RegisterIncludeScript(typeof(DevExpress.Web.ASPxTreeList.ASPxTreeList), "DevExpress.Web.ASPxTreeList.Scripts.TableHelper.js");
            RegisterIncludeScript(typeof(DevExpress.Web.ASPxTreeList.ASPxTreeList), "DevExpress.Web.ASPxTreeList.Scripts.ColumnResizing.js");
            RegisterIncludeScript(typeof(DevExpress.Web.ASPxTreeList.ASPxTreeList), "DevExpress.Web.ASPxTreeList.Scripts.Scrolling.js");
            RegisterIncludeScript(typeof(DevExpress.Web.ASPxTreeList.ASPxTreeList), "DevExpress.Web.ASPxTreeList.Scripts.CellFocus.js");
            RegisterIncludeScript(typeof(DevExpress.Web.ASPxTreeList.ASPxTreeList), "DevExpress.Web.ASPxTreeList.Scripts.BatchEditing.js");
            RegisterIncludeScript(typeof(DevExpress.Web.ASPxTreeList.ASPxTreeList), "DevExpress.Web.ASPxTreeList.Scripts.TreeList.js");
            RegisterIncludeScript(typeof(ASPxGantt), ScriptResourceName);
            RegisterIncludeScript(typeof(ASPxGantt), GanttCoreScriptResourceName);
            RegisterIncludeScript(typeof(ASPxGantt), DialogsScriptResourceName);
            RegisterIncludeScript(typeof(ASPxGantt), GanttDataUpdateDispatcherScriptResourceName);
            RegisterIncludeScript(typeof(ASPxGantt), GanttTreeListScriptResourceName);
        }
        /// <summary>
        /// Functionality scripts are emitted only while the control is enabled.
        /// </summary>
        protected override bool HasFunctionalityScripts() {
            return IsEnabled();
        }
        /// <summary>
        /// The loading div exists only when editing is enabled in SettingsEditing.
        /// </summary>
        protected override bool HasLoadingDiv() {
            return SettingsEditing.Enabled;
        }
        protected override string GetClientObjectClassName() {
            return "ASPxClientGantt";
        }
        protected override void GetCreateClientObjectProperties(IDictionary properties)
        {
            base.GetCreateClientObjectProperties(properties);
            AppendGanttClientInfo(properties);
        }

        /// <summary>
        /// These four keys become properties of the client object. clientModelInfo is built by
        /// DataUpdateHelper from the lists loaded during data binding, so it reflects whatever data
        /// was bound before rendering.
        /// </summary>
        protected internal virtual void AppendGanttClientInfo(IDictionary properties) {
            properties["ganttViewSettings"] = SettingsGanttView.GetClientInfo();
            properties["settingsEditing"] = SettingsEditing.GetClientInfo();
            properties["clientModelInfo"] = DataUpdateHelper.CreateClientModelInfo();
            properties["workTimeRules"] = WorkTimeRules.GetClientInfo();
        }

        #region Overrides for hidden properties
        /// <summary>
        /// The single DataMember, DataSource and DataSourceID inherited from the base are replaced
        /// by plain auto-properties that are hidden from designers and editors. The per-entity
        /// properties below are what feed the data helpers.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override string DataMember {
            get;
            set;
        }
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override object DataSource {
            get;
            set;
        }
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override string DataSourceID {
            get;
            set;
        }
        #endregion

        #region Tasks Datasource Properties

        /// <summary>
        /// Each tasks property forwards to the helper registered under "Tasks". The helper is
        /// looked up in DataContainer on every access, so RegisterDataHelpers must have run first
        /// or the getter dereferences null.
        /// </summary>
        [DefaultValue(null), AutoFormatDisable, Category("Data")]
        public virtual object TasksDataSource {
            get { return TasksDataHelper.DataSource; }
            set { TasksDataHelper.DataSource = value; }
        }
        [DefaultValue(""), AutoFormatDisable, Category("Data")]
        public virtual string TasksDataSourceID {
            get { return TasksDataHelper.DataSourceID; }
            set { TasksDataHelper.DataSourceID = value; }
        }
        [DefaultValue(""), AutoFormatDisable, Category("Data")]
        public virtual string TasksDataMember {
            get { return TasksDataHelper.DataMember; }
            set { TasksDataHelper.DataMember = value; }
        }

        #endregion
        #region Dependencies Datasource Properties

        /// <summary>
        /// Same forwarding pattern as tasks, through the "Dependencies" helper.
        /// </summary>
        [DefaultValue(null), AutoFormatDisable, Category("Data")]
        public virtual object DependenciesDataSource {
            get { return DependenciesDataHelper.DataSource; }
            set { DependenciesDataHelper.DataSource = value; }
        }
        [DefaultValue(""), AutoFormatDisable, Category("Data")]
        public virtual string DependenciesDataSourceID {
            get { return DependenciesDataHelper.DataSourceID; }
            set { DependenciesDataHelper.DataSourceID = value; }
        }
        [DefaultValue(""), AutoFormatDisable, Category("Data")]
        public virtual string DependenciesDataMember {
            get { return DependenciesDataHelper.DataMember; }
            set { DependenciesDataHelper.DataMember = value; }
        }

        #endregion
        #region Resources Datasource Properties

        /// <summary>
        /// Same forwarding pattern, through the "Resources" helper.
        /// </summary>
        [DefaultValue(null), AutoFormatDisable, Category("Data")]
        public virtual object ResourcesDataSource {
            get { return ResourcesDataHelper.DataSource; }
            set { ResourcesDataHelper.DataSource = value; }
        }
        [DefaultValue(""), AutoFormatDisable, Category("Data")]
        public virtual string ResourcesDataSourceID {
            get { return ResourcesDataHelper.DataSourceID; }
            set { ResourcesDataHelper.DataSourceID = value; }
        }
        [DefaultValue(""), AutoFormatDisable, Category("Data")]
        public virtual string ResourcesDataMember {
            get { return ResourcesDataHelper.DataMember; }
            set { ResourcesDataHelper.DataMember = value; }
        }

        #endregion
        #region Resource Assignments Datasource Properties

        /// <summary>
        /// Same forwarding pattern, through the "ResourceAssignments" helper.
        /// </summary>
        [DefaultValue(null), AutoFormatDisable, Category("Data")]
        public virtual object ResourceAssignmentsDataSource {
            get { return ResourceAssignmentsDataHelper.DataSource; }
            set { ResourceAssignmentsDataHelper.DataSource = value; }
        }
        [DefaultValue(""), AutoFormatDisable, Category("Data")]
        public virtual string ResourceAssignmentsDataSourceID {
            get { return ResourceAssignmentsDataHelper.DataSourceID; }
            set { ResourceAssignmentsDataHelper.DataSourceID = value; }
        }
        [DefaultValue(""), AutoFormatDisable, Category("Data")]
        public virtual string ResourceAssignmentsDataMember {
            get { return ResourceAssignmentsDataHelper.DataMember; }
            set { ResourceAssignmentsDataHelper.DataMember = value; }
        }

        /// <summary>
        /// These rules are sent to the client in AppendGanttClientInfo and take part in view state
        /// through GetStateManagedObjects.
        /// </summary>
        [
        AutoFormatDisable,
        Category("Data"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        PersistenceMode(PersistenceMode.InnerProperty)
        ]
        public WorkTimeRulesCollection WorkTimeRules { get; private set; }
        #endregion

        [AutoFormatDisable, Category("Client-Side"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), PersistenceMode(PersistenceMode.InnerProperty), MergableProperty(false)]
        public GanttClientSideEvents ClientSideEvents {
            // Uses an as-cast, so the property is null if CreateClientSideEvents is overridden to
            // return another type.
            get { return ClientSideEventsInternal as GanttClientSideEvents; }
        }
        [AutoFormatDisable, Category("Client-Side"), DefaultValue(""), DevExpressWebASPxGanttLocalizedDescription("ASPxGanttClientInstanceName"), Localizable(false)]
        public string ClientInstanceName {
            get { return ClientInstanceNameInternal; }
            set { ClientInstanceNameInternal = value; }
        }

        /// <summary>
        /// The handler is stored under EventCustomJsProperties, the same key
        /// RaiseCustomJSProperties reads when building custom JS properties.
        /// </summary>
        [Category("Client-Side")]
        public event GanttCustomJSPropertiesEventHandler CustomJSProperties {
            add { Events.AddHandler(EventCustomJsProperties, value); }
            remove { Events.RemoveHandler(EventCustomJsProperties, value); }
        }

        [
        AutoFormatEnable,
        Category("Settings"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        PersistenceMode(PersistenceMode.InnerProperty)
        ]
        public GanttViewSettings SettingsGanttView { get; private set; }
        [
        AutoFormatEnable,
        Category("Settings"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        PersistenceMode(PersistenceMode.InnerProperty)
        ]
        public GanttSettingsEditing SettingsEditing { get; private set; }
        [
        AutoFormatEnable,
        Category("Settings"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        PersistenceMode(PersistenceMode.InnerProperty)
        ]
        public GanttSettingsTaskList SettingsTaskList { get; private set; }

        /// <summary>
        /// Handlers are stored under EventGanttDataUpdate and run by RaiseGanttDataUpdate.
        /// </summary>
        [
        DevExpressWebASPxGanttLocalizedDescription("ASPxGanttDataUpdate"),
        Category("Action")
        ]
        public event ASPxGanttDataUpdateEventHandler DataUpdate {
            add { Events.AddHandler(EventGanttDataUpdate, value); }
            remove { Events.RemoveHandler(EventGanttDataUpdate, value); }
        }

        [
        DevExpressWebASPxGanttLocalizedDescription("ASPxGanttTaskDeleted"),
        Category("Action")
        ]
        public event ASPxDataDeletedEventHandler TaskDeleted {
            add { Events.AddHandler(EventTaskDeleted, value); }
            remove { Events.RemoveHandler(EventTaskDeleted, value); }
        }
        [Category("Action")]
        public event GanttItemInsertedEventHandler TaskInserted {
            add { Events.AddHandler(EventTaskInserted, value); }
            remove { Events.RemoveHandler(EventTaskInserted, value); }
        }
        [Category("Action")]
        public event ASPxDataUpdatedEventHandler TaskUpdated {
            add { Events.AddHandler(EventTaskUpdated, value); }
            remove { Events.RemoveHandler(EventTaskUpdated, value); }
        }

        [
        DevExpressWebASPxGanttLocalizedDescription("ASPxGanttDependencyDeleted"),
        Category("Action")]
        public event ASPxDataDeletedEventHandler DependencyDeleted {
            add { Events.AddHandler(EventDependencyDeleted, value); }
            remove { Events.RemoveHandler(EventDependencyDeleted, value); }
        }
        [Category("Action")]
        public event GanttItemInsertedEventHandler DependencyInserted {
            add { Events.AddHandler(EventDependencyInserted, value); }
            remove { Events.RemoveHandler(EventDependencyInserted, value); }
        }

        [Category("Action")]
        public event GanttItemInsertedEventHandler ResourceInserted {
            add { Events.AddHandler(EventResourceInserted, value); }
            remove { Events.RemoveHandler(EventResourceInserted, value); }
        }
        [Category("Action")]
        public event ASPxDataUpdatedEventHandler ResourceUpdated {
            add { Events.AddHandler(EventResourceUpdated, value); }
            remove { Events.RemoveHandler(EventResourceUpdated, value); }
        }
        [Category("Action")]
        public event ASPxDataDeletedEventHandler ResourceDeleted {
            add { Events.AddHandler(EventResourceDeleted, value); }
            remove { Events.RemoveHandler(EventResourceDeleted, value); }
        }

        [Category("Action")]
        public event GanttItemInsertedEventHandler ResourceAssignmentInserted {
            add { Events.AddHandler(EventResourceAssignmentInserted, value); }
            remove { Events.RemoveHandler(EventResourceAssignmentInserted, value); }
        }
        [Category("Action")]
        public event ASPxDataDeletedEventHandler ResourceAssignmentDeleted {
            add { Events.AddHandler(EventResourceAssignmentDeleted, value); }
            remove { Events.RemoveHandler(EventResourceAssignmentDeleted, value); }
        }

        protected override ClientSideEventsBase CreateClientSideEvents() {
            return new GanttClientSideEvents();
        }
        protected override ImagesBase CreateImages() {
            return new GanttImages(this);
        }
        protected override StylesBase CreateStyles() {
            return new GanttStyles(this);
        }
        /// <summary>
        /// Every registered source gets its own GanttDataHelper, told which name it serves.
        /// </summary>
        protected override DataHelperBase CreateDataHelper(string name) {
            return new GanttDataHelper(this, name);
        }
        /// <summary>
        /// Registers exactly four helpers. The TasksDataHelper, DependenciesDataHelper,
        /// ResourcesDataHelper and ResourceAssignmentsDataHelper getters look them up by these same
        /// names.
        /// </summary>
        protected override void RegisterDataHelpers() {
            DataContainer.RegisterDataHelper(CreateDataHelper(TasksDataHelperName));
            DataContainer.RegisterDataHelper(CreateDataHelper(DependenciesDataHelperName));
            DataContainer.RegisterDataHelper(CreateDataHelper(ResourcesDataHelperName));
            DataContainer.RegisterDataHelper(CreateDataHelper(ResourceAssignmentsDataHelperName));
        }
        /// <summary>
        /// Applies the client-changed values and then returns true whether or not anything was
        /// loaded.
        /// </summary>
        protected override bool LoadPostData(NameValueCollection postCollection) {
            ApplyPostData();
            return true;
        }
        
        /// <summary>
        /// Runs the command encoded in the argument before the base handler sees the postback.
        /// </summary>
        protected override void RaisePostBackEvent(string eventArgument) {
            RaiseCallbackPostBackEventCore(eventArgument);
            base.RaisePostBackEvent(eventArgument);
        }
        /// <summary>
        /// Client changes are applied before the argument is parsed, so a command sees the modified
        /// values. A non-command callback executes nothing here and is answered by rendering the
        /// dialog form in GetCallbackResult.
        /// </summary>
        protected override void RaiseCallbackEvent(string eventArgument) {
            ApplyPostData();
            CallbackArgumentsReader = new GanttCallbackArgsReader(eventArgument);
            if(CallbackArgumentsReader.IsCommandCallback) {
                RaiseCallbackPostBackEventCore(eventArgument);
            }
        }
        /// <summary>
        /// The factory builds the command from the raw argument and the CallbackHelper. The command
        /// is kept in CurrentCommand so GetCallbackResult can ask it for the response.
        /// </summary>
        protected void RaiseCallbackPostBackEventCore(string arg) {
            CurrentCommand = GanttCommandFactory.CreateCommandByArgs(CallbackHelper, arg);
            CurrentCommand.Execute();
        }
        void ApplyPostData() {
            // Without client object state there is nothing to apply, and DataUpdateHelper is left
            // untouched.
            if(ClientObjectState == null) return;
            DataUpdateHelper.LoadClientChangedData(this.GetClientObjectStateValue<Hashtable>(ClientChangedDataKey));
        }
        /// <summary>
        /// Relies on CallbackArgumentsReader set in RaiseCallbackEvent. A command callback returns
        /// the command's own result; otherwise the current dialog form is rendered, which itself
        /// nests a second BeginRendering/EndRendering pair inside this one.
        /// </summary>
        protected override object GetCallbackResult() {
            BeginRendering();
            try {
                if(CallbackArgumentsReader.IsCommandCallback)
                    return CurrentCommand.GetCallbackResult();
                else
                    return GetDialogFormRenderResult("DialogForm");
            } finally {
                EndRendering();
            }
        }
        /// <summary>
        /// Raises CustomJSProperties over the shared JSProperties dictionary and returns null when
        /// it is still empty, so no custom properties are emitted.
        /// </summary>
        protected override IDictionary<string, object> GetCustomJSProperties() {
            var e = new GanttCustomJSPropertiesEventArgs(JSPropertiesInternal);
            RaiseCustomJSProperties(e);
            return e.Properties.Count > 0 ? e.Properties : null;
        }
        
        protected void RaiseCustomJSProperties(GanttCustomJSPropertiesEventArgs e) {
            GanttCustomJSPropertiesEventHandler handler = 
                Events[EventCustomJsProperties] as GanttCustomJSPropertiesEventHandler;
            if(handler != null)
                handler(this, e);
        }

        protected internal GanttCommand CurrentCommand { get; set; }
        protected internal GanttDataHelper TasksDataHelper {
            get { return DataContainer[TasksDataHelperName] as GanttDataHelper; }
        }
        protected internal GanttDataHelper DependenciesDataHelper {
            get { return DataContainer[DependenciesDataHelperName] as GanttDataHelper; }
        }
        protected internal GanttDataHelper ResourcesDataHelper {
            get { return DataContainer[ResourcesDataHelperName] as GanttDataHelper; }
        }
        protected internal GanttDataHelper ResourceAssignmentsDataHelper {
            get { return DataContainer[ResourceAssignmentsDataHelperName] as GanttDataHelper; }
        }

        /// <summary>
        /// Each of these four methods returns null when its source has neither an object nor an ID
        /// set; otherwise it returns the view from GetData under the matching helper name.
        /// </summary>
        protected internal DataSourceView GetTasksDataSourceView() {
            if(!HasTasksDataSource()) return null;
            return GetData(TasksDataHelperName);
        }
        protected internal DataSourceView GetDependenciesDataSourceView() {
            if(!HasDependenciesDataSource()) return null;
            return GetData(DependenciesDataHelperName);
        }
        protected internal DataSourceView GetResourcesDataSourceView() {
            if(!HasResourcesDataSource()) return null;
            return GetData(ResourcesDataHelperName);
        }
        protected internal DataSourceView GetResourceAssignmentsDataSourceView() {
            if(!HasResourceAssignmentsDataSource()) return null;
            return GetData(ResourceAssignmentsDataHelperName);
        }
        /// <summary>
        /// A source counts as present when its object is set or its ID is non-empty; a DataMember
        /// alone does not count.
        /// </summary>
        protected internal virtual bool HasTasksDataSource() {
            return TasksDataSource != null || !string.IsNullOrEmpty(TasksDataSourceID);
        }
        protected internal virtual bool HasDependenciesDataSource() {
            return DependenciesDataSource != null || !string.IsNullOrEmpty(DependenciesDataSourceID);
        }
        protected internal virtual bool HasResourcesDataSource() {
            return ResourcesDataSource != null || !string.IsNullOrEmpty(ResourcesDataSourceID);
        }
        protected internal virtual bool HasResourceAssignmentsDataSource() {
            return ResourceAssignmentsDataSource != null || !string.IsNullOrEmpty(ResourceAssignmentsDataSourceID);
        }
        /// <summary>
        /// Selects the four sources one after another in a fixed order: tasks, dependencies,
        /// resources, assignments.
        /// </summary>
        protected internal void PerformSelectAll() {
            PerformSelect(TasksDataHelperName);
            PerformSelect(DependenciesDataHelperName);
            PerformSelect(ResourcesDataHelperName);
            PerformSelect(ResourceAssignmentsDataHelperName);
        }
        protected internal void PerformSelectTasks() {
            PerformSelect(TasksDataHelperName);
        }

        /// <summary>
        /// Routes bound data to the loader for that helper name. Any other name throws a plain
        /// Exception whose message is that name.
        /// </summary>
        protected internal override void PerformDataBinding(string dataHelperName, IEnumerable data) {
            switch(dataHelperName) {
                case TasksDataHelperName: LoadTasksData(data); return;
                case DependenciesDataHelperName: LoadDependenciesData(data); return;
                case ResourcesDataHelperName: LoadResourcesData(data); return;
                case ResourceAssignmentsDataHelperName: LoadResourceAssignmentsData(data); return;
                default:
                    throw new Exception(dataHelperName);
            }
        }
        /// <summary>
        /// Only the tasks load resets the control hierarchy, because the tree list reads its data
        /// from the Tasks list; the other three loads just replace their lists.
        /// </summary>
        void LoadTasksData(IEnumerable source) {
            Tasks = DataUpdateHelper.LoadTasks(source);
            this.ResetControlHierarchy();
        }
        void LoadDependenciesData(IEnumerable source) {
            Dependencies = DataUpdateHelper.LoadDependencies(source);
        }
        void LoadResourcesData(IEnumerable source) {
            Resources = DataUpdateHelper.LoadResources(source);
        }
        void LoadResourceAssignmentsData(IEnumerable source) {
            ResourceAssignments = DataUpdateHelper.LoadResourceAssignments(source);
        }

        /// <summary>
        /// Stays null until SetTaskIdOrder stores an order; the sequence is kept as given, without
        /// being copied.
        /// </summary>
        protected internal IEnumerable<object> TaskIdOrder { get; private set; }
        protected internal void SetTaskIdOrder(IEnumerable<object> order) {
            TaskIdOrder = order;
        }

        /// <summary>
        /// These lists are null before binding, and each load replaces its list wholesale rather
        /// than merging into it.
        /// </summary>
        protected internal List<GanttTask> Tasks;
        protected internal List<GanttDependency> Dependencies;
        protected internal List<GanttResource> Resources;
        protected internal List<GanttResourceAssignment> ResourceAssignments;

        /// <summary>
        /// Each Raise method follows the same pattern: it looks up the delegate under its static
        /// key and calls it only when a handler is subscribed.
        /// </summary>
        protected internal void RaiseGanttDataUpdate(GanttDataUpdateEventArgs e) {
            ASPxGanttDataUpdateEventHandler handler = Events[EventGanttDataUpdate] as ASPxGanttDataUpdateEventHandler;
            if(handler != null)
                handler(this, e);
        }
        protected internal void RaiseTaskInserted(GanttItemInsertedEventArgs e) {
            GanttItemInsertedEventHandler handler = Events[EventTaskInserted] as GanttItemInsertedEventHandler;
            if(handler != null)
                handler(this, e);
        }
        protected internal void RaiseTaskUpdated(ASPxDataUpdatedEventArgs e) {
            var handler = Events[EventTaskUpdated] as ASPxDataUpdatedEventHandler;
            if(handler != null)
                handler(this, e);
        }
        protected internal void RaiseTaskDeleted(ASPxDataDeletedEventArgs e) {
            var handler = Events[EventTaskDeleted] as ASPxDataDeletedEventHandler;
            if(handler != null)
                handler(this, e);
        }

        protected internal void RaiseDependencyInserted(GanttItemInsertedEventArgs e) {
            GanttItemInsertedEventHandler handler = Events[EventDependencyInserted] as GanttItemInsertedEventHandler;
            if(handler != null)
                handler(this, e);
        }
        protected internal void RaiseDependencyDeleted(ASPxDataDeletedEventArgs e) {
            var handler = Events[EventDependencyDeleted] as ASPxDataDeletedEventHandler;
            if(handler != null)
                handler(this, e);
        }

        protected internal void RaiseResourceInserted(GanttItemInsertedEventArgs e) {
            GanttItemInsertedEventHandler handler = Events[EventResourceInserted] as GanttItemInsertedEventHandler;
            if(handler != null)
                handler(this, e);
        }
        protected internal void RaiseResourceUpdated(ASPxDataUpdatedEventArgs e) {
            var handler = Events[EventResourceUpdated] as ASPxDataUpdatedEventHandler;
            if(handler != null)
                handler(this, e);
        }
        protected internal void RaiseResourceDeleted(ASPxDataDeletedEventArgs e) {
            var handler = Events[EventResourceDeleted] as ASPxDataDeletedEventHandler;
            if(handler != null)
                handler(this, e);
        }

        protected internal void RaiseResourceAssignmentInserted(GanttItemInsertedEventArgs e) {
            GanttItemInsertedEventHandler handler = Events[EventResourceAssignmentInserted] as GanttItemInsertedEventHandler;
            if(handler != null)
                handler(this, e);
        }
        protected internal void RaiseResourceAssignmentDeleted(ASPxDataDeletedEventArgs e) {
            var handler = Events[EventResourceAssignmentDeleted] as ASPxDataDeletedEventHandler;
            if(handler != null)
                handler(this, e);
        }
        /// <summary>
        /// Merges the base state-managed objects with the mappings, rules and three settings
        /// objects, so their view state is tracked and restored with the control's.
        /// </summary>
        protected override IStateManager[] GetStateManagedObjects() {
            return ViewStateUtils.GetMergedStateManagedObjects(base.GetStateManagedObjects(), new IStateManager[] {
                Mappings,
                WorkTimeRules,
                SettingsGanttView,
                SettingsEditing,
                SettingsTaskList,
            });
        }

        #region IControlDesigner
        /// <summary>
        /// Type name returned through IControlDesigner.
        /// </summary>
        string IControlDesigner.DesignerType {
            get { return "DevExpress.Web.ASPxGantt.Design.GanttCommonFormDesigner"; }
        }
        #endregion

        /// <summary>
        /// By default this returns CurrentDialogForm whatever the name; it is virtual so a derived
        /// control can choose by name.
        /// </summary>
        protected virtual Control GetCurrentDialogControl(string dialogName) {
            return CurrentDialogForm;
        }
        protected object GetDialogFormRenderResult(string dialogName) {
            return GetControlRenderResult(GetCurrentDialogControl(dialogName));
        }
        /// <summary>
        /// Returns an empty string when the control is null; otherwise it returns the control's
        /// rendered markup, produced between BeginRendering and EndRendering.
        /// </summary>
        protected string GetControlRenderResult(Control control) {
            var result = "";
            BeginRendering();
            try {
                if(control != null)
                    result = RenderUtils.GetRenderResult(control);
            } finally {
                EndRendering();
            }
            return result;
        }

        /// <summary>
        /// Builds the default popup menu items, serializes them to JSON, and wraps the JSON in a
        /// script statement of the form "ASPxClientGantt.PopupMenuItemProperties=&lt;json&gt;;"
        /// followed by a newline.
        /// </summary>
        protected string GetPopupMenuItems() {
            var collection = new GanttPopupMenuItemCollection();
            collection.CreateDefaultItems();
            return "ASPxClientGantt.PopupMenuItemProperties=" + DevExpress.Web.Internal.HtmlConvertor.ToJSON(collection.Serialize()) + ";\n";
        }
        protected override void RegisterScriptBlocks() {
            base.RegisterScriptBlocks();
            // The popup menu script is registered under a fixed key after the base script blocks.
            RegisterScriptBlock("GanttPopupMenuItemProperties", GetPopupMenuItems());
        }
        /// <summary>
        /// Maps the lowercase dialog names sent by the client to form instances. The switch is
        /// case-sensitive, so "TaskEditDialog" falls through and throws ArgumentException.
        /// </summary>
        protected Control CreateDefaultForm(string formName) {
            switch (formName) {
                case "alertdialog":
                    return new Forms.ConstraintViolation();
                case "taskeditdialog":
                    return new Forms.TaskEditForm();
                case "messagedialog":
                    return new Forms.Message();
                case "resourcesdialog":
                    return new Forms.ResourcesForm();
            }
            throw new ArgumentException();
        }
        #region IDialogUtilsOwner
        IDialogUtils dialogUtils;
        /// <summary>
        /// Created on first access through the virtual CreateDialogUtils and cached in dialogUtils,
        /// so every later call returns the same instance.
        /// </summary>
        protected internal IDialogUtils DialogUtils { get { return dialogUtils = dialogUtils ?? CreateDialogUtils(); } }
        IDialogUtils IDialogUtilsOwner.GetDialogUtils() {
            return DialogUtils;
        }
        protected virtual IDialogUtils CreateDialogUtils() {
            return new GanttDialogUtils(this);
        }
        #endregion
    }
}
