/*
 * Serves the mobile report viewer at the server and in the client configuration. ReportsHandler
 * passes web document viewer requests to the viewer's request manager. ReportsResourcesReader maps
 * the client's viewer script paths onto embedded resource names in the reporting assemblies.
 * ReportsViewCustomizer reduces each report data detail view's client config to its report viewer
 * component. ReportsViewsNodesGenerator rewrites the model's report data detail view so it holds
 * one ReportViewer layout item. The remaining controllers turn off or narrow desktop report
 * features on mobile.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using DevExpress.XtraReports.Web;
using DevExpress.XtraReports.Web.WebDocumentViewer;
using System.Web;
using DevExpress.ExpressApp.Mobile.ResourcesHttpHandler;
using System.Collections.Specialized;
using System.Reflection;
using System.Web.SessionState;
using DevExpress.ExpressApp.Mobile;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Model;
using System.Linq;
using DevExpress.XtraPrinting;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Updating;
using DevExpress.ExpressApp.Mobile.MobileModel;
using DevExpress.XtraReports.Web.WebDocumentViewer.Native.Services;
using DevExpress.XtraPrinting.Native;
using DevExpress.XtraReports.Web.Native.ClientControls;
using DevExpress.XtraReports.Web.Native.ClientControls.Services;

namespace DevExpress.ExpressApp.ReportsV2.Mobile {
    public class ReportsHandler : IHttpHandler, IReadOnlySessionState, IRequiresSessionState {
        public static NameValueCollection GetRequestValueCollection(HttpRequest request) {
            // GET requests read the query string; every other method reads the posted form.
            NameValueCollection requestValueCollection = request.HttpMethod == "GET" ? request.QueryString : request.Form;
            //Copy the NameValueCollection to the ReadWrite collection to prevent the NotSupportedException in the DeleteDocumentInMemory method.
            NameValueCollection newRequestValueCollection = new NameValueCollection();
            foreach (var key in requestValueCollection.Keys) {
                newRequestValueCollection[(string)key] = requestValueCollection[(string)key];
            }
            return newRequestValueCollection;
        }
        public void ProcessRequest(HttpContext context) {
            System.Collections.Specialized.NameValueCollection requestValueCollection = GetRequestValueCollection(context.Request);
            // The request manager is resolved from the shared viewer container and called through
            // IRequestManager. Its result is written through a response wrapper.
            var requestManager = DefaultWebDocumentViewerContainer.Current.GetService<IWebDocumentViewerRequestManager>();
            HttpActionResultBase actionResult = ((IRequestManager)requestManager).ProcessRequest(requestValueCollection);
            actionResult.Write(new SystemWebHttpResponse(context.Response));
        }
        public bool IsReusable {
            // The handler holds no per-request state, so ASP.NET may reuse one instance across
            // requests.
            get { return true; }
        }
    }
    public class ReportsResourcesReader : IMobileResourcesReader {
        public void Setup(IMobileApplicationHolder applicationHolder) {
        }
        public bool TryReadResource(string resourceName, out byte[] contents) {
            List<Assembly> assemblies = new List<Assembly>();
            string prefixInReports = string.Empty;
            string prefixInXAF = string.Empty;
            // Example: "modules/reportviewer/xtrareportsjs/a/b.js" becomes
            // "DevExpress.XtraReports.Web.a/b.js" after the prefix swap, and then
            // "DevExpress.XtraReports.Web.a.b.js". Two reporting assemblies are searched for it.
            if (resourceName.Contains("xtrareportsjs")) {
                assemblies.Add(typeof(ASPxWebDocumentViewer).Assembly);
                assemblies.Add(typeof(WebDocumentViewerModel).Assembly);
                prefixInReports = "DevExpress.XtraReports.Web.";
                prefixInXAF = "modules/reportviewer/xtrareportsjs/";
            }
            // This branch runs after the first one. For a name that matches both, its prefixes
            // win, while the assembly list keeps the entries added above.
            if (resourceName.Contains("webresources")) {
                assemblies.Add(typeof(DevExpress.Web.Resources.RegistrationUtils).Assembly);
                prefixInReports = "DevExpress.Web.Resources.";
                prefixInXAF = "modules/reportviewer/webresources/";
                // This script is read from this module's own assembly instead. For example,
                // ".../webresources/dx-analytics-core.js" maps to
                // "DevExpress.ExpressApp.ReportsV2.Mobile.MobileResources.modules.ReportViewer.webresources.dx-analytics-core.js".
                if (resourceName.Contains("dx-analytics-core.js")) {
                    assemblies.Clear();
                    assemblies.Add(typeof(ReportsResourcesReader).Assembly);
                    prefixInReports = "DevExpress.ExpressApp.ReportsV2.Mobile.MobileResources.modules.ReportViewer.webresources.";
                }
            }
            if (assemblies.Count > 0) {
                string resourceInReportsAssemblyName = GetPathInReportsAssembly(resourceName, prefixInReports, prefixInXAF);
                // Assemblies are tried in the order added, and the first non-null content wins.
                foreach (Assembly assembly in assemblies) {
                    string resourceNameInAssembly = MobileResourcesHttpHandlerHelper.FindResourceInAssembly(resourceInReportsAssemblyName, assembly);
                    contents = MobileResourcesHttpHandlerHelper.ReadResourceFromAssembly(resourceNameInAssembly, assembly);
                    if (contents != null) {
                        return true;
                    }
                }
            }
            // Names matching neither pattern, or not found in any assembly, report failure so that
            // other readers can try them.
            contents = null;
            return false;
        }
        private string GetPathInReportsAssembly(string path, string prefixInReports, string prefixInXaf) {
            // The XAF prefix is swapped first and then every slash becomes a dot, because embedded
            // resource names are dotted.
            return PathInResources(path.Replace(prefixInXaf, prefixInReports));
        }
        private string PathInResources(string path) {
            return path.Replace("/", ".");
        }
    }
    public class ReportsViewCustomizer {
        public void Customize(MobileApplication mobileApplication, ApplicationConfig appConfig) {
            Dictionary<string, IModelDetailView> detailViewsWithReportDataObjects = new Dictionary<string, IModelDetailView>();
            foreach (IModelView modelView in mobileApplication.Model.Views) {
                IModelDetailView modelDetailView = modelView as IModelDetailView;
                if (modelDetailView != null && typeof(IReportDataV2).IsAssignableFrom(modelDetailView.ModelClass.TypeInfo.Type)) {
                    // The suffix "$View" turns a model view id into the id used by the client
                    // ViewConfig, so the two lists can be matched by key.
                    detailViewsWithReportDataObjects.Add(modelDetailView.Id + "$View", modelDetailView);
                }
            }
            foreach (ViewConfig viewConfig in appConfig.Views) {
                IModelDetailView modelDetailView;
                if (detailViewsWithReportDataObjects.TryGetValue(viewConfig.Id, out modelDetailView)) {
                    CustomizeReportsDetailView(viewConfig);
                }
            }
        }
        private void CustomizeReportsDetailView(ViewConfig reportsViewConfig) {
            // Each report data detail view is marked with disableCache = true in its client
            // config.
            reportsViewConfig["disableCache"] = true;
            foreach (Component component in reportsViewConfig.Components) {
                StackPanel stackPanel = component as StackPanel;
                if (stackPanel != null) {
                    stackPanel.RemoveStyle("paddingTop");
                }
            }
            // Searches the second top-level component, depth first. When a viewer is found, it
            // becomes the view's only component. When none is found, the config keeps its
            // components, with stack panel top padding already removed.
            ReportViewer reportViewer = FindReportViewer(reportsViewConfig.Components[1] as IComponentsHolder);
            if (reportViewer != null) {
                reportsViewConfig.Components.Clear();
                reportsViewConfig.Components.Add(reportViewer);
            }
        }
        private ReportViewer FindReportViewer(IComponentsHolder componentsHolder) {
            if (componentsHolder.Components != null) {
                foreach (Component component in componentsHolder.Components) {
                    // Returns the first viewer in document order, checking a component before
                    // descending into its children.
                    if (component is ReportViewer) {
                        return (ReportViewer)component;
                    }
                    IComponentsHolder childComponentsHolder = component as IComponentsHolder;
                    if (childComponentsHolder != null) {
                        ReportViewer reportViewer = FindReportViewer(childComponentsHolder);
                        if (reportViewer != null) {
                            return reportViewer;
                        }
                    }
                }
            }
            return null;
        }
    }

    public class ReportsViewsNodesGenerator : DevExpress.ExpressApp.Model.ModelNodesGeneratorUpdater<DevExpress.ExpressApp.Model.NodeGenerators.ModelViewsNodesGenerator> {
        Type reportDataType;
        void AddViewItem(DevExpress.ExpressApp.Model.IModelLayoutGroup modelMainGroup) {
            if (modelMainGroup != null) {
                // Clears the Main group and leaves a single layout item named "ReportViewer" at
                // index 0, matching the id the module gives the viewer view item it adds at
                // runtime.
                modelMainGroup.ClearNodes();
                var modelLayoutViewItem = modelMainGroup.AddNode<DevExpress.ExpressApp.Model.IModelLayoutViewItem>("ReportViewer");
                modelLayoutViewItem.Index = 0;
                modelLayoutViewItem.ViewItem = null;
            }
        }
        public override void UpdateNode(DevExpress.ExpressApp.Model.Core.ModelNode node) {
            var modelViews = (DevExpress.ExpressApp.Model.IModelViews)node;
            // Works on the default detail view of the configured report data class. All model
            // items of that view are cleared before the layout is replaced.
            DevExpress.ExpressApp.Model.IModelClass reportDataMC = node.Application.BOModel.GetClass(reportDataType);
            DevExpress.ExpressApp.Model.IModelDetailView reportDataView = (DevExpress.ExpressApp.Model.IModelDetailView)modelViews[reportDataMC.DefaultDetailView.Id];
            DevExpress.ExpressApp.Model.IModelLayoutGroup main = (DevExpress.ExpressApp.Model.IModelLayoutGroup)reportDataView.Layout.GetNode("Main");
            reportDataView.Items.ClearNodes();
            AddViewItem(main);
        }
        public ReportsViewsNodesGenerator(Type reportDataType) {
            this.reportDataType = reportDataType;
        }
    }
    public class MobileCustomizeNavigationItemsController : CustomizeNavigationItemsController {
        public MobileCustomizeNavigationItemsController() {
            // A false entry in the Active list keeps this navigation customization controller
            // inactive on mobile.
            Active.SetItemValue("MobileDisable", false);
        }
    }
    public class MobileNewReportWizardController : NewReportWizardController {
        protected override void OnActivated() {
            base.OnActivated();
            if (newObjectController != null) {
                newObjectController.CollectDescendantTypes += NewObjectViewController_CollectDescendantTypes;
                // The New action's type list is rebuilt right away, so report data types are
                // filtered out even when the controller was already active.
                if (newObjectController.Active) {
                    newObjectController.UpdateNewObjectAction();
                }
            }
        }
        protected override void OnDeactivated() {
            if (newObjectController != null) {
                newObjectController.CollectDescendantTypes -= NewObjectViewController_CollectDescendantTypes;
            }
            base.OnDeactivated();
        }
        void NewObjectViewController_CollectDescendantTypes(object sender, DevExpress.ExpressApp.SystemModule.CollectTypesEventArgs e) {
            CustomizeList(e.Types);
        }
        void CustomizeList(ICollection<Type> types) {
            // Matches are gathered first and removed afterwards, because removing from the
            // collection during foreach would break the enumeration.
            List<Type> removedTypes = new List<Type>();
            foreach (Type type in types) {
                if (typeof(IReportDataV2).IsAssignableFrom(type)) {
                    removedTypes.Add(type);
                }
            }
            foreach (Type removedType in removedTypes) {
                types.Remove(removedType);
            }
        }
    }
    public class MobilePrintSelectionBaseController : PrintSelectionBaseController {
        public MobilePrintSelectionBaseController() {
            Active.SetItemValue("MobileDisable", false);
        }
        protected override void UpdateActionState() {
            // ShowInReportAction is deactivated after the base has recomputed its state, so the
            // base cannot switch it back on.
            base.UpdateActionState();
            ShowInReportAction.Active["MobileDisable"] = false;
        }
    }
}
