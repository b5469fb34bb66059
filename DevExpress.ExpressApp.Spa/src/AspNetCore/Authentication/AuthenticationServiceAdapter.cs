/*
 * Routes sign-in and sign-out through whichever scheme the scheme provider reports as the default
 * authenticate scheme, so callers never name a scheme. Each call looks the scheme up again rather
 * than caching it. The virtual members let a subclass change how the scheme is chosen or how
 * signing in and out is done.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using System.Security.Claims;
using System.Threading.Tasks;

namespace DevExpress.ExpressApp.Spa.AspNetCore.Authentication {
    public class AuthenticationServiceAdapter {
        protected IAuthenticationSchemeProvider authenticationSchemeProvider;
        public AuthenticationServiceAdapter(IAuthenticationSchemeProvider authenticationSchemeProvider) {
            this.authenticationSchemeProvider = authenticationSchemeProvider;
        }
        public virtual async Task SignInAsync(HttpContext context, ClaimsPrincipal user) {
            var authScheme = await GetDefaultAuthenticateSchemeAsync();
            await context.SignInAsync(authScheme.Name, user);
        }
        public virtual async Task SignOutAsync(HttpContext context) {
            var authScheme = await GetDefaultAuthenticateSchemeAsync();
            await context.SignOutAsync(authScheme.Name);
        }
        /// <summary>
        /// SignInAsync and SignOutAsync read Name from the returned scheme, so a default
        /// authenticate scheme must be configured before either is called.
        /// </summary>
        public virtual Task<AuthenticationScheme> GetDefaultAuthenticateSchemeAsync() {
            return authenticationSchemeProvider.GetDefaultAuthenticateSchemeAsync();
        }
    }
}
