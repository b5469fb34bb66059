using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.DependencyInjection;
using DevExpress.AspNetCore.Internal;
using DevExpress.AspNetCore.Reporting.Native;

namespace DevExpress.AspNetCore.Internal {
    /// <summary>
    /// A control module that adds its services to the application's collection.
    /// </summary>
    public interface IServiceRegistrator {
        void Register(IServiceCollection services);
    }

    /// <summary>
    /// A control module that sets itself up once the application's services are built.
    /// </summary>
    public interface IApplicationConfigurator {
        void Configure(IApplicationBuilder applicationBuilder);
    }
}

namespace DevExpress.AspNetCore {
    /// <summary>
    /// What a view's Html.DevExpress() returns: the factory the control builders hang on.
    /// </summary>
    public class BuilderFactory {
        public BuilderFactory(IHtmlHelper htmlHelper) {
            HtmlHelper = htmlHelper;
        }
        public IHtmlHelper HtmlHelper { get; }
    }

    public static class HtmlHelperExtensions {
        public static BuilderFactory DevExpress(this IHtmlHelper htmlHelper) {
            return new BuilderFactory(htmlHelper);
        }
    }

    /// <summary>
    /// AddDevExpressControls registers the services of each DevExpress control module (here the
    /// reporting one); UseDevExpressControls then lets each module configure itself on the built
    /// application.
    /// </summary>
    public static class MvcServiceCollectionExtensions {
        static readonly List<object> modules = new List<object> { new ReportingConfigurator() };

        public static IServiceCollection AddDevExpressControls(this IServiceCollection services) {
            foreach(var registrator in modules.OfType<IServiceRegistrator>())
                registrator.Register(services);
            return services;
        }

        public static IApplicationBuilder UseDevExpressControls(this IApplicationBuilder app) {
            foreach(var configurator in modules.OfType<IApplicationConfigurator>())
                configurator.Configure(app);
            return app;
        }
    }
}
