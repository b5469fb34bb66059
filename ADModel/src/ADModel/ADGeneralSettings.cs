using DevExpress.Xpo;
using UFUAModel;

namespace ADModel
{
    /// <summary>
    /// The settings of the alarm dispatcher service (one row): its application name, the
    /// plug-ins that deliver notifications and the addresses it is reached at.
    /// </summary>
    public class ADGeneralSettings : ConfigurationBase
    {
        public ADGeneralSettings(Session session) : base(session) { }

        [Association("ADGeneralSettings-ADPlugins"), Aggregated]
        public XPCollection<ADPlugin> ADPlugins => GetCollection<ADPlugin>(nameof(ADPlugins));

        [Association("ADGeneralSettings-BaseAddresses"), Aggregated]
        public XPCollection<ADBaseAddress> BaseAddresses => GetCollection<ADBaseAddress>(nameof(BaseAddresses));

        /// <summary>The port a new address of the transport gets.</summary>
        public int GetDefaultPort(string transport)
        {
            switch (transport)
            {
                case "net.tcp": return 808;
                case "http": return 80;
                case "https": return 443;
                default: return 0;
            }
        }
    }

    /// <summary>
    /// An address of the alarm dispatcher service: its transport, server and port.
    /// </summary>
    public class ADBaseAddress : AddressBase
    {
        public ADBaseAddress(Session session) : base(session) { }

        public string Server { get => GetPropertyValue<string>(nameof(Server)); set => SetPropertyValue(nameof(Server), value); }

        public int? Port { get => GetPropertyValue<int?>(nameof(Port)); set => SetPropertyValue(nameof(Port), value); }

        [Association("ADGeneralSettings-BaseAddresses")]
        public ADGeneralSettings Settings { get => GetPropertyValue<ADGeneralSettings>(nameof(Settings)); set => SetPropertyValue(nameof(Settings), value); }
    }

    /// <summary>
    /// A plug-in of the dispatcher: the assembly (beside the service) that delivers notifications.
    /// Notifications name it by PluginID (its NodeId) and PluginName.
    /// </summary>
    public class ADPlugin : UFUABaseObject
    {
        public ADPlugin(Session session) : base(session) { }

        public string AssemblyName { get => GetPropertyValue<string>(nameof(AssemblyName)); set => SetPropertyValue(nameof(AssemblyName), value); }

        public string Description { get => GetPropertyValue<string>(nameof(Description)); set => SetPropertyValue(nameof(Description), value); }

        [Association("ADGeneralSettings-ADPlugins")]
        public ADGeneralSettings Settings { get => GetPropertyValue<ADGeneralSettings>(nameof(Settings)); set => SetPropertyValue(nameof(Settings), value); }
    }
}
