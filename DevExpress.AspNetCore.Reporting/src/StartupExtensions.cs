/*
 * Startup helpers for reporting: two IMvcBuilder extensions add or remove this assembly as an MVC
 * application part, which decides whether MVC discovers its controllers, such as the document
 * viewer controller. A third, on IServiceCollection, runs a ReportingConfigurationBuilder callback
 * and returns the collection for chaining.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using DevExpress.AspNetCore.Reporting.Native;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.Extensions.DependencyInjection;

namespace DevExpress.AspNetCore.Reporting {
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class StartupExtensions {
        public static IMvcBuilder AddDefaultReportingControllers(this IMvcBuilder builder) {
            return builder.AddApplicationPart(typeof(StartupExtensions).Assembly);
        }
        public static IMvcBuilder RemoveDefaultReportingControllers(this IMvcBuilder builder) {
            return builder.ConfigureApplicationPartManager(x => {
                var currentAssembly = typeof(StartupExtensions).Assembly;
                // Matches parts by assembly reference; only the first matching AssemblyPart is
                // removed, and if there is none nothing happens.
                AssemblyPart foundAssemblyPart = x.ApplicationParts.FirstOrDefault(part => (part as AssemblyPart)?.Assembly == currentAssembly) as AssemblyPart;
                if (foundAssemblyPart != null) {
                    x.ApplicationParts.Remove(foundAssemblyPart);
                }
            });
        }
        public static IServiceCollection ConfigureReportingServices(this IServiceCollection services, Action<ReportingConfigurationBuilder> configure) {
            configure(new ReportingConfigurationBuilder(services));
            return services;
        }
    }
}
