using DevExpress.Xpo;
using DriverCodeBase;
using IpDriverCodeBase;

namespace GESRTP2
{
    /// <summary>The driver's settings row (one per project); it owns the channels' settings.</summary>
    public class GESRTP2DriverSettings : DriverSettings
    {
        public GESRTP2DriverSettings(Session session) : base(session)
        {
        }

        protected GESRTP2DriverSettings()
        {
        }
    }

    /// <summary>A TCP connection to one PLC (SRTP listens on port 18245).</summary>
    public class GESRTP2ChannelSettings : TcpChannelSettings
    {
        public GESRTP2ChannelSettings(Session session) : base(session)
        {
        }

        protected GESRTP2ChannelSettings()
        {
        }
    }

    /// <summary>The PLC on a channel; tags name it in their dynamic settings.</summary>
    public class GESRTP2StationSettings : StationSettings
    {
        public GESRTP2StationSettings(Session session) : base(session)
        {
        }

        protected GESRTP2StationSettings()
        {
        }
    }

    /// <summary>The stored area and start address of a communication job.</summary>
    public class GESRTP2CommJobSettings : CommJobSettings
    {
        private AreaTypes areaType;
        private ushort startAddress;

        public GESRTP2CommJobSettings(Session session) : base(session)
        {
        }

        public GESRTP2CommJobSettings(Session session, GESRTP2CommJob job) : base(session, job)
        {
            areaType = job.AreaType;
            startAddress = job.StartAddress;
        }

        protected GESRTP2CommJobSettings()
        {
        }

        public AreaTypes AreaType
        {
            get { return areaType; }
            set { SetPropertyValue(nameof(AreaType), ref areaType, value); }
        }

        public ushort StartAddress
        {
            get { return startAddress; }
            set { SetPropertyValue(nameof(StartAddress), ref startAddress, value); }
        }
    }

    /// <summary>A stored protocol change of a tag (LoadChangeSettings).</summary>
    public class GESRTP2ChangeTag : ChangeTag
    {
        public GESRTP2ChangeTag(Session session) : base(session)
        {
        }

        protected GESRTP2ChangeTag()
        {
        }
    }
}
