/*
 * Keeps the ASP.NET Core request principal and the XAF application's security state in step for
 * one request. Init must run first: if the incoming HttpContext user is already authenticated, it
 * logs the application on from that identity, and then it subscribes to the application's
 * LoggedOn, LoggedOff and Disposed events. After that, a logon in the application re-issues the
 * HTTP sign-in with a name claim built from the security user name. A logoff signs the HTTP
 * principal out, and disposal detaches the handlers and drops the references the adapter holds.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.SystemModule;
using Microsoft.AspNetCore.Http;
using System.Security.Claims;
using DevExpress.Persistent.Base.Security;

namespace DevExpress.ExpressApp.Spa.AspNetCore.Authentication {
    public class PrincipalSecurityAdapter {
        private HttpContext httpContext;
        private AuthenticationServiceAdapter xafAuthenticationService;
        private XafApplication application;
        /// <summary>
        /// Set once by Init and never reset, so a second Init call throws.
        /// </summary>
        private bool isInitialized;
        public PrincipalSecurityAdapter(XafApplication application, HttpContext httpContext, AuthenticationServiceAdapter xafAuthenticationService) {
            this.httpContext = httpContext;
            this.xafAuthenticationService = xafAuthenticationService;
            this.application = application;
        }
        /// <summary>
        /// Replaces any existing HTTP sign-in. The old principal is signed out first, and a new one
        /// is issued only when application security reports an authenticated user.
        /// </summary>
        private async void Application_LoggedOn(object sender, LogonEventArgs args) {
            if(httpContext.User.Identity.IsAuthenticated) {
                await SignOutAsync();
            }
            if(application.Security.IsAuthenticated) {
                await SignInAsync();
            }
        }
        private async void Application_LoggedOff(object sender, EventArgs e) {
            await SignOutAsync();
        }
        private async Task SignOutAsync() {
            await xafAuthenticationService.SignOutAsync(httpContext);
        }
        /// <summary>
        /// Unsubscribes before clearing application, because UnsubscribeToApplicationEvents does
        /// nothing once application is null.
        /// </summary>
        private void Application_Disposed(object sender, EventArgs e) {
            UnsubscribeToApplicationEvents();
            application = null;
            httpContext = null;
            xafAuthenticationService = null;
        }
        /// <summary>
        /// Builds a principal with a single name claim from the XAF user name. The identity's
        /// authentication type is the default scheme's name, which makes IsAuthenticated true on
        /// the result. Returns null when the application is not logged on.
        /// </summary>
        private async Task<ClaimsPrincipal> CreatePrincipalFromApplicationSecurityAsync(XafApplication application) {
            if(application.Security.IsAuthenticated) {
                var claims = new List<Claim>();
                claims.Add(new Claim(ClaimsIdentity.DefaultNameClaimType, application.Security.UserName));
                var defaultScheme = await xafAuthenticationService.GetDefaultAuthenticateSchemeAsync();
                var identity = new ClaimsIdentity(claims, defaultScheme.Name);
                return new ClaimsPrincipal(identity);
            }
            return null;
        }
        /// <summary>
        /// Sets HttpContext.User as well as signing in, so code later in the same request sees the
        /// new principal.
        /// </summary>
        private async Task SignInAsync() {
            ClaimsPrincipal user = await CreatePrincipalFromApplicationSecurityAsync(application);
            if(user != null) {
                await xafAuthenticationService.SignInAsync(httpContext, user);
                httpContext.User = user;
            }
        }
        /// <summary>
        /// Logs the application on from the identity already on the HTTP request. Each
        /// identity-based provider in the mixed authentication is set up with that identity before
        /// Logon runs. If Logon throws, or leaves the application unauthenticated, the HTTP sign-in
        /// is removed. Any thrown error is then rethrown wrapped in UnauthorizedAccessException.
        /// </summary>
        private async Task LogInApplicationAsync() {
            ClaimsPrincipal user = httpContext.User;
            if(!application.Security.IsAuthenticated) {
                Exception exception = null;
                try {
                    if(!application.Security.IsAuthenticated) {
                        // The cast requires the security strategy to implement
                        // ISupportMixedAuthentication; otherwise it throws InvalidCastException,
                        // which the catch below turns into UnauthorizedAccessException.
                        var mixed = (ISupportMixedAuthentication)application.Security;
                        foreach(IAuthenticationProvider provider in mixed.AuthenticationMixed.AuthenticationProviders.Values) {
                            if(provider is IIdentityAuthenticationProvider) {
                                // Each provider is addressed by the short name of its runtime
                                // type.
                                mixed.AuthenticationMixed.SetupAuthenticationProvider(provider.GetType().Name, user.Identity);
                            }
                        }
                        application.Logon();
                    }
                }
                catch(Exception e) {
                    exception = e;
                }
                // Checked outside the catch so the sign-out also happens when Logon returns
                // without error but still leaves the application unauthenticated.
                if(!application.Security.IsAuthenticated) {
                    await xafAuthenticationService.SignOutAsync(httpContext);
                }
                if(exception != null) {
                    throw new System.UnauthorizedAccessException("Unauthorized: Access is denied", exception);
                }
            }
        }
        private void SubscribeToApplicationEvents() {
            application.LoggedOn += Application_LoggedOn;
            application.LoggedOff += Application_LoggedOff;
            application.Disposed += Application_Disposed;
        }
        private void UnsubscribeToApplicationEvents() {
            if(application != null) {
                application.LoggedOn -= Application_LoggedOn;
                application.LoggedOff -= Application_LoggedOff;
                application.Disposed -= Application_Disposed;
            }
        }
        /// <summary>
        /// Call once per instance; a second call throws. Logging on happens before the event
        /// subscription, so any LoggedOn event raised during that logon reaches no handler here,
        /// and the already signed-in HTTP principal is not signed out and issued again.
        /// </summary>
        public async Task Init() {
            if(isInitialized) {
                throw new InvalidOperationException("PrincipalSecurityAdapter is already initialized.");
            }
            if(httpContext.User.Identity.IsAuthenticated) {
                await LogInApplicationAsync();
            }
            SubscribeToApplicationEvents();
            isInitialized = true;
        }
    }
}
