/*
 * Adds configuration differences to SPA action responses. After a controller action runs, the
 * filter takes the response's view state and gathers three inputs: the web device's default
 * application config from the client config provider, the current server-side model from the
 * server config provider, and the client's previously sent diffs from the request. It stores on
 * the view state a dictionary with optional "views" and "navigation" entries. Each entry comes
 * from the server component comparing itself against the default config and the client diffs, so
 * only what differs is sent, and null is stored when neither entry has differences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.ExpressApp.Spa;
using DevExpress.ExpressApp.Utils;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json.Linq;
using System.Diagnostics.Tracing;
using Type = System.Type;
using DevExpress.ExpressApp.Spa.AspNetCore.Mvc;
using DevExpress.ExpressApp.Spa.Model.Generators;
using Controller = DevExpress.ExpressApp.Spa.Model.Controller;
using DevExpress.ExpressApp.Spa.Model.Utils;
using DevExpress.ExpressApp.Spa.Model;
using DevExpress.Persistent.Base;

namespace DevExpress.ExpressApp.Spa.AspNetCore {
    public class ApplicationConfigDiffsProvider : IAsyncActionFilter, IApplicationConfigDiffsProvider {
        /// <summary>
        /// Supplies the shared default config as a JSON object keyed by device name; only its "web"
        /// branch is read here.
        /// </summary>
        readonly IClientApplicationConfigProvider spaApplicationConfigProvider;
        /// <summary>
        /// Supplies the live server state, whose "views" and "navigation" entries are cast below to
        /// List&lt;ViewConfig&gt; and Navigation.
        /// </summary>
        readonly IServerApplicationConfigProvider serverStateConfigCreator;
        public ApplicationConfigDiffsProvider(IClientApplicationConfigProvider spaApplicationConfigProvider, IServerApplicationConfigProvider serverStateConfigCreator) {
            this.spaApplicationConfigProvider = spaApplicationConfigProvider;
            this.serverStateConfigCreator = serverStateConfigCreator;
        }

        /// <summary>
        /// Reads the default config for all devices and keeps only the branch for the requested
        /// device; for example, DeviceTypes.Web selects the "web" property. Returns null when that
        /// branch is absent.
        /// </summary>
        JObject GetGlobalDeviceApplicationConfig(DeviceTypes targetDevice) {
            JObject globalMultipleApplicationConfig = (JObject)spaApplicationConfigProvider.GetClientApplicationModel("", targetDevice);
            return JsonModelUtils.GetGlobalDeviceApplicationConfig(targetDevice, globalMultipleApplicationConfig);
        }

        /// <summary>
        /// Builds the diff payload for the view with the given id. Returns null when the web
        /// default config or the server state is missing, or when both the view and navigation
        /// comparisons yield nothing, so the client then gets no ConfigDiffs.
        /// </summary>
        object CalcClientServerDiffs(string responceModelViewId, RequestModel requestModel) {
            JObject globalApplicationConfig = GetGlobalDeviceApplicationConfig(DeviceTypes.Web);
            if (globalApplicationConfig != null) {
                IDictionary<string, object> serverStateConfig = serverStateConfigCreator.GetServerApplicationModel();
                if (serverStateConfig != null) {
                    // Client diffs come from the incoming request's view state; a request without
                    // one compares the server state against the defaults alone.
                    JObject clientDiffs = requestModel != null && requestModel.ViewState != null ? (JObject)requestModel.ViewState.ConfigDiffs : null;
                    var viewsDiffs = CalcViewsDiffs(responceModelViewId, globalApplicationConfig, serverStateConfig, clientDiffs);
                    var navigationDiffs = CalcNavigationDiffs(globalApplicationConfig, serverStateConfig, clientDiffs);
                    IDictionary<string, object> diffs = new Dictionary<string, object>(2);
                    if (viewsDiffs != null) {
                        diffs.Add("views", viewsDiffs);
                    }
                    if (navigationDiffs != null) {
                        diffs.Add("navigation", navigationDiffs);
                    }
                    if (diffs.Count > 0) {
                        return diffs;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the server view config matching viewId and locates the same view by id in the
        /// defaults and in the client diffs. It wraps the resulting diff in a one-element list, and
        /// returns null if the view is not in the server state or has no differences.
        /// </summary>
        private List<IDictionary<string, object>> CalcViewsDiffs(string viewId, JObject globalApplicationConfig, IDictionary<string, object> serverStateConfig, JObject clientDiffs) {
            IDictionary<string, object> viewDiffs = null;
            ViewConfig viewConfig = FindViewConfig(viewId, serverStateConfig);
            if (viewConfig != null) {
                Guard.ArgumentNotNullOrEmpty(viewConfig.Id, "viewConfig.Id");
                JObject globalDefaultViewConfig = JsonModelUtils.FindView(viewConfig.Id, globalApplicationConfig);
                JObject clientViewDiffs = JsonModelUtils.FindView(viewConfig.Id, clientDiffs);
                viewDiffs = MakeDiffs(viewConfig, globalDefaultViewConfig, clientViewDiffs);
            }
            if (viewDiffs != null) {
                List<IDictionary<string, object>> result = new List<IDictionary<string, object>>();
                result.Add(viewDiffs);
                return result;
            }
            return null;
        }

        IDictionary<string, object> CalcNavigationDiffs(JObject globalApplicationConfig, IDictionary<string, object> serverStateConfig, JObject clientDiffs) {
            // Navigation is compared only when the server state carries a main-window navigation
            // entry.
            if (serverStateConfig.ContainsKey("navigation")) {
                IDictionary<string, object> navigationDiffs = null;
                JObject defaultNavigation = null;
                if (clientDiffs != null) {
                    // A missing "navigation" property yields null here, and the comparison then
                    // runs against the defaults only.
                    defaultNavigation = clientDiffs["navigation"] as JObject;
                }
                JObject globalDefaultNavigation = JsonModelUtils.FindNavigation(globalApplicationConfig);
                if (globalDefaultNavigation != null) {
                    Navigation clietStateNavigation = (Navigation)serverStateConfig["navigation"];
                    if (clietStateNavigation != null) {
                        navigationDiffs = MakeDiffs(clietStateNavigation, globalDefaultNavigation, defaultNavigation);
                    }
                }
                return navigationDiffs;
            }
            return null;
        }

        /// <summary>
        /// Converts the JSON baselines to dictionaries and lets the server component compute its
        /// own diffs. With defaults present, the defaults are the baseline and the client diffs the
        /// overlay; with only client diffs, those become the baseline; with neither, nothing is
        /// reported.
        /// </summary>
        IDictionary<string, object> MakeDiffs(BaseComponent serverConfig, JObject defaultConfig, JObject clientDiffs) {
            if (defaultConfig != null) {
                return serverConfig.MakeDiffs((IDictionary<string, object>)new JsonSerializationHelper().JTokenToObject(defaultConfig), clientDiffs != null ? (IDictionary<string, object>)new JsonSerializationHelper().JTokenToObject(clientDiffs) : null);
            }
            if (clientDiffs != null) {
                return serverConfig.MakeDiffs((IDictionary<string, object>)new JsonSerializationHelper().JTokenToObject(clientDiffs), null);
            }
            return null;

        }

        /// <summary>
        /// Returns the first server view whose Id equals viewId, or null when the server state has
        /// no "views" entry, the list is empty or no id matches.
        /// </summary>
        ViewConfig FindViewConfig(string viewId, IDictionary<string, object> serverStateConfig) {
            if (serverStateConfig.ContainsKey("views")) {
                var views = (List<ViewConfig>)serverStateConfig["views"];
                if (views.Count > 0) {
                    var viewModel = views.Where(v => v.Id == viewId).FirstOrDefault();
                    return viewModel;
                }
            }
            return null;
        }
        /// <summary>
        /// Runs after the awaited next() so the diffs reflect the state the action produced.
        /// NewViewState is used in preference to ViewState, and the request model is taken from the
        /// action argument named "requestModel".
        /// </summary>
        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next) {
            var resultContext = await next();
            if (resultContext.Result is Microsoft.AspNetCore.Mvc.ObjectResult) {
                ResponseModel responseModel = ((Microsoft.AspNetCore.Mvc.ObjectResult)resultContext.Result).Value as ResponseModel;
                if (responseModel != null) {
                    ViewState viewState = responseModel.NewViewState != null ? responseModel.NewViewState : responseModel.ViewState;
                    if (viewState != null) {
                        RequestModel requestModel = DictionaryHelper.TryGetValue<AspNetCore.Mvc.RequestModel>(context.ActionArguments, "requestModel");
                        viewState.ConfigDiffs = CalcClientServerDiffs(viewState.ViewId, requestModel);
                    }
                }
            }
        }
    }
}
