/*
 * Captures the current server-side UI state for diffing against the client's config. The returned
 * dictionary gets a "navigation" entry, built from the main window's toolbar navigation container,
 * when a main window exists. It gets a "views" entry, holding the active window's template as a
 * ViewConfig, when the active window is an SpaWindow. Either key may be missing.
 */
using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp.Spa.AspNetCore.Mvc;
using DevExpress.ExpressApp.Spa.Model;
using DevExpress.ExpressApp.Spa.Templates.ActionContainers;
using DevExpress.ExpressApp.Templates;
using Microsoft.AspNetCore.Http;
using DevExpress.Persistent.Base;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;

namespace DevExpress.ExpressApp.Spa.AspNetCore {
    public class SpaApplicationServerConfigProvider : IServerApplicationConfigProvider {
        readonly ISpaRequestProcessor requestProcessor;
        public SpaApplicationServerConfigProvider(ISpaRequestProcessor requestProcessor) {
            this.requestProcessor = requestProcessor;
        }
        public IDictionary<string, object> GetServerApplicationModel() {
            IDictionary<string, object> state = new Dictionary<string, object>(2);
            if (requestProcessor.MainWindow != null) {
                // The navigation container is the one whose id equals the ToolBar category name.
                var navigationActionContainer = ((IFrameTemplate)requestProcessor.MainWindow.Template).GetContainers().Where(container => {
                    return container.ContainerId == PredefinedCategory.ToolBar.ToString();
                }).FirstOrDefault() as NavigationActionsContainer;
                Navigation navigationState = navigationActionContainer.CreateControls();
                state.Add("navigation", navigationState);
            }
            var spaWindow = requestProcessor.CurrentActiveWindow as SpaWindow;
            if (spaWindow != null) {
                // The template is created lazily so that a window without one still contributes
                // its view; if creation leaves it null, "views" holds an empty list.
                if (spaWindow.Template == null) {
                    spaWindow.CreateControls();
                }
                var viewsState = new List<ViewConfig>();
                if (spaWindow.Template != null) {
                    viewsState.Add((ViewConfig)spaWindow.Template);
                }
                state.Add("views", viewsState);
            }
            return state;
        }
    }
}
