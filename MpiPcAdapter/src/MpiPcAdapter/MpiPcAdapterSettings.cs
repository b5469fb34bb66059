using DevExpress.Xpo;
using DriverCodeBase;
using SerialDriverCodeBase;

namespace MpiPcAdapter
{
    /// <summary>The stored settings of the MPI PC adapter driver: its adapters (channels) and PLCs.</summary>
    public class MpiPcAdapterDriverSettings : DriverSettings
    {
        public MpiPcAdapterDriverSettings(Session session)
            : base(session)
        {
        }
    }

    /// <summary>
    /// An MPI PC adapter on a serial port, and how it joins the MPI network: the PC's own MPI
    /// address, the network's bit rate and highest station address, and whether the PC is the
    /// only master on it.
    /// </summary>
    public class MpiPcAdapterChannelSettings : SerialChannelSettings
    {
        private byte pcMpiID;
        private MpiNetworkBitRates mpiNetworkBitRate = MpiNetworkBitRates.BITRATE_187_5K;
        private bool pcOnlyMaster;
        private byte highestStationAddress = 31;

        public MpiPcAdapterChannelSettings(Session session)
            : base(session)
        {
        }

        public byte PcMpiID
        {
            get { return pcMpiID; }
            set { SetPropertyValue(nameof(PcMpiID), ref pcMpiID, value); }
        }

        public MpiNetworkBitRates MpiNetworkBitRate
        {
            get { return mpiNetworkBitRate; }
            set { SetPropertyValue(nameof(MpiNetworkBitRate), ref mpiNetworkBitRate, value); }
        }

        public bool PcOnlyMaster
        {
            get { return pcOnlyMaster; }
            set { SetPropertyValue(nameof(PcOnlyMaster), ref pcOnlyMaster, value); }
        }

        public byte HighestStationAddress
        {
            get { return highestStationAddress; }
            set { SetPropertyValue(nameof(HighestStationAddress), ref highestStationAddress, value); }
        }
    }

    /// <summary>A PLC on the MPI network, by its MPI address.</summary>
    public class MpiPcAdapterStationSettings : StationSettings
    {
        private byte deviceID = 2;

        public MpiPcAdapterStationSettings(Session session)
            : base(session)
        {
        }

        public byte DeviceID
        {
            get { return deviceID; }
            set { SetPropertyValue(nameof(DeviceID), ref deviceID, value); }
        }
    }

    /// <summary>A stored protocol change of an MPI tag (LoadChangeSettings).</summary>
    public class MpiPcAdapterChangeTag : ChangeTag
    {
        public MpiPcAdapterChangeTag(Session session)
            : base(session)
        {
        }
    }
}
