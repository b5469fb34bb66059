/*
 * Holds one event log record as plain public fields, mixing OPC UA type identifiers with text,
 * timing, sequence and severity values; no logic runs here.
 */
using Opc.Ua;
using System;
namespace AlriRex
{
    /// <summary>
    /// Assignment copies every field, but EventType's NodeId is a reference, so copies share that
    /// instance; a default value leaves strings and EventType null.
    /// </summary>
    public struct UFUAEventLogEntity
    {
        public string EventConnection;
        public TimeSpan MaxAge;
        public Guid EventId;
        public NodeId EventType;
        public string SourceNode;
        public string SourceName;
        public string EventMessage;
        public string EventDetails;
        public string EventState;
        public string EventComment;
        public string UserName;
        public DateTime EventDateTime;
        public TimeSpan DurationTime;
        public ulong EventSequence;
        public ulong EventOccurence;
        public ushort Severity;
    }
}
