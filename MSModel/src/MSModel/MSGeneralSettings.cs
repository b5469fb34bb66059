using System;
using DevExpress.Xpo;
using UFUAModel;

namespace MSModel
{
    /// <summary>
    /// The settings of the scheduler service (one row): its application name and the addresses
    /// it is reached at.
    /// </summary>
    public class MSGeneralSettings : ConfigurationBase
    {
        public MSGeneralSettings(Session session) : base(session) { }

        [Association("MSGeneralSettings-BaseAddresses"), Aggregated]
        public XPCollection<MSBaseAddress> BaseAddresses => GetCollection<MSBaseAddress>(nameof(BaseAddresses));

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
    /// An address of the scheduler service: its transport, server and port.
    /// </summary>
    public class MSBaseAddress : AddressBase
    {
        public MSBaseAddress(Session session) : base(session) { }

        public string Server { get => GetPropertyValue<string>(nameof(Server)); set => SetPropertyValue(nameof(Server), value); }

        public int? Port { get => GetPropertyValue<int?>(nameof(Port)); set => SetPropertyValue(nameof(Port), value); }

        [Association("MSGeneralSettings-BaseAddresses")]
        public MSGeneralSettings Settings { get => GetPropertyValue<MSGeneralSettings>(nameof(Settings)); set => SetPropertyValue(nameof(Settings), value); }
    }
}
