/*
 * Manages the windows behind the client application. WindowInfo pairs a window with the action
 * that opened it. The extensions cut such a history back to the last root view and fold it into
 * one ViewState. WindowManager creates windows only while the client application is being built.
 * It registers each window once under its id, building its controls at that point, and remembers
 * which window serves each view and edit-mode pair. Duplicate windows and all registered windows
 * are released in Dispose.
 */
using DevExpress.ExpressApp.AspNetCore;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Spa.AspNetCore.Mvc;
using DevExpress.ExpressApp.Spa.Model;
using DevExpress.ExpressApp.Spa.Templates;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Actions;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Base.General;
using DevExpress.Persistent.Validation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DevExpress.ExpressApp.Spa {
    public class WindowInfo {
        public WindowInfo(SpaWindow window, string sourceActionId) {
            Window = window;
            SourceActionId = sourceActionId;
        }
        public SpaWindow Window { get; set; }
        public string SourceActionId { get; set; }
    }
    public static class WindowInfoExtensions {
        /// <summary>
        /// Walks back from the newest window and inserts each at the front, keeping the original
        /// order. It stops at the first root view whose earlier windows are all root. For [rootA,
        /// nestedB, rootC, nestedD], rootC is passed over because nestedB precedes it, so all four
        /// are returned. For [rootA, rootB, nestedC], it returns [rootB, nestedC]. If no window
        /// qualifies, every window is returned; empty input gives an empty list.
        /// </summary>
        public static IEnumerable<WindowInfo> SelectWindowsBehindLastRootView(this IEnumerable<WindowInfo> windowsInfo) {
            var windows = new List<WindowInfo>(windowsInfo);
            var result = new List<WindowInfo>();
            for(int windowIndex = windows.Count - 1; windowIndex >= 0; windowIndex--) {
                var window = windows[windowIndex];
                result.Insert(0, window);
                if(windows[windowIndex].Window.View.IsRoot && PathDoesntHaveNestedView(windows, windowIndex)) {
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Earlier windows are checked only when startIndex is at least 2. For startIndex 0 or 1,
        /// it returns true without looking at any window.
        /// </summary>
        static bool PathDoesntHaveNestedView(List<WindowInfo> windowsInfoList, int startIndex) {
            if(startIndex - 1 > 0) {
                for(int i = startIndex - 1; i >= 0; i--) {
                    if(!windowsInfoList[i].Window.View.IsRoot) {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Each window becomes a ViewSource holding its source action and state. The last window's
        /// state is returned. When there are two or more windows, the full chain, including that
        /// last entry, is attached as ViewSources. Empty input gives null.
        /// </summary>
        public static ViewState GetWindowsState(this IEnumerable<WindowInfo> windows) {
            var viewSources = new List<ViewSource>();
            foreach(WindowInfo windowInfo in windows) {
                ViewSource viewSource = new ViewSource() {
                    SourceActionId = windowInfo.SourceActionId,
                    ViewState = windowInfo.Window.GetState()
                };
                viewSources.Add(viewSource);
            }
            if(viewSources.Count > 0) {
                var viewState = viewSources.Last().ViewState;
                if(viewSources.Count > 1) {
                    viewState.ViewSources = viewSources.ToArray();
                }

                return viewState;
            }
            return null;
        }
    }

    public class WindowManager : IDisposable {
        public const string RootViewModelKey = "RootViewModel";
        SpaApplication application;
        SpaWindow loginWindow;
        /// <summary>
        /// Maps window id to the first window registered with that id.
        /// </summary>
        Dictionary<string, SpaWindow> createdWindows = new Dictionary<string, SpaWindow>();
        List<IDisposable> objectsToDispose = new List<IDisposable>();
        /// <summary>
        /// Maps a WindowShortcut string to a window id, so each view and edit-mode pair gets one
        /// window.
        /// </summary>
        Dictionary<string, string> createdWindowsId = new Dictionary<string, string>();
        public WindowManager(SpaApplication application) {
            this.application = application;
        }
        /// <summary>
        /// Registration is deferred: the window is added once its template's view changes, through
        /// a handler that fires once.
        /// </summary>
        public DevExpress.ExpressApp.Window CreateWindow(TemplateContext context, ICollection<Controller> controllers, bool createAllControllers, bool isMain, View view) {
            SpaWindow window = (SpaWindow)application.CreateWindow(context, controllers, createAllControllers, isMain, view);
            window.TemplateViewChanged += Window_TemplateViewChanged;
            return window;
        }
        void Window_TemplateViewChanged(object sender, EventArgs e) {
            SpaWindow window = (SpaWindow)sender;
            // Unsubscribing first keeps later view changes from registering the same window again.
            window.TemplateViewChanged -= Window_TemplateViewChanged;
            if(window.Template != null) {
                AddToCreatedWindows(window);
            }
        }
        public string CreateWindow(IModelView modelView, ViewEditMode viewEditMode) {
            // For example, a view "Contact_DetailView" in Edit mode is keyed as
            // "Contact_DetailView$Edit".
            string windowShortcut = new WindowShortcut(modelView.Id, viewEditMode).ToString();
            string result;
            if(!createdWindowsId.TryGetValue(windowShortcut, out result)) {
                result = CreateWindow(CreateShowViewParameters(modelView, viewEditMode)).Id;
                createdWindowsId[windowShortcut] = result;
            }
            return result;
        }
        string AddToCreatedWindows(SpaWindow window) {
            // The first window with a given id is stored and has its controls built. A later
            // window with the same id is not used and is queued for disposal. The id is returned
            // either way, so callers look up the stored window.
            if(!createdWindows.ContainsKey(window.Id)) {
                createdWindows.Add(window.Id, window);
                window.CreateControls();
                Tracing.Tracer.LogText("{0} window created successfully.", window.Id);
            }
            else {
                objectsToDispose.Add(window);
            }
            return window.Id;
        }
        public SpaWindow CreateWindow(ShowViewParameters parameters) {
            // Guards against use outside client application creation.
            if(!application.ClientApplicationCreating) {
                throw new InvalidOperationException("WindowManager.CreateWindow used only for building SPA application. Use XafApplication.CreateWindow() to create windows in runtime");
            }
            SpaWindow window = (SpaWindow)application.ShowViewStrategy.CreateWindow(parameters, null);
            var result = AddToCreatedWindows(window);
            // When the id repeats, this returns the previously stored window, not the one just
            // created.
            return createdWindows[result];
        }
        public ShowViewParameters CreateShowViewParameters(IModelView modelView, ViewEditMode viewEditMode, object currentObject = null) {
            // List views get a newly created collection source and ignore viewEditMode and
            // currentObject. Detail views are root views in the given mode. Any other view kind
            // gives null.
            if(modelView is IModelListView) {
                return CreateListShowViewParameters((IModelListView)modelView, null);
            }
            if(modelView is IModelDetailView) {
                return CreateDetailShowViewParameters((IModelDetailView)modelView, viewEditMode, true, currentObject);
            }
            return null;
        }
        public ShowViewParameters CreateShowViewParametersFromShortcut(WindowShortcut windowShortcut, object currentObject = null) {
            IModelView modelView = application.FindModelView(windowShortcut.ViewId);
            return CreateShowViewParameters(modelView, windowShortcut.ViewEditMode, currentObject);
        }
        ShowViewParameters CreateListShowViewParameters(IModelListView modelView, CollectionSourceBase collectionSource) {
            if(collectionSource == null) {
                Type objectType = modelView.ModelClass.TypeInfo.Type;
                collectionSource = application.CreateCollectionSource(application.CreateObjectSpace(objectType), objectType, modelView.Id, modelView.DataAccessMode, application.DefaultCollectionSourceMode);
            }
            // The list view is marked root unless its source is a PropertyCollectionSource.
            View createdView = application.CreateListView(modelView, collectionSource, !(collectionSource is PropertyCollectionSource));
            var parameters = new ShowViewParameters(createdView);
            return parameters;
        }
        ShowViewParameters CreateDetailShowViewParameters(IModelDetailView modelView, ViewEditMode viewEditMode, bool isRoot = true, object currentObject = null) {
            IObjectSpace objectSpace = application.CreateObjectSpace(modelView.ModelClass.TypeInfo.Type);
            // currentObject is brought into the new object space through GetObject before the view
            // shows it.
            DetailView detailView = application.CreateDetailView(objectSpace, modelView, isRoot, objectSpace.GetObject(currentObject));
            detailView.ViewEditMode = viewEditMode;
            return new ShowViewParameters(detailView) { Context = TemplateContext.View };
        }
        public ShowViewParameters CreatePopupActionShowViewParameters(PopupWindowShowAction action) {
            // Runs the action's popup customization, and null is returned if it supplies no view.
            // A popup detail view is forced into Edit mode. The dialog controller and its child
            // controllers are attached to the parameters.
            CustomizePopupWindowParamsEventArgs popupWindowParams = action.GetPopupWindowParams();
            if(popupWindowParams.View == null) {
                return null;
            }
            if(popupWindowParams.View is DetailView) {
                ((DetailView)popupWindowParams.View).ViewEditMode = ViewEditMode.Edit;
            }
            ShowViewParameters showViewParameters = new ShowViewParameters(popupWindowParams.View) {
                Context = application.CalculateContext(popupWindowParams.Context, popupWindowParams.View.Id),
                Controllers = { popupWindowParams.DialogController }
            };
            showViewParameters.Controllers.AddRange(popupWindowParams.DialogController.Controllers);
            return showViewParameters;
        }
        public ShowViewParameters CreateLogonActionShowViewParameters() {
            var logonAction = application.GetLogonAction();
            var parameters = CreatePopupActionShowViewParameters(logonAction);
            // Reuses the popup parameters, then overrides the context to LogonWindow and turns off
            // creating all controllers.
            parameters.Context = TemplateContext.LogonWindow;
            parameters.CreateAllControllers = false;
            return parameters;
        }
        public ICollection<SpaWindow> CreateWindows() {
            // The login window is created only when the security system needs logon parameters.
            // The returned Values collection is a live view of the dictionary, not a copy.
            if(SecuritySystem.Instance != null && SecuritySystem.Instance.NeedLogonParameters) {
                var parameters = CreateLogonActionShowViewParameters();
                loginWindow = CreateWindow(parameters);
            }
            return createdWindows.Values;
        }
        public void Dispose() {
            // Each disposal goes through SafeExecutor. Collected exceptions are raised by
            // ThrowExceptionIfAny only after all steps have run.
            SafeExecutor safeExecutor = new SafeExecutor(this);
            // Iterates over a copy, so the loop is unaffected if the list changes during disposal.
            foreach(IDisposable objectToDispose in new List<IDisposable>(objectsToDispose)) {
                safeExecutor.Dispose(objectToDispose);
            }
            objectsToDispose.Clear();
            SpaWindow[] spaWindows = createdWindows.Values.ToArray();
            // Disposes the stored windows from last to first in the values' enumeration order.
            for(int i = spaWindows.Length - 1; i >= 0; i--) {
                safeExecutor.Dispose(spaWindows[i]);
            }
            createdWindows.Clear();
            if(loginWindow != null) {
                safeExecutor.Dispose(loginWindow);
                loginWindow = null;
            }
            safeExecutor.ThrowExceptionIfAny();
        }
        public SpaWindow LoginWindow {
            get { return loginWindow; }
        }
        public Dictionary<string, SpaWindow> CreatedWindows {
            get { return createdWindows; }
        }
    }
}
