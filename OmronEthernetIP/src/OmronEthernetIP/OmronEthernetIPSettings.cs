using DevExpress.Xpo;
using DriverCodeBase;
using IpDriverCodeBase;

namespace OmronEthernetIP
{
    /// <summary>The driver's settings row (one per project); it owns the channels' settings.</summary>
    public class OmronEthernetIPDriverSettings : DriverSettings
    {
        public OmronEthernetIPDriverSettings(Session session) : base(session)
        {
        }

        protected OmronEthernetIPDriverSettings()
        {
        }
    }

    /// <summary>A TCP connection to one PLC (EtherNet/IP listens on port 44818).</summary>
    public class OmronEthernetIPChannelSettings : TcpChannelSettings
    {
        public OmronEthernetIPChannelSettings(Session session) : base(session)
        {
        }

        protected OmronEthernetIPChannelSettings()
        {
        }
    }

    /// <summary>The PLC on a channel; tags name it in their dynamic settings.</summary>
    public class OmronEthernetIPStationSettings : StationSettings
    {
        public OmronEthernetIPStationSettings(Session session) : base(session)
        {
        }

        protected OmronEthernetIPStationSettings()
        {
        }
    }

    /// <summary>A stored protocol change of a tag (LoadChangeSettings).</summary>
    public class OmronEthernetIPChangeTag : ChangeTag
    {
        public OmronEthernetIPChangeTag(Session session) : base(session)
        {
        }

        protected OmronEthernetIPChangeTag()
        {
        }
    }
}
