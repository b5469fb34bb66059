using DriverCodeBase;

namespace MelsecFX
{
    /// <summary>An FX PLC on a channel: one job per tag.</summary>
    public class MelsecFXStation : Station
    {
        public MelsecFXStation(CommunicationDriver driver, MelsecFXStationSettings settings)
            : base(driver, settings)
        {
        }
    }
}
