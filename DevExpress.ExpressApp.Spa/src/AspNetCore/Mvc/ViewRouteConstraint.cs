/*
 * Route constraint that matches only when the viewId route value names a view in the application
 * model. It resolves the application provider from the request services, parses the value as a
 * window shortcut and looks up the shortcut's view id; an unknown view makes the route fail to
 * match.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using DevExpress.ExpressApp.Model;

namespace DevExpress.ExpressApp.Spa.AspNetCore.Mvc {
    public class ViewRouteConstraint : IRouteConstraint {
        protected IModelView GetRequestedView(HttpContext httpContext, RouteValueDictionary values) {
            var applicationProvider = httpContext.RequestServices.GetService<IXafApplicationProvider>();
            var shortcut = WindowShortcut.FromString((string)values["viewId"]);
            return applicationProvider.Application.FindModelView(shortcut.ViewId);
        }
        public bool Match(HttpContext httpContext, IRouter route, string routeKey, RouteValueDictionary values, RouteDirection routeDirection) {
            bool valueFound = GetRequestedView(httpContext, values) != null;
            return valueFound;
        }
    }
}
