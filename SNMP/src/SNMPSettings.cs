using DevExpress.Xpo;
using DriverCodeBase;
using IpDriverCodeBase;

namespace SNMP
{
    /// <summary>The driver's settings row (one per project); it owns the channels' settings.</summary>
    public class SNMPDriverSettings : DriverSettings
    {
        public SNMPDriverSettings(Session session) : base(session)
        {
        }

        protected SNMPDriverSettings()
        {
        }
    }

    /// <summary>
    /// A channel that polls one SNMP agent (IPAddress, Port, usually 161) from a local UDP port
    /// (LocalHostPort, 0 for any), with the agent's community and SNMP version. A channel with
    /// plain UdpChannelSettings listens for traps and informs on its LocalHostPort instead.
    /// </summary>
    public class SNMPChannelSettings : UdpChannelSettings
    {
        private string ipAddress;
        private int port;
        private string community;
        private SNMPVERSION version;

        public SNMPChannelSettings(Session session) : base(session)
        {
        }

        protected SNMPChannelSettings()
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

        public string Community
        {
            get { return community; }
            set { SetPropertyValue(nameof(Community), ref community, value); }
        }

        public SNMPVERSION Version
        {
            get { return version; }
            set { SetPropertyValue(nameof(Version), ref version, value); }
        }
    }
}
