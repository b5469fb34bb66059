using System.Collections.Generic;
using DriverCodeBase;

namespace BACnet
{
    /// <summary>A BACnet/IP device: one job per tag, on the property its settings name.</summary>
    public class BACnetStation : Station
    {
        public BACnetStation(CommunicationDriver driver, BACnetStationSettings settings) : base(driver, settings)
        {
            DeviceSettings = settings;
        }

        public BACnetStationSettings DeviceSettings { get; private set; }

        public override CommJob CreateJob(Tag tag)
        {
            return new BACnetCommJob(this, tag);
        }

        /// <summary>A property's value goes to its tags through BACnetProtocol.ParseData.</summary>
        public override bool ParseReceivedToArguments(byte[] data, CommJob job, ref List<object> arguments)
        {
            var bacnetJob = (BACnetCommJob)job;
            return BACnetProtocol.ParseData(data, ref bacnetJob, ref arguments);
        }
    }
}
