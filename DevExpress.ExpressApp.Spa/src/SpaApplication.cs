/*
 * Runs a business application for a single-page web client. Each request rebuilds the window
 * stack, restores the client's state, optionally runs one action and returns the resulting view
 * state. ProcessRequest clears the shown windows and checks access. It then stores the client's
 * config diffs and per-view objects state in fields, which the controller, window and detail view
 * creation overrides read later in the same request. The key of the object for the next detail
 * view is passed the same way, through objectIdForNextView. One model manager is shared by every
 * instance in the process through static fields. GetClientApplicationModel logs on and builds the
 * client-side model while the ClientApplicationCreating flag is set.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Layout;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Model.Core;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Templates;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Base.Tracing;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Core;
using DevExpress.ExpressApp.Spa.AspNetCore;
using DevExpress.ExpressApp.Spa.AspNetCore.Mvc;
using System.Collections;
using Newtonsoft.Json.Linq;
using DevExpress.ExpressApp.Spa.Layout;
using DevExpress.ExpressApp.Model.NodeGenerators;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Spa.SystemModule;
using Newtonsoft.Json;
using DevExpress.ExpressApp.Spa.Templates;

namespace DevExpress.ExpressApp.Spa
{
    [ToolboxItemFilter("Xaf.Platform.Spa")]
    public class SpaApplication : XafApplication,
        IClientApplicationConfigProvider, ISpaRequestProcessor, ISupportServiceProvider
    {
        /// <summary>
        /// Runs once per type before any instance exists, so these settings apply to every
        /// application in the process: it replaces the master model store and turns off parallel
        /// type collection and parallel batch controller creation.
        /// </summary>
        static SpaApplication()
        {
            ModelMultipleMasterStore.Instance = new SpaModelMultipleMasterStore();

            CompositeView.MaxRecursionDepth = -1;
            ModelDetailViewLayoutNodesGenerator.ShowCaptionForCollectionsGroup = false;
            ApplicationModulesManager.UseParallelTypesCollector = false;
            ControllersManager.UseParallelBatchControllerCreation = false;
        }

        /// <summary>
        /// Static, so one compatibility check result is shared by all instances; the
        /// IsCompatibilityChecked override reads and writes it.
        /// </summary>
        private static bool isCompatibilityChecked = false;
        private static readonly object sharedAppLocker = new object();
        /// <summary>
        /// Created lazily in CreateModelManager and then handed to every instance, because
        /// IsSharedModel is always true here.
        /// </summary>
        private static ApplicationModelManager sharedModelManager;

        /// <summary>
        /// Milliseconds passed to Thread.Sleep in OnLogonFailed; a value of zero or less turns the
        /// delay off.
        /// </summary>
        private int unauthorizedRequestDelay = 1000;

        /// <summary>
        /// True only while GetClientApplicationModel builds the client model; CreateControllers
        /// reads it to skip applying client diffs.
        /// </summary>
        private bool clientApplicationCreating;
        private Window mainWindow;
        private WindowManager windowManager;

        /// <summary>
        /// Set just before a request window is shown; CreateDetailView uses it once and then clears
        /// it, so the key cannot leak into a later view.
        /// </summary>
        private object objectIdForNextView;

        /// <summary>
        /// Keyed by detail view id and filled from the request JSON; null when the request carries
        /// no objects state.
        /// </summary>
        private IDictionary<string, ObjectsState> objectsStateForViews;
        private JObject clientConfigDiffs;
        /// <summary>
        /// Set when a modified object space commits. The private field is never reset here, so once
        /// true it stays true for this instance and is reported by every later GetModelsState.
        /// </summary>
        private bool isObjectsModified;
        private IServiceProvider serviceProvider;

        public SpaApplication()
        {
            // Owned by this instance and disposed in DisposeCore.
            windowManager = new WindowManager(this);
            CheckCompatibilityType = CheckCompatibilityType.ModuleInfo;
            DatabaseUpdateMode = DatabaseUpdateMode.UpdateOldDatabase;
            OptimizedControllersCreation = true;
        }
        private void CheckIfAccessAllowed(string viewId) {
            // Unauthenticated callers may reach only the logon view; an empty viewId is also
            // refused unless the user is authenticated.
            bool accessAllowed = Security.IsAuthenticated || (!String.IsNullOrEmpty(viewId) && IsLogonView(viewId));
            if (!accessAllowed) {
                ProcessUnauthorizedAccess();
            }
        }
        /// <summary>
        /// With an empty viewId no view is shown, and the result is whichever window is already
        /// active, such as the main window ProcessRequest created. Otherwise viewId is parsed as a
        /// window shortcut string.
        /// </summary>
        private SpaWindow CreateRequestWindow(string viewId) {
            ShowViewParameters parameters = null;
            if (!String.IsNullOrEmpty(viewId)) {
                if (IsLogonView(viewId)) {
                    parameters = WindowManager.CreateLogonActionShowViewParameters();
                } else {
                    parameters = WindowManager.CreateShowViewParametersFromShortcut(WindowShortcut.FromString(viewId), null);
                }
                ShowViewStrategy.ShowView(parameters, new ShowViewSource(null, null));
            }
            return ShowViewStrategy.CurrentActiveWindow;
        }
        /// <summary>
        /// Dispatches on the action kind, with SingleChoiceAction tested first. For a single choice
        /// action, a null parameter selects the default item, a dictionary must hold a string under
        /// "idPath", and any other value's ToString is used as the id path. A parametrized action
        /// gets its parameter converted with Convert.ChangeType to the action's ValueType, so the
        /// string "5" becomes 5 for an int action. An action of any other kind falls through all
        /// branches and nothing runs.
        /// </summary>
        private void ExecuteAction(ActionBase action, object actionParameter) {
            if (action is SingleChoiceAction) {
                ChoiceActionItem selectedItem;
                SingleChoiceAction singleChoiceAction = action as SingleChoiceAction;
                if (actionParameter == null) {
                    SingleChoiceActionHelper helper = new SingleChoiceActionHelper(singleChoiceAction);
                    selectedItem = helper.FindDefaultItem();
                } else {
                    string idPath;
                    if (actionParameter is IDictionary<string, object>) {
                        idPath = (string)((IDictionary<string, object>)actionParameter)["idPath"];
                    } else {
                        idPath = actionParameter.ToString();
                    }
                    selectedItem = singleChoiceAction.FindItemByIdPath(idPath);
                }
                singleChoiceAction.DoExecute(selectedItem);
            } else if (action is ParametrizedAction) {
                ((ParametrizedAction)action).DoExecute(Convert.ChangeType(actionParameter, ((ParametrizedAction)action).ValueType));
            } else if (action is SimpleAction) {
                ((SimpleAction)action).DoExecute();
            } else if (action is PopupWindowShowAction) {
                ShowViewStrategy.ShowView(WindowManager.CreatePopupActionShowViewParameters((PopupWindowShowAction)action), new ShowViewSource(null, action));
            }
        }
        /// <summary>
        /// Looks only at the given window's controllers. If no action matches and the window shows
        /// a detail view, the id is treated as a view item id. An item that hosts a frame has the
        /// frame initialized on demand, and the frame is shown as a window when it is a SpaWindow.
        /// Any other case throws ArgumentException. The returned window is the active one
        /// afterwards, which may be a newly opened popup or nested window rather than the input
        /// window.
        /// </summary>
        private SpaWindow FindAndExecuteAction(SpaWindow currentActiveWindow, string actionId, object actionParameter)
        {
            SpaWindow window = currentActiveWindow;
            ActionBase action = FindAction(window.Controllers.Values, actionId);
            if (action != null)
            {
                ExecuteAction(action, actionParameter);
            }
            else if (window.View is DetailView)
            {
                // View items must exist before FindItem can locate the frame-hosting item by id.
                window.View.CreateControls();
                IFrameContainer frameContainer = ((DetailView)window.View).FindItem(actionId) as IFrameContainer;
                if (frameContainer != null)
                {
                    if (frameContainer.Frame == null)
                    {
                        frameContainer.InitializeFrame();
                    }
                    if (frameContainer.Frame is SpaWindow)
                    {
                        ShowViewStrategy.ShowWindow((SpaWindow)frameContainer.Frame, actionId);
                    }
                }
                else
                {
                    ThrowActionNotFoundException(actionId);
                }
            }
            else
            {
                ThrowActionNotFoundException(actionId);
            }
            return ShowViewStrategy.CurrentActiveWindow;
        }
        internal bool IsLogonView(string viewId) {
            // A substring match, so any viewId that contains the logon detail view id counts. The
            // result is false when no logon parameters exist, so no view counts as the logon view.
            return SecuritySystem.LogonParameters != null && viewId.Contains(FindDetailViewId(SecuritySystem.LogonParameters, null));
        }
        private void ThrowActionNotFoundException(string actionId) {
            throw new ArgumentException(string.Format("Action '{0}' is not found in window", actionId), "actionId");
        }
        /// <summary>
        /// Removes both handlers added in CreateObjectSpaceCore, so a disposed object space no
        /// longer holds a reference to this application.
        /// </summary>
        private void ObjectSpace_Disposed(object sender, EventArgs e) {
            ((IObjectSpace)sender).Committing -= ObjectSpace_Committing;
            ((IObjectSpace)sender).Disposed -= ObjectSpace_Disposed;
        }
        private void ObjectSpace_Committing(object sender, CancelEventArgs e) {
            // Combined with OR, so a later commit without changes cannot clear an earlier true.
            isObjectsModified = isObjectsModified || ((IObjectSpace)sender).IsModified;
        }
        private void RestoreViewControllersState(ICollection<Controller> controllers, View view) {
            // Applies only when there is a view, a service provider, non-empty client diffs and a
            // registered synchronizer service; otherwise the controllers keep their default state.
            if (view != null && serviceProvider != null && clientConfigDiffs != null && clientConfigDiffs.Count > 0) {
                if (serviceProvider.GetService(typeof(IActionsSynchronizerService)) is IActionsSynchronizerService actionsSynchronizerService) {
                    actionsSynchronizerService.RestoreViewState(view.CreateViewShortcut(), controllers, clientConfigDiffs);
                }
            }
        }
        private void RestoreMainWindowControllersState(ICollection<Controller> controllers) {
            // Same conditions as for view controllers, except that no view is needed.
            if (serviceProvider != null && clientConfigDiffs != null && clientConfigDiffs.Count > 0) {
                if (serviceProvider.GetService(typeof(IActionsSynchronizerService)) is IActionsSynchronizerService actionsSynchronizerService) {
                    actionsSynchronizerService.RestoreMainWindowState(controllers, clientConfigDiffs);
                }
            }
        }
        /// <summary>
        /// Keys that start with this marker belong to objects the client has not saved yet, so
        /// CreateDetailView skips the database lookup for them.
        /// </summary>
        internal const string newObjectKeyMarker = "_!NewObjectKey!_";
        private bool IsNewObjectKey(object key) {
            return (key is string) && ((string)key).StartsWith(newObjectKeyMarker);
        }

        protected override IObjectSpace CreateObjectSpaceCore(Type objectType) {
            // Every object space created through the application gets these handlers, and those
            // handlers are what set isObjectsModified.
            IObjectSpace objectSpace = base.CreateObjectSpaceCore(objectType);
            objectSpace.Committing += ObjectSpace_Committing;
            objectSpace.Disposed += ObjectSpace_Disposed;
            return objectSpace;
        }
        protected internal override IList<Controller> CreateControllers(Type baseType, bool createAllControllers, ICollection<Controller> additional, View view) {
            IList<Controller> result = base.CreateControllers(baseType, createAllControllers, additional, view);
            // While the client model is being built, the controllers' state is not overwritten
            // with one request's client diffs.
            if (!ClientApplicationCreating) {
                RestoreViewControllersState(result, view);
            }
            return result;
        }
        protected override LogonController CreateLogonController() {
            return CreateController<SpaLogonController>();
        }
        protected override bool CanLoadTypesInfo() {
            // Once another instance has built the shared model manager, this instance does not
            // load types info again.
            return base.CanLoadTypesInfo() && (!IsSharedModel || sharedModelManager == null);
        }
        protected override IFrameTemplate CreateDefaultTemplate(TemplateContext context) {
            return new SpaFrameTemplateFactory().CreateTemplate(context);
        }
        protected override LayoutManager CreateLayoutManagerCore(bool simple) {
            return new SpaLayoutManager();
        }
        protected override ModelDifferenceStore CreateModelDifferenceStoreCore() {
            // Uses "Model" files in the application folder when the folder is known, and falls
            // back to the base store otherwise.
            string folder = PathHelper.GetApplicationFolder();
            if (!string.IsNullOrEmpty(folder)) {
                return new FileModelStore(folder, "Model");
            } else {
                return base.CreateModelDifferenceStoreCore();
            }
        }
        protected override ApplicationModelManager CreateModelManager(IEnumerable<Type> boModelTypes) {
            // Double-checked locking: the outer check avoids taking the lock after creation, and
            // the inner check makes sure concurrent first callers create only one manager. Once it
            // exists, a later caller's boModelTypes are not used.
            if (IsSharedModel) {
                if (sharedModelManager == null) {
                    lock (sharedAppLocker) {
                        if (sharedModelManager == null) {
                            sharedModelManager = base.CreateModelManager(boModelTypes);
                            ((IUnchangeableModelProvider)sharedModelManager).GetUnchangeableModel().HasMultipleMasters = true;
                        }
                    }
                }
                return sharedModelManager;
            } else {
                return base.CreateModelManager(boModelTypes);
            }
        }
        protected override PropertyCollectionSource CreatePropertyCollectionSourceCore(IObjectSpace objectSpace, Type masterObjectType,
            object masterObject, IMemberInfo memberInfo, CollectionSourceDataAccessMode dataAccessMode,
            CollectionSourceMode mode) {
            PropertyCollectionSource result = base.CreatePropertyCollectionSourceCore(objectSpace, masterObjectType, masterObject, memberInfo, dataAccessMode, mode);
            // Collections allow adding and removing items whatever the base source decided.
            result.SetAllowAdd(true);
            result.SetAllowRemove(true);
            return result;
        }
        protected override ShowViewStrategyBase CreateShowViewStrategy() {
            return new ShowViewStrategy(this);
        }
        protected override Window CreateWindowCore(TemplateContext context, ICollection<Controller> controllers, bool isMain, bool activateControllersImmediately) {
            // Applied to the controllers of every window created through this override, not only
            // the main window. The local variable hides the mainWindow field, so the field is
            // assigned only in CreateMainWindow.
            RestoreMainWindowControllersState(controllers);
            SpaWindow mainWindow = new SpaWindow(this, context, controllers, isMain, activateControllersImmediately);
            return mainWindow;
        }

        protected override void DisposeCore() {
            // The base cleanup runs first. The fields are nulled afterwards, so a repeated call
            // skips them.
            base.DisposeCore();
            SafeExecutor safeExecutor = new SafeExecutor(this);
            if (windowManager != null) {
                safeExecutor.Dispose(windowManager);
                windowManager = null;
            }
            if (mainWindow != null) {
                safeExecutor.Dispose(mainWindow);
                mainWindow = null;
            }
        }
        protected override void LoadUserDifferences() {
            //Skipped intentionally, because we don't have a current user.
        }
        protected override bool OnLogonFailed(object logonParameters, Exception e) {
            bool result = base.OnLogonFailed(logonParameters, e);
            // The delay applies only when the base did not handle the failure and a user name was
            // supplied; a failure with an empty user name returns at once.
            if (!result && unauthorizedRequestDelay > 0) {
                IAuthenticationStandardLogonParameters authenticationParameters = logonParameters as IAuthenticationStandardLogonParameters;
                if (authenticationParameters != null && !string.IsNullOrEmpty(authenticationParameters.UserName)) {
                    //We want to slow down the malicious requests which can be generated by a robot.
                    //This error means that a request is generated by a human. Let's make him wait.
                    Thread.Sleep(unauthorizedRequestDelay);
                }
            }
            return result;
        }
        protected override void OnSetupComplete() {
            base.OnSetupComplete();
            EnsureShowViewStrategy();
            InitializeLanguage();
            // The manager is static, so this setting also affects every other instance that shares
            // it.
            if (sharedModelManager != null) {
                sharedModelManager.NeedCollectCustomMembersFromModel = false;
            }
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        protected void ProcessUnauthorizedAccess() {
            throw new UnauthorizedAccessException($"Unauthorized: Access is denied");
        }
        /// <summary>
        /// Called by GetClientApplicationModel before Logon, and only when security needs logon
        /// parameters. The default does nothing, so in that case Logon runs with whatever
        /// parameters already exist.
        /// </summary>
        protected virtual void SetLogonParametersForUIBuilder(object logonParameters) { }
        /// <summary>
        /// No frame ever gets a nested object space in this application.
        /// </summary>
        protected override bool UseNestedObjectSpace(Frame sourceFrame, TargetWindow targetWindow, Type objectType) {
            return false;
        }

        protected override bool IsCompatibilityChecked {
            get {
                return isCompatibilityChecked;
            }
            set {
                isCompatibilityChecked = value;
            }
        }
        protected override bool IsSharedModel {
            get {
                // Always true, so CreateModelManager always takes the shared path and
                // CanLoadTypesInfo depends only on whether sharedModelManager exists.
                return true;
            }
        }

        protected internal TemplateContext CalculateContext(TemplateContext context, string viewID) {
            return base.CalculateContext(context, viewID);
        }
        /// <summary>
        /// A linear scan in controller order that uses ordinal string equality. It returns the
        /// first matching id, or null when nothing matches.
        /// </summary>
        protected internal static ActionBase FindAction(IEnumerable<Controller> controllers, string actionId)
        {
            foreach (Controller controller in controllers)
            {
                foreach (ActionBase action in controller.Actions)
                {
                    if (action.Id == actionId)
                    {
                        return action;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Leaves out the main window and serializes only the windows behind the last root view.
        /// When isNewViewState is true, the state goes into NewViewState instead of ViewState,
        /// which tells the client that the action opened a window.
        /// </summary>
        protected internal ResponseModel GetModelsState(bool isNewViewState) {
            ResponseModel modelsState = new ResponseModel();
            IEnumerable<WindowInfo> windowsToSelect = ShowViewStrategy.ShownWindowsInfo.Where(windowInfo => windowInfo.Window != mainWindow);
            ViewState nestedViewsState = windowsToSelect.SelectWindowsBehindLastRootView().GetWindowsState();
            if (nestedViewsState != null) {
                if (isNewViewState) {
                    modelsState.NewViewState = nestedViewsState;
                } else {
                    modelsState.ViewState = nestedViewsState;
                }
            }
            modelsState.IsObjectsModified = isObjectsModified;
            return modelsState;
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        protected internal static object GetObjectByKey(IObjectSpace objectSpace, ITypeInfo objectTypeInfo, object objectIdSerialized) {
            IMemberInfo keyMember = objectTypeInfo.KeyMember;
            if (keyMember != null) {
                Type keyType = keyMember.MemberType;
                object keyValue = JsonSerializationHelper.ConvertTo(objectIdSerialized, keyType);
                return objectSpace.GetObjectByKey(objectTypeInfo.Type, keyValue);
            }
            return null;
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        protected internal int UnauthorizedRequestDelay {
            get { return unauthorizedRequestDelay; }
            set { unauthorizedRequestDelay = value; }
        }
        protected internal bool IsObjectsModified {
            get { return isObjectsModified; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override DetailView CreateDetailView(IObjectSpace objectSpace, string detailViewID, bool isRoot, object obj, bool isDelayedObjectLoading, IEnumerable objectsToPrefetch = null) {
            // FindModelView must resolve detailViewID, because its class type info drives both the
            // key lookup and the fallback search below.
            ITypeInfo objectTypeInfo = FindModelView(detailViewID).ModelClass.TypeInfo;
            // The pending key is used only when no object was passed in; a key carrying the
            // new-object marker is cleared without a lookup.
            if(obj == null && objectIdForNextView != null) {
                if(!IsNewObjectKey(objectIdForNextView)) {
                    obj = GetObjectByKey(objectSpace, objectTypeInfo, objectIdForNextView);
                }
                objectIdForNextView = null;
            }
            RestoreObjectsStateForView(detailViewID, objectSpace, obj);
            // A fallback to the first new, modified object whose type is exactly the view's class;
            // subclasses do not match because GetType is compared for equality.
            if(obj == null && objectSpace.ModifiedObjects.Count > 0) {
                obj = objectSpace.ModifiedObjects.OfType<object>().Cast<object>().FirstOrDefault(theObject => theObject.GetType() == objectTypeInfo.Type && objectSpace.IsNewObject(theObject));
            }
            DetailView result = base.CreateDetailView(objectSpace, detailViewID, isRoot, obj, isDelayedObjectLoading);
            // Every detail view opens in View mode, whatever the base set.
            result.ViewEditMode = ViewEditMode.View;
            return result;
        }
        /// <summary>
        /// Builds all window controllers plus FillActionContainersController. It stores the window
        /// in the field that MainWindow returns and registers it with the show-view strategy before
        /// the template is created, because CreateTemplate is reached through MainWindow.
        /// </summary>
        public Window CreateMainWindow()
        {
            IList<Controller> controllers = CreateControllers(typeof(WindowController), true, null, null);
            controllers.Add(CreateController<FillActionContainersController>());
            mainWindow = CreateWindowCore(TemplateContext.ApplicationWindow, controllers, true, true);
            ShowViewStrategy.ShowWindow((SpaWindow)mainWindow, null);
            MainWindow.CreateTemplate();
            return mainWindow;
        }
        /// <summary>
        /// Logs on first; a failure is rethrown as InvalidOperationException carrying the original
        /// message. The flag is set around Build so that controller creation during the build skips
        /// client diffs.
        /// </summary>
        public object GetClientApplicationModel(string serviceUrl, DeviceTypes targetDevices = DeviceTypes.Desktop) {
            Tracer.LogText("Starting Spa application building.");
            if (SecuritySystem.Instance != null && SecuritySystem.Instance.NeedLogonParameters) {
                SetLogonParametersForUIBuilder(SecuritySystem.LogonParameters);
            }
            object clientModel;
            try {
                Logon();
            }
            catch (System.Exception e) {
                throw new System.InvalidOperationException("Ensure that the SpaApplication.SetLogonParametersForUIBuilder method is overridden in your " + this.GetType().Name + " class and valid logon parameters are specified in it. The current error: " + e.Message);
            }
            clientApplicationCreating = true;
            InitializeLanguage();
            clientModel = new SpaModelBuilder(this, targetDevices).Build();
            clientApplicationCreating = false;
            Tracer.LogText("Spa application built.");
            return clientModel;
        }
        public PopupWindowShowAction GetLogonAction() {
            // Returns null when security does not need logon parameters.
            return SecuritySystem.Instance.NeedLogonParameters ? CreateLogonAction() : null;
        }
        public override void LogOff() {
            // The logoff events and security logoff run only if the user is still logged on after
            // the base logoff.
            base.LogOff();
            if (IsLoggedOn) {
                LoggingOffEventArgs loggingOffEventArgs = new LoggingOffEventArgs(SecuritySystem.LogonParameters, false);
                OnLoggingOff(loggingOffEventArgs);
                Security.Logoff();
                OnLoggedOff();
            }
        }
        /// <summary>
        /// The first source creates the root window from its view id and object key. Each later
        /// source with a SourceActionId reopens its window by running that action in the current
        /// window, and a later source without one restores state onto the current window. State is
        /// restored after each step. An empty array returns null.
        /// </summary>
        private SpaWindow CreateRequestWindowFromSource(ViewSource[] viewSources) {
            SpaWindow window = null;
            foreach (ViewSource viewSource in viewSources) {
                if (window == null) {
                    objectIdForNextView = viewSource.ViewState.CurrentObjectKey;
                    window = CreateRequestWindow(viewSource.ViewState.ViewId);
                } else if (viewSource.SourceActionId != null) {
                    window = FindAndExecuteAction(window, viewSource.SourceActionId, null);
                }
                window.RestoreState(viewSource.ViewState);
            }
            return window;
        }
        /// <summary>
        /// Handles one client request. Both viewId and the first view source's view id are checked
        /// for access. The main window is skipped for the logon view, so an unauthenticated logon
        /// request never builds it.
        /// </summary>
        public ResponseModel ProcessRequest(string viewId, object objectId, string[] actionsChain, RequestModel requestModel = null) {
            ShowViewStrategy.ClearWindows();

            CheckIfAccessAllowed(viewId);
            if (requestModel?.ViewState?.ViewSources != null && requestModel.ViewState.ViewSources.Length > 0) {
                CheckIfAccessAllowed(requestModel.ViewState.ViewSources[0].ViewState.ViewId);
            }

            if (requestModel?.ViewState != null) {
                // Diffs that are not a JObject are treated as null.
                clientConfigDiffs = requestModel.ViewState.ConfigDiffs as JObject;
            } else {
                clientConfigDiffs = null;
            }
            // Read later by CreateDetailView through RestoreObjectsStateForView.
            objectsStateForViews = GetObjectsState(requestModel);

            if (string.IsNullOrEmpty(viewId) || !IsLogonView(viewId)) {
                CreateMainWindow();
            }
            SpaWindow window;
            if (requestModel?.ViewState?.ViewSources != null) {
                window = CreateRequestWindowFromSource(requestModel.ViewState.ViewSources);
            } else {
                objectIdForNextView = objectId;
                window = CreateRequestWindow(viewId);
                if (actionsChain != null) {
                    foreach (string actionId in actionsChain) {
                        window = FindAndExecuteAction(window, actionId, null);
                    }
                }
            }
            // Request-level state is applied to the final window after the chain has been rebuilt.
            if (requestModel?.ViewState != null) {
                window.RestoreState(requestModel.ViewState);
            }
            
            // The counts are compared around the action: for example, 2 shown windows before and 3
            // after a popup action puts the state in NewViewState.
            int viewsCountBeforeAction = ShowViewStrategy.ShownWindowsInfo.Count;
            if (requestModel is ExecuteActionRequestModel executeActionRequestModel && !string.IsNullOrEmpty(executeActionRequestModel.ActionId)) {
                window = FindAndExecuteAction(window, executeActionRequestModel.ActionId, executeActionRequestModel.ActionParameter);
            }
            int viewsCountAfterAction = ShowViewStrategy.ShownWindowsInfo.Count;

            return GetModelsState(viewsCountAfterAction > viewsCountBeforeAction);
        }
        [Browsable(false)]
        public bool ClientApplicationCreating { get => clientApplicationCreating; protected set => clientApplicationCreating = value; }
        public Window CurrentActiveWindow { get { return ShowViewStrategy.CurrentActiveWindow; } }
        public override Window MainWindow { get { return mainWindow; } }
        [Browsable(false)]
        public new ShowViewStrategy ShowViewStrategy { get => (ShowViewStrategy)base.ShowViewStrategy; set => base.ShowViewStrategy = value; }
        public WindowManager WindowManager { get { return windowManager; } }

        public IServiceProvider ServiceProvider { get => serviceProvider; set => serviceProvider = value; }

        /// <summary>
        /// The controller is created on every call, even when no state is stored for this view id.
        /// </summary>
        void RestoreObjectsStateForView(string viewId, IObjectSpace os, object obj) {
            IObjectsStateController controller = CreateController<SpaDetailViewObjectsStateController>();
            if(objectsStateForViews != null && objectsStateForViews.TryGetValue(viewId, out ObjectsState state)) {
                controller.RestoreState(state, os, obj);
            }
        }
        /// <summary>
        /// Deserializes the request's JSON string into a dictionary keyed by view id; returns null
        /// when the request has no objects state.
        /// </summary>
        IDictionary<string, ObjectsState> GetObjectsState(RequestModel requestModel) {
            if(requestModel?.ViewState?.ObjectsState != null) {
                return JsonConvert.DeserializeObject<IDictionary<string, ObjectsState>>(requestModel.ViewState.ObjectsState);
            }
            return null;
        }
    }
}
