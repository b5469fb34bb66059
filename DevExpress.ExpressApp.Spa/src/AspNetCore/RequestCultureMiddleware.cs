/*
 * Sets the current culture and UI culture from the request's "clientLanguage" header before later
 * middleware runs, so formatting and localized resources follow the client; a missing or blank
 * header leaves the existing culture in place.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using System.Globalization;
using Microsoft.Extensions.DependencyInjection;

namespace DevExpress.ExpressApp.Spa.AspNetCore {
    public class RequestCultureMiddleware {
        private readonly RequestDelegate _next;
        public RequestCultureMiddleware(RequestDelegate next) {
            _next = next;
        }
        public async Task InvokeAsync(HttpContext context) {
            var clientLanguage = context.Request.Headers["clientLanguage"];
            if(!string.IsNullOrWhiteSpace(clientLanguage)) {
                var cultureInfo = new CultureInfo(clientLanguage);
                CultureInfo.CurrentCulture = cultureInfo;
                CultureInfo.CurrentUICulture = cultureInfo;
            }
            await _next(context);
        }
    }
}
