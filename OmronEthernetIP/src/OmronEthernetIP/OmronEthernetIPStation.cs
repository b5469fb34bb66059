using DriverCodeBase;

namespace OmronEthernetIP
{
    /// <summary>The PLC on a channel: one job per tag, reading or writing its variable.</summary>
    public class OmronEthernetIPStation : Station
    {
        public OmronEthernetIPStation(CommunicationDriver driver, OmronEthernetIPStationSettings settings) : base(driver, settings)
        {
        }
    }
}
