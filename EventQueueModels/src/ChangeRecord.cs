using System;
using DriverBaseInterfaces;
using Opc.Ua;

namespace EventQueueModels
{
    /// <summary>
    /// A change in how clients watch a node that a driver serves: its sampling interval and
    /// whether any monitored item is left (BoolOpen). The server queues these and hands them to
    /// each driver in one batch.
    /// </summary>
    public class ChangeRecord
    {
        public ICommunicationDriver Driver { get; set; }
        public NodeId NodeId { get; set; }
        public double SamplingInterval { get; set; }
        public bool BoolOpen { get; set; }
        public DateTime LastUpdateTime { get; set; }
    }
}
