/*
 * Adapts an IServiceCollection to the registrator and provider interfaces: each Register method
 * appends a descriptor with the matching lifetime, and GetService searches the descriptors already
 * added.
 */
using System;
using System.Linq;

using DevExpress.XtraReports.Web.Native.ClientControls.Services;

using Microsoft.Extensions.DependencyInjection;

namespace DevExpress.AspNetCore.Reporting.Native.Services {
    public class AppBuilderServiceRegistrator : IServiceContainerRegistrator, IServiceProvider {
        readonly IServiceCollection services;
        public AppBuilderServiceRegistrator(IServiceCollection services) {
            this.services = services;
        }
        /// <summary>
        /// Returns the first matching ServiceDescriptor itself, not an instance built from it, or
        /// null when none matches; with duplicates the earliest registration wins.
        /// </summary>
        public object GetService(Type serviceType) {
            return services.FirstOrDefault(x => x.ServiceType == serviceType);
        }

        public void RegisterInstance<T>(T instance) {
            // Keyed by typeof(T), the static type argument, not the runtime type of the instance.
            services.Add(new ServiceDescriptor(typeof(T), instance));
        }

        public void RegisterScoped<T, TImpl>() where TImpl : T {
            services.AddScoped(typeof(T), typeof(TImpl));
        }

        public void RegisterSingleton<T, TImpl>() where TImpl : T {
            services.AddSingleton(typeof(T), typeof(TImpl));
        }

        public void RegisterTransient<T, TImpl>() where TImpl : T {
            services.AddTransient(typeof(T), typeof(TImpl));
        }
    }

}
