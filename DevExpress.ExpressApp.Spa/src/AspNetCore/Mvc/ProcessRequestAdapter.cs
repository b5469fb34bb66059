/*
 * Bridges SPA requests to the XAF application's request processor, which works on nested
 * string-keyed dictionaries. ProcessRequest builds a window-state dictionary from the route values
 * and the request body, passes it to the application through IRequestProcessor, and maps the
 * returned dictionary into a ResponseModel. A nested window is represented by a RootViewModel key
 * that holds the state of the window it was opened from, so the length of that chain counts the
 * open windows.
 */
using System;
using System.Collections.Generic;
using DevExpress.ExpressApp.Model;
using DevExpress.Utils;

namespace DevExpress.ExpressApp.Spa.AspNetCore.Mvc {
    public class ProcessRequestAdapter : ISpaRequestProcessor {
        private XafApplication application;
        public Window CurrentActiveWindow {
            get { return ((IRequestProcessor)application).CurrentActiveWindow; }
        }
        public Window MainWindow {
            get { return application.MainWindow; }
        }
        public ProcessRequestAdapter(XafApplication application) {
            this.application = application;
        }
        /// <summary>
        /// Follows RootViewModel links recursively. For example, a state with no link counts 1, and
        /// a state whose RootViewModel holds its own RootViewModel counts 3.
        /// </summary>
        private int GetWindowCount(IDictionary<string, object> windowState) {
            int result = 1;
            IDictionary<string, object> childWindowState = DictionaryHelper.TryGetValue<IDictionary<string, object>>(windowState, "RootViewModel");
            if(childWindowState != null) {
                result += GetWindowCount(childWindowState);
            }
            return result;
        }
        /// <summary>
        /// More windows in the response means a new view. With equal counts, an unnamed top-level
        /// request with more than one window counts as the same view; otherwise differing names
        /// count as a new view. For example, request {name: A} and response {name: B} give true.
        /// Fewer windows in the response always give false.
        /// </summary>
        private bool IsNewView(IDictionary<string, object> requestViewState, IDictionary<string, object> responseViewState) {
            string responseViewId = DictionaryHelper.TryGetValue<string>(responseViewState, "name");
            int requestWindowCount = GetWindowCount(requestViewState);
            int responseWindowCount = GetWindowCount(responseViewState);
            string requestViewId = DictionaryHelper.TryGetValue<string>(requestViewState, "name");
            if(responseWindowCount > requestWindowCount) {
                return true;
            }
            else if(requestWindowCount == responseWindowCount) {
                if(String.IsNullOrEmpty(requestViewId) && (requestWindowCount > 1)) {
                    return false;
                }
                else if(requestViewId != responseViewId) {
                    return true;
                }
            }
            return false;
        }
        public ResponseModel ConvertFromWindowState(IDictionary<string, object> requestWindowState, IDictionary<string, object> responseWindowState) {
            var result = new ResponseModel();
            // GlobalModel is copied whether or not a ViewModel is present.
            result.GlobalModel = DictionaryHelper.TryExtractValue<IDictionary<string, object>>(responseWindowState, "GlobalModel");
            var viewState = DictionaryHelper.TryExtractValue<IDictionary<string, object>>(responseWindowState, "ViewModel");
            // Without a ViewModel, neither ViewState nor NewViewState is set. With one, exactly
            // one of them is filled, and Model keeps the whole view dictionary next to the
            // extracted fields.
            if(viewState != null) {
                string viewId = DictionaryHelper.TryGetValue<string>(viewState, "name");
                var newState = new ViewState {
                    ViewId = viewId,
                    Criteria = DictionaryHelper.TryExtractValue<IDictionary<string, object>>(viewState, "Criteria"),
                    CurrentObject = DictionaryHelper.TryExtractValue<object>(viewState, "CurrentObject"),
                    IsNewCurrentObject = DictionaryHelper.TryExtractValue<bool>(viewState, "IsNewCurrentObject"),
                    IsModified = DictionaryHelper.TryExtractValue<bool>(viewState, "IsModified"),
                    ObjectsState = DictionaryHelper.TryExtractValue<string>(viewState, "PreviousObjectsState"),
                    IsClosed = DictionaryHelper.TryExtractValue<bool>(viewState, "IsClosed"),
                    Model = viewState
                };
                if(IsNewView(requestWindowState, viewState)) {
                    result.NewViewState = newState;
                }
                else {
                    result.ViewState = newState;
                }
            }
            return result;
        }
        /// <summary>
        /// Builds the request dictionary in an order that matters. The view id goes in as name, and
        /// an object key becomes CurrentObject, keyed by the key member of the view's class. Each
        /// action in actionsChain records ClickedActionId on the current level and then wraps that
        /// level one deeper. For a chain [a, b], the result is {RootViewModel: {ClickedActionId: b,
        /// RootViewModel: {name, ClickedActionId: a}}}. Values from the request body are applied
        /// last.
        /// </summary>
        public IDictionary<string, object> ConvertToWindowState(string viewId, object objectId, string[] actionsChain, RequestModel requestModel = null) {
            IDictionary<string, object> result = new Dictionary<string, object>();
            if(!String.IsNullOrEmpty(viewId)) {
                result.Add("name", viewId);
            }
            if(objectId != null) {
                // objectId needs a viewId that resolves to an object view, because the cast and
                // the key-member lookup depend on it.
                var shortcut = WindowShortcut.FromString(viewId);
                IModelObjectView view = (IModelObjectView)application.FindModelView(shortcut.ViewId);
                var keyMember = view.ModelClass.TypeInfo.KeyMember;
                result["CurrentObject"] = new Dictionary<string, object> { { keyMember.Name, objectId } };
            }
            if(actionsChain != null) {
                for(var i = 0; i < actionsChain.Length; i++) {
                    result["ClickedActionId"] = actionsChain[i];
                    result = new Dictionary<string, object> { { "RootViewModel", result } };
                }
            }
            if(requestModel != null) {
                if(requestModel.RootViewModel != null) {
                    // A RootViewModel sent in the body replaces any chain built from actionsChain
                    // above.
                    result["RootViewModel"] = requestModel.RootViewModel;
                }
                if(requestModel.ViewState != null) {
                    if(requestModel.ViewState.Criteria != null) {
                        result["Criteria"] = requestModel.ViewState.Criteria;
                    }
                    if(requestModel.ViewState.SelectedObjects != null) {
                        result["SelectedObjects"] = requestModel.ViewState.SelectedObjects;
                    }
                    if(requestModel.ViewState.CurrentObject != null) {
                        result["CurrentObject"] = requestModel.ViewState.CurrentObject;
                    }
                    if(requestModel.ViewState.ObjectsState != null) {
                        // PreviousObjectsState goes on the innermost level, reached by walking
                        // RootViewModel links; after an action chain, that level is the starting
                        // view.
                        IDictionary<string, object> node = result;
                        while(node.ContainsKey("RootViewModel") && node["RootViewModel"] != null) {
                            node = (IDictionary<string, object>)node["RootViewModel"];
                        }
                        node["PreviousObjectsState"] = requestModel.ViewState.ObjectsState;
                    }
                }
                // The action id and parameter from the body go on the outermost level.
                if(requestModel is ExecuteActionRequestModel actionRequest) {
                    if(actionRequest.ActionId != null) {
                        result["ClickedActionId"] = actionRequest.ActionId;
                    }
                    if(actionRequest.ActionParameter != null) {
                        result["ClickedActionParameter"] = actionRequest.ActionParameter;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// The request dictionary is passed to the processor and then reused in
        /// ConvertFromWindowState to decide whether the response shows a new view. The processor's
        /// result is cast directly to a string-keyed dictionary.
        /// </summary>
        public ResponseModel ProcessRequest(string viewId, object objectId, string[] actionsChain, RequestModel requestModel = null) {
            var requestWindowState = ConvertToWindowState(viewId, objectId, actionsChain, requestModel);
            return ConvertFromWindowState(requestWindowState, (IDictionary<string, object>)((IRequestProcessor)application).ProcessRequest(requestWindowState));
        }
    }
}
