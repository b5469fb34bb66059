using DevExpress.Xpo;
using DriverCodeBase;
using SerialDriverCodeBase;

namespace MelsecFX
{
    /// <summary>
    /// The stored settings of the MELSEC FX driver: its channels (serial ports) and their stations.
    /// </summary>
    public class MelsecFXDriverSettings : DriverSettings
    {
        public MelsecFXDriverSettings(Session session)
            : base(session)
        {
        }
    }

    /// <summary>
    /// A serial port to FX PLCs. The programming port runs at 9600 baud, 7 data bits, even parity,
    /// 1 stop bit; the port settings are the serial base's.
    /// </summary>
    public class MelsecFXChannelSettings : SerialChannelSettings
    {
        public MelsecFXChannelSettings(Session session)
            : base(session)
        {
        }
    }

    /// <summary>An FX PLC on a channel; tags name it in their dynamic settings.</summary>
    public class MelsecFXStationSettings : StationSettings
    {
        public MelsecFXStationSettings(Session session)
            : base(session)
        {
        }
    }

    /// <summary>A stored protocol change of a MELSEC FX tag (LoadChangeSettings).</summary>
    public class MelsecFXChangeTag : ChangeTag
    {
        public MelsecFXChangeTag(Session session)
            : base(session)
        {
        }
    }
}
