using DevExpress.Xpo;
using DriverCodeBase;
using IpDriverCodeBase;

namespace BACnet
{
    /// <summary>The driver's settings row (one per project); it owns the channels' settings.</summary>
    public class BACnetDriverSettings : DriverSettings
    {
        public BACnetDriverSettings(Session session) : base(session)
        {
        }

        protected BACnetDriverSettings()
        {
        }
    }

    /// <summary>The UDP port (LocalHostPort, BACnet/IP's is 47808) the channel talks to its devices from.</summary>
    public class BACnetChannelSettings : UdpChannelSettings
    {
        public BACnetChannelSettings(Session session) : base(session)
        {
        }

        protected BACnetChannelSettings()
        {
        }
    }

    /// <summary>A BACnet/IP device, reached at DeviceHostName and DevicePort (47808 by default).</summary>
    public class BACnetStationSettings : StationSettings
    {
        private string deviceHostName;
        private int devicePort = 47808;

        public BACnetStationSettings(Session session) : base(session)
        {
        }

        protected BACnetStationSettings()
        {
        }

        public string DeviceHostName
        {
            get { return deviceHostName; }
            set { SetPropertyValue(nameof(DeviceHostName), ref deviceHostName, value); }
        }

        public int DevicePort
        {
            get { return devicePort; }
            set { SetPropertyValue(nameof(DevicePort), ref devicePort, value); }
        }
    }
}
