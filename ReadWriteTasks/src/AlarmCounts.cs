using Opc.Ua;

namespace ReadWriteTasks
{
    /// <summary>Changes of an alarm source's counters since they were last applied.</summary>
    public class AlarmCounts
    {
        public AlarmCounts(NodeState source, long numShelved, long numEnabled, long numActiveOn, long numActiveOff, long numActiveOnOff, long numNotAck)
        {
            Source = source;
            Add(numShelved, numEnabled, numActiveOn, numActiveOff, numActiveOnOff, numNotAck);
        }

        public NodeState Source { get; }
        public long NumEnabled { get; private set; }
        public long NumShelved { get; private set; }
        public long NumActiveOn { get; private set; }
        public long NumActiveOff { get; private set; }
        public long NumActiveOnOff { get; private set; }
        public long NumNotAck { get; private set; }

        /// <summary>True when the changes cancel out.</summary>
        public bool IsEmpty => NumEnabled == 0 && NumShelved == 0 && NumActiveOn == 0 && NumActiveOff == 0 && NumActiveOnOff == 0 && NumNotAck == 0;

        public void Add(long numShelved, long numEnabled, long numActiveOn, long numActiveOff, long numActiveOnOff, long numNotAck)
        {
            NumEnabled += numEnabled;
            NumShelved += numShelved;
            NumActiveOn += numActiveOn;
            NumActiveOff += numActiveOff;
            NumActiveOnOff += numActiveOnOff;
            NumNotAck += numNotAck;
        }
    }
}
