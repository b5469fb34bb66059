/*
 * Extension methods that register the SPA application's services and build its request pipeline.
 * AddXaf<T> covers the services: authentication adapters, the SPA services for application type T,
 * the "view" route constraint, and MVC with this package's controllers and JSON settings. UseXaf
 * covers the pipeline: it adds culture and security middleware ahead of MVC and a fallback route.
 * UseDetailedExceptionHandler is added separately, and the Obsolete members forward to their
 * replacements.
 */
using System;
using DevExpress.ExpressApp.Spa.AspNetCore;
using DevExpress.ExpressApp.Spa.AspNetCore.Authentication;
using DevExpress.ExpressApp.Spa.AspNetCore.Mvc;
using DevExpress.ExpressApp.Spa.AspNetCore.Streams;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;

namespace DevExpress.ExpressApp.Spa.AspNetCore {
    public static class StartupExtensions {
        public static IApplicationBuilder UseDetailedExceptionHandler(this IApplicationBuilder app) {
            return app.UseDetailedExceptionHandler(null);
        }
        /// <summary>
        /// A null configureOptions keeps the defaults: only user-friendly exceptions are shown and
        /// no CORS policy is applied.
        /// </summary>
        public static IApplicationBuilder UseDetailedExceptionHandler(this IApplicationBuilder app, Action<DetailedExceptionHandlerOptions> configureOptions) {
            var options = new DetailedExceptionHandlerOptions();
            if(configureOptions != null) {
                configureOptions(options);
            }
            return app.UseMiddleware<DetailedExceptionHandlerMiddleware>(options);
        }
        public static void ConfigureSpaApplicationRouting(this IServiceCollection services) {
            if(services == null) {
                throw new ArgumentNullException("services");
            }
            services.Configure<RouteOptions>((routeOptions) => {
                // Lets route templates use the "view" constraint, which ViewRouteConstraint
                // checks.
                routeOptions.ConstraintMap.Add("view", typeof(ViewRouteConstraint));
            });
        }
        /// <summary>
        /// The TryAdd calls keep any implementation the host registered earlier for the same
        /// service type. Client config and the startup manager are singletons, while per-request
        /// services, including the factory for T, are scoped.
        /// </summary>
        public static void AddSpaApplicationServices<T>(this IServiceCollection services) where T : XafApplication {
            services.AddHttpContextAccessor();
            services.TryAddSingleton<IHostedService, SpaApplicationClientConfigStartupManager>();
            services.TryAddSingleton<RequestAuthenticationFilter>();
            services.TryAddSingleton<IClientApplicationConfigProvider, SpaApplicationClientConfigProvider>();
            // Maps the initializer interface to the same singleton instance as
            // IClientApplicationConfigProvider instead of creating a second object.
            services.TryAddSingleton<IClientApplicationConfigInitializer>((serviceProvider) => { return serviceProvider.GetService<IClientApplicationConfigProvider>(); });
            services.TryAddScoped<IServerApplicationConfigProvider, SpaApplicationServerConfigProvider>();
            services.TryAddScoped<IActionsSynchronizerService, ActionsSynchronizerService>();
            services.TryAddScoped<IXafApplicationProvider, XafApplicationProvider>();
            services.TryAddScoped<IApplicationConfigDiffsProvider, ApplicationConfigDiffsProvider>();
            services.TryAddScoped<IXafApplicationFactory, XafApplicationFactory<T>>();
            services.TryAddScoped<ISpaRequestProcessor, SpaRequestProcessor>();
            // Applications derived from SpaApplication store streams in temporary files; any other
            // application type stores them in the database.
            if(typeof(SpaApplication).IsAssignableFrom(typeof(T))) {
                services.TryAddScoped<IStreamStorageService, TempFileStreamStorageService>();
            }
            else {
                services.TryAddScoped<IStreamStorageService, DatabaseStreamStorageService>();
            }
        }
        public static IMvcBuilder AddDefaultSpaApplicationControllers(this IMvcBuilder builder) {
            return builder
                .AddApplicationPart(typeof(SpaApplicationController).Assembly)
                .AddJsonOptions((s) => {
                    // Cyclic references are skipped instead of failing serialization,
                    // TypesInfoContractResolver reshapes persistent objects, and dates are
                    // converted to the server's local time zone.
                    s.SerializerSettings.ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore;
                    s.SerializerSettings.ContractResolver = new TypesInfoContractResolver();
                    s.SerializerSettings.DateTimeZoneHandling = Newtonsoft.Json.DateTimeZoneHandling.Local;
                });
        }
        public static IMvcBuilder AddXaf<T>(this IServiceCollection services) where T : XafApplication {
            services.AddScoped<IAuthenticationActionFilter, AuthenticationActionFilter>();
            services.AddScoped<AuthenticationServiceAdapter>();
            services.AddScoped<PrincipalSecurityAdapter>();
            services.AddSpaApplicationServices<T>();
            services.ConfigureSpaApplicationRouting();
            return services.AddMvc().AddDefaultSpaApplicationControllers();
        }
        public static IApplicationBuilder UseXaf(this IApplicationBuilder app) {
            // Culture is set first so the security middleware and MVC run under the client's
            // culture; security comes before MVC so rejected requests never reach a controller.
            app.UseMiddleware<RequestCultureMiddleware>();
            app.UseMiddleware<RequestSecurityMiddleware>();
            return app.UseMvc(routes => {
                // Requests that match no other route go to IndexPage's Index action, which lets
                // client-side routes load the single-page app.
                routes.MapSpaFallbackRoute(
                    name: "react-fallback",
                    defaults: new {
                        controller = "IndexPage",
                        action = "Index"
                    });
            });
        }
        [Obsolete("Use UseDetailedExceptionHandler instead.")]
        public static IApplicationBuilder UseUserFriendlyExceptionHandler(this IApplicationBuilder app) {
            return app.UseDetailedExceptionHandler();
        }
        [Obsolete("Use UseDetailedExceptionHandler instead.")]
        public static IApplicationBuilder UseUserFriendlyExceptionHandler(this IApplicationBuilder app, Action<DetailedExceptionHandlerOptions> configureOptions) {
            return app.UseDetailedExceptionHandler(configureOptions);
        }
        [Obsolete("Use UseXaf instead.")]
        public static IApplicationBuilder UseRequestXafLocalization(this IApplicationBuilder app) {
            // Returns the builder unchanged, since UseXaf now handles culture.
            return app;
        }
    }
}
