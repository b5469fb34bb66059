/*
 * Decides whether an HTTP request may proceed, given the caller's principal. The security settings
 * are whether logon parameters are needed and, if so, the route of the logon detail view. They are
 * read from the XAF application lazily, when the first request outside the always-open
 * authentication and metadata routes arrives, and are reused for every later request.
 */
using Microsoft.AspNetCore.Http;
using System.Security.Claims;
using DevExpress.Persistent.Base.Security;

namespace DevExpress.ExpressApp.Spa.AspNetCore.Authentication {
    public class RequestAuthenticationFilter {
        /// <summary>
        /// Volatile so the unlocked checks see a value written by another thread. The
        /// double-checked lock in InitSecuritySettings lets only one thread load the settings.
        /// </summary>
        private volatile bool isSecuritySettingsLoaded = false;
        private bool needLogonParameters = true;
        private string logonViewRoute;
        private const string spaApplicationAuthenticationControllerRoute = "/authentication";
        private const string metaDataControllerRoute = "/metadata";
        private readonly object lockObj = new object();
        private bool IsRequestPathAllowedForUnauthorized(PathString path) {
            return path.StartsWithSegments(spaApplicationAuthenticationControllerRoute) || path.StartsWithSegments(metaDataControllerRoute);
        }
        private void InitSecuritySettings(IXafApplicationProvider applicationProvider) {
            if(!isSecuritySettingsLoaded) {
                lock(lockObj) {
                    if(!isSecuritySettingsLoaded) {
                        var application = applicationProvider.Application;
                        needLogonParameters = application.Security.NeedLogonParameters;
                        if(needLogonParameters) {
                            string logonViewId = application.FindDetailViewId(application.Security.LogonParameters.GetType());
                            // For a logon view id X this gives "/api/models/X$Edit", a route that
                            // unauthenticated callers may then request.
                            logonViewRoute = "/api/models/" + logonViewId + "$Edit";
                        }
                        isSecuritySettingsLoaded = true;
                    }
                }
            }
        }
        /// <summary>
        /// An unauthenticated request passes when the application needs no logon parameters, or
        /// when it targets the authentication, metadata or logon view routes. Until the settings
        /// are loaded, requests to the authentication and metadata routes are answered without
        /// touching the application.
        /// </summary>
        internal bool IsRequestAllowed(HttpRequest request, ClaimsPrincipal principal, IXafApplicationProvider applicationProvider) {
            bool result = false;
            if(isSecuritySettingsLoaded) {
                result = !needLogonParameters || principal.Identity.IsAuthenticated || IsRequestPathAllowedForUnauthorized(request.Path) || request.Path.StartsWithSegments(logonViewRoute);
            }
            else {
                result = IsRequestPathAllowedForUnauthorized(request.Path);
                if(!result) {
                    InitSecuritySettings(applicationProvider);
                    result = !needLogonParameters || principal.Identity.IsAuthenticated || request.Path.StartsWithSegments(logonViewRoute);
                }
            }
            return result;
        }
    }
}
