/*
 * Turns relative resource paths into URLs that clients can request. Both public methods of
 * UriProvider pass true for absoluteUriRequested, so they return the same result, and
 * UriProviderServiceBase does the work with the MVC URL helper of the current action.
 */
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Routing;

namespace DevExpress.AspNetCore.Reporting.Native.Services {
    public class UriProvider : UriProviderServiceBase, XtraReports.Web.WebDocumentViewer.Native.Services.IWebDocumentViewerUriProvider, DevExpress.XtraReports.Web.Native.ClientControls.Services.IUriProviderService, DevExpress.XtraReports.Web.ReportDesigner.Native.Services.IReportDesignerUriProvider, XtraReports.Web.QueryBuilder.Native.Services.IQueryBuilderUriProvider {
        public UriProvider(IUrlHelperFactory urlHelper, IActionContextAccessor actionContextAccessor)
            : base(urlHelper, actionContextAccessor) {
        }

        public string GetAbsoluteUri(string relativePath) {
            return GetUri(relativePath, true);
        }

        public string GetUri(string relativePath) {
            return GetUri(relativePath, true);
        }
    }

    public abstract class UriProviderServiceBase {
        readonly IUrlHelperFactory urlHelperFactory;
        readonly IActionContextAccessor actionContextAccessor;
        public UriProviderServiceBase(IUrlHelperFactory urlHelperFactory, IActionContextAccessor actionContextAccessor) {
            this.urlHelperFactory = urlHelperFactory;
            this.actionContextAccessor = actionContextAccessor;
        }

        /// <summary>
        /// Paths starting with "/" or already absolute, and any path when absoluteUriRequested is
        /// false, return unchanged. Other paths get the application base: with a path base of
        /// "/app", "DXXRDV" becomes "/app/DXXRDV", and with no action context it becomes "/DXXRDV".
        /// A null path throws on StartsWith.
        /// </summary>
        protected string GetUri(string relativePath, bool absoluteUriRequested) {
            if(absoluteUriRequested && !relativePath.StartsWith("/")) {
                System.Uri proxyUriObj;
                if(!System.Uri.TryCreate(relativePath, System.UriKind.RelativeOrAbsolute, out proxyUriObj) || !proxyUriObj.IsAbsoluteUri) {
                    // Outside an MVC action, for example in background work, there is no context
                    // for a URL helper, so only a leading slash is added.
                    if(actionContextAccessor.ActionContext == null) {
                        return "/" + relativePath;
                    }
                    var context = actionContextAccessor.ActionContext;
                    var urlHelper = urlHelperFactory.GetUrlHelper(context);
                    // Content resolves "~/" against the request's path base.
                    return urlHelper.Content("~/" + relativePath);
                }
            }
            return relativePath;
        }
    }
}
