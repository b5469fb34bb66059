using DevExpress.Xpo;
using DriverCodeBase;

namespace IpDriverCodeBase
{
    /// <summary>The persistent settings of a TCP channel: the device's host and port.</summary>
    public class TcpChannelSettings : ChannelSettings
    {
        private string ipAddress;
        private int port;

        public TcpChannelSettings(Session session)
            : base(session)
        {
        }

        protected TcpChannelSettings()
        {
        }

        public string IPAddress
        {
            get { return ipAddress; }
            set { SetPropertyValue(nameof(IPAddress), ref ipAddress, value); }
        }

        public int Port
        {
            get { return port; }
            set { SetPropertyValue(nameof(Port), ref port, value); }
        }
    }
}
