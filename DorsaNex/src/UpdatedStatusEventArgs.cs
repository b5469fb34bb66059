using System;
using Opc.Ua;

namespace DorsaNex
{
    /// <summary>
    /// A changed alarm condition to write to the event log (SourceState.UpdatedStatusEvent).
    /// </summary>
    public class UpdatedStatusEventArgs : EventArgs
    {
        public NodeId NodeId { get; set; }
        public AlarmConditionState Condition { get; set; }
        public string EventComment { get; set; }
        public string EventUserName { get; set; }
        public ulong Occurence { get; set; }
        public ulong Sequence { get; set; }
        public TimeSpan Duration { get; set; }
        public bool UseTimeStamp { get; set; }
    }
}
