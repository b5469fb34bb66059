using DriverCodeBase;
using MpiPcAdapter;

namespace Connection
{
    /// <summary>
    /// A PLC on the MPI network (the driver's station) and the connection the channel opens to it
    /// through the adapter: the PLC's MPI address (DeviceID) and the handles of both ends.
    /// </summary>
    public class ConnectionInfo : Station
    {
        public ConnectionInfo(CommunicationDriver driver, MpiPcAdapterStationSettings settings)
            : base(driver, settings)
        {
            DeviceID = settings.DeviceID;
        }

        public byte DeviceID { get; set; }

        public bool ConnEstablished { get; set; }

        public byte LocalHandle { get; set; }

        public byte RemoteHandle { get; set; }

        /// <summary>Reference of the last S7 request on the connection.</summary>
        public int SeqNumber { get; set; }

        public override CommJob CreateJob(Tag tag)
        {
            return new MpiPcAdapterCommJob(this, (MpiPcAdapterTag)tag);
        }
    }
}
