using DevExpress.Xpo;
using DriverCodeBase;

namespace IpDriverCodeBase
{
    /// <summary>The persistent settings of a UDP channel: the local port it listens on.</summary>
    public class UdpChannelSettings : ChannelSettings
    {
        private int localHostPort;

        public UdpChannelSettings(Session session)
            : base(session)
        {
        }

        protected UdpChannelSettings()
        {
        }

        public int LocalHostPort
        {
            get { return localHostPort; }
            set { SetPropertyValue(nameof(LocalHostPort), ref localHostPort, value); }
        }
    }
}
