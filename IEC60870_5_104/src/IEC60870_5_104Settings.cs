using DevExpress.Xpo;
using DriverCodeBase;
using IpDriverCodeBase;

namespace IEC60870_5_104
{
    /// <summary>The driver's settings row (one per project); it owns the channels' settings.</summary>
    public class IEC60870_5_104DriverSettings : DriverSettings
    {
        public IEC60870_5_104DriverSettings(Session session) : base(session)
        {
        }

        protected IEC60870_5_104DriverSettings()
        {
        }
    }

    /// <summary>The TCP connection to one outstation (IEC 60870-5-104 listens on port 2404).</summary>
    public class IEC60870_5_104ChannelSettings : TcpChannelSettings
    {
        public const int DefaultPort = 2404;

        public IEC60870_5_104ChannelSettings(Session session) : base(session)
        {
            Port = DefaultPort;
        }

        protected IEC60870_5_104ChannelSettings()
        {
        }
    }

    /// <summary>A station of the outstation, known by the common address of its ASDUs.</summary>
    public class IEC60870_5_104StationSettings : StationSettings
    {
        private ushort commonAddress = 1;

        public IEC60870_5_104StationSettings(Session session) : base(session)
        {
        }

        protected IEC60870_5_104StationSettings()
        {
        }

        public ushort CommonAddress
        {
            get { return commonAddress; }
            set { SetPropertyValue(nameof(CommonAddress), ref commonAddress, value); }
        }
    }

    /// <summary>A stored protocol change of a tag (LoadChangeSettings).</summary>
    public class IEC60870_5_104ChangeTag : ChangeTag
    {
        public IEC60870_5_104ChangeTag(Session session) : base(session)
        {
        }

        protected IEC60870_5_104ChangeTag()
        {
        }
    }
}
