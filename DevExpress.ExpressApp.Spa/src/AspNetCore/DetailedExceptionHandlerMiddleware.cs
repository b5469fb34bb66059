/*
 * Catches exceptions thrown further down the pipeline and, if the response hasn't started, turns
 * them into a JSON error response. InvokeAsync unwraps wrapper exceptions with FindActualException
 * and then checks the options to decide whether the message may be shown. If it may, the
 * middleware can apply a CORS policy before writing the body; otherwise it rethrows for outer
 * handlers.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using DevExpress.ExpressApp.Actions;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace DevExpress.ExpressApp.Spa.AspNetCore {
    public class DetailedExceptionHandlerOptions {
        /// <summary>
        /// With the default true, only exceptions that implement IUserFriendlyException reach the
        /// client; false exposes every exception's message.
        /// </summary>
        public bool ShowUserFriendlyExceptionsOnly { get; set; } = true;
        public string CorsPolicyName { get; set; }
    }

    public class DetailedExceptionHandlerMiddleware {
        readonly RequestDelegate next;
        readonly DetailedExceptionHandlerOptions options;
        public DetailedExceptionHandlerMiddleware(RequestDelegate next, DetailedExceptionHandlerOptions options) {
            this.next = next;
            this.options = options;
        }
        /// <summary>
        /// Unwraps recursively: an ActionExecutionException becomes its inner exception, and an
        /// AggregateException with exactly one inner exception becomes that one. Aggregates with
        /// zero or several inner exceptions are returned as they are. Example: an aggregate holding
        /// an ActionExecutionException that holds a user-friendly exception yields the
        /// user-friendly exception.
        /// </summary>
        internal Exception FindActualException(Exception exception) {
            if(exception is ActionExecutionException) {
                return FindActualException(exception.InnerException);
            }
            else if(exception is AggregateException aggregateException) {
                if(aggregateException.InnerExceptions.Count == 1) {
                    return FindActualException(aggregateException.InnerExceptions[0]);
                }
            }
            return exception;
        }
        /// <summary>
        /// Looks up the named policy through the request's CORS services and applies its result to
        /// the response headers, so a cross-origin caller can read the error.
        /// </summary>
        protected internal async static Task AddCorsHeadersAsync(HttpContext context, string corsPolicyName) {
            var corsService = context.RequestServices.GetService<ICorsService>();
            var corsPolicyProvider = context.RequestServices.GetService<ICorsPolicyProvider>();
            var corsPolicy = await corsPolicyProvider.GetPolicyAsync(context, corsPolicyName);
            var corsResilt = corsService.EvaluatePolicy(context, corsPolicy);
            corsService.ApplyResult(corsResilt, context.Response);
        }
        protected internal async Task<object> WriteExceptionToResponseAsync(HttpContext context, Exception exception) {
            context.Response.StatusCode = 500;
            if(exception is IHttpStatusCodeException httpStatusCodeException) {
                context.Response.StatusCode = httpStatusCodeException.StatusCode;
            }
            // Serialized as {"Message": "..."}; the same anonymous object is returned to the
            // caller.
            var body = new { Message = exception.Message };
            var bodyText = JsonConvert.SerializeObject(body);
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(bodyText).ConfigureAwait(false);
            return body;
        }
        public async Task InvokeAsync(HttpContext context) {
            try {
                await next.Invoke(context);
            }
            catch(Exception exception) {
                // Headers already sent can't be replaced, so the exception propagates unchanged.
                if(context.Response.HasStarted) {
                    throw;
                }
                exception = FindActualException(exception);
                if(exception is IUserFriendlyException || !options.ShowUserFriendlyExceptionsOnly) {
                    if(!string.IsNullOrEmpty(options.CorsPolicyName)) {
                        await AddCorsHeadersAsync(context, options.CorsPolicyName);
                    }
                    await WriteExceptionToResponseAsync(context, exception);
                }
                else {
                    // The bare throw passes on the original, still-wrapped exception with its
                    // stack.
                    throw;
                }
            }
        }
    }
}
