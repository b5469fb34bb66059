/*
 * Lets a request through only when RequestAuthenticationFilter allows it, and otherwise answers
 * 401 with an empty body. If later middleware throws an exception that is, or contains, an
 * UnauthorizedAccessException, the user is signed out and the response becomes a 401; other
 * exceptions propagate. The scoped services arrive as InvokeAsync parameters, so each request gets
 * its own instances.
 */
using DevExpress.ExpressApp.Spa.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace DevExpress.ExpressApp.Spa.AspNetCore {
    public class RequestSecurityMiddleware {
        private readonly RequestDelegate _next;
        public RequestSecurityMiddleware(RequestDelegate next) {
            _next = next;
        }
        internal async Task ProcessUnauthorizedAccessExceptionAsync(HttpContext httpContext, AuthenticationServiceAdapter xafAuthenticationService) {
            // Clearing drops any headers and body written so far, so only the sign-out's changes
            // and the 401 remain.
            httpContext.Response.Clear();
            await xafAuthenticationService.SignOutAsync(httpContext);
            httpContext.Response.StatusCode = 401;
            await httpContext.Response.WriteAsync(string.Empty);
        }
        /// <summary>
        /// A non-aggregate exception matches by its type or a subtype. Inside an aggregate, nested
        /// aggregates are flattened, and the first inner exception whose type is exactly
        /// UnauthorizedAccessException is used. Example:
        /// Aggregate(Aggregate(UnauthorizedAccessException)) yields the inner exception; an
        /// aggregate without one yields null.
        /// </summary>
        internal UnauthorizedAccessException FindUnauthorizedAccessException(Exception exception) {
            if(exception is AggregateException aggregationException) {
                var innerException = aggregationException.Flatten().InnerExceptions.Where(e => e.GetType()==typeof(UnauthorizedAccessException)).FirstOrDefault();
                if(innerException != null) {
                    exception = innerException;
                }
            }
            return exception as UnauthorizedAccessException;
        }
        public async Task InvokeAsync(HttpContext context, IXafApplicationProvider applicationProvider, AuthenticationServiceAdapter xafAuthenticationService, RequestAuthenticationFilter requestAuthenticationFilter) {
            if(requestAuthenticationFilter.IsRequestAllowed(context.Request, context.User, applicationProvider)) {
                try {
                    await _next(context);
                }
                catch(Exception unhandledException) {
                    if(context.Response.HasStarted) {
                        throw;
                    }
                    var unauthorizedAccessException = FindUnauthorizedAccessException(unhandledException);
                    if(unauthorizedAccessException != null) {
                        await ProcessUnauthorizedAccessExceptionAsync(context, xafAuthenticationService);
                    }
                    else {
                        throw;
                    }
                }
            }
            else {
                context.Response.StatusCode = 401;
                await context.Response.WriteAsync(string.Empty);
            }
        }
    }
}
