using System;
using Opc.Ua;

namespace DorsaNex
{
    /// <summary>
    /// The old and new state of one alarm, with what kind of alarm it is, for the server's alarm
    /// counters and beeper (SourceState.OnAlarmStateChanged).
    /// </summary>
    public class AlarmStateChangedArgs : EventArgs
    {
        public NodeId nodeId;
        public AlarmState oldState;
        public AlarmState newState;
        public bool isMessage;
        public bool canPlay;
        public bool canAck;
        public bool canReset;
    }
}
