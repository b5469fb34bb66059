// Stand-in for Mindscape.Raygun4Net.AspNetCore's AddRaygun/UseRaygun: registers a RaygunClient
// built from the "RaygunSettings" section and reports each unhandled request exception to it,
// then lets the exception go on.
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Mindscape.Raygun4Net.AspNetCore
{
    public static class RaygunExtensions
    {
        public static IServiceCollection AddRaygun(this IServiceCollection services, IConfiguration configuration)
        {
            return services.AddSingleton(new RaygunClient(configuration["RaygunSettings:ApiKey"]));
        }

        public static IApplicationBuilder UseRaygun(this IApplicationBuilder app)
        {
            var client = app.ApplicationServices.GetService<RaygunClient>();
            return app.Use(async (context, next) =>
            {
                try
                {
                    await next();
                }
                catch (Exception exception)
                {
                    client?.Send(exception);
                    throw;
                }
            });
        }
    }
}
