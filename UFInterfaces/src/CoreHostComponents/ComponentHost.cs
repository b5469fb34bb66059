using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace UFInterfaces.CoreHostComponents
{
    /// <summary>
    /// Holds the platform components and answers their service requests. Internal components
    /// (the ones others depend on) are searched first. A component added is hosted, then
    /// initialized, so it may use the services of the components added before it.
    /// </summary>
    public class ComponentHost : IServiceProvider
    {
        public ComponentHost()
        {
            InternalComponents = new HostedComponents(this);
            Components = new HostedComponents(this);
        }

        public Collection<IUFInterfaceBase> InternalComponents { get; }

        public Collection<IUFInterfaceBase> Components { get; }

        /// <summary>
        /// The first component, internal ones first, that is a serviceType; the host itself when
        /// it is one. Null when nothing is.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (serviceType == null)
                throw new ArgumentNullException(nameof(serviceType));
            if (serviceType.IsInstanceOfType(this))
                return this;
            return InternalComponents.Concat(Components).FirstOrDefault(c => serviceType.IsInstanceOfType(c));
        }

        sealed class HostedComponents : Collection<IUFInterfaceBase>
        {
            readonly ComponentHost host;

            internal HostedComponents(ComponentHost host)
            {
                this.host = host;
            }

            protected override void InsertItem(int index, IUFInterfaceBase item)
            {
                if (item == null)
                    throw new ArgumentNullException(nameof(item));
                base.InsertItem(index, item);
                if (item is IHostedComponent hosted)
                    hosted.Host = host;
                item.Initialize();
            }

        }
    }
}
