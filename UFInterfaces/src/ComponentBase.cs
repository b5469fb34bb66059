using System;
using UFInterfaces.CoreHostComponents;

namespace UFInterfaces
{
    /// <summary>
    /// Base of a platform component that offers the service T. Once added to a ComponentHost,
    /// the component finds the other components' services through GetService.
    /// </summary>
    public abstract class ComponentBase<T> : IServiceProvider, IHostedComponent
    {
        ComponentHost host;

        ComponentHost IHostedComponent.Host
        {
            get { return host; }
            set { host = value; }
        }

        /// <summary>
        /// The component of the host that offers serviceType, or null when there is none or
        /// the component is not hosted.
        /// </summary>
        public object GetService(Type serviceType)
        {
            return host == null ? null : host.GetService(serviceType);
        }
    }

    /// <summary>
    /// What the host sets on a component it takes in.
    /// </summary>
    internal interface IHostedComponent
    {
        ComponentHost Host { get; set; }
    }
}
