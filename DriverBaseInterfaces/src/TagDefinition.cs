using System;
using System.Collections.Generic;
using Opc.Ua;
using UFUAModel;

namespace DriverBaseInterfaces
{
    /// <summary>A tag as a driver receives it: its node, type, address and sampling.</summary>
    public class TagDefinition
    {
        public NodeId NodeId { get; set; }
        public string Name { get; set; }
        public NodeId DataType { get; set; }
        public uint ArrayDimension { get; set; }
        public object InitialValue { get; set; }
        public string DynamicSettings { get; set; }
        public string Address { get; set; }
        public string SymbolName { get; set; }
        public bool GenericAddressing { get; set; }
        public int MemberOrder { get; set; }
        /// <summary>Sampling interval the clients ask for, in milliseconds.</summary>
        public double SamplingInterval { get; set; }
        public MonitoredItemParameter MonitoredItemParameter { get; set; }
    }

    /// <summary>How a driver samples a dynamic tag.</summary>
    public class MonitoredItemParameter
    {
        public int SamplingInterval { get; set; }
        public bool AnalogCorrectActive { get; set; }
        public double AnalogCorrectRangeVariation { get; set; }
        public double AnalogCorrectPercentVariation { get; set; }
        public int TrackingFlag { get; set; }
        public bool ForceImmediate { get; set; }
    }

    /// <summary>A diagnostic variable a driver publishes for itself, a channel or a station.</summary>
    public class StatisicTag
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public DataType DataType { get; set; }
    }

    /// <summary>New values of one node from a driver.</summary>
    public class ChangedTagArgs : EventArgs
    {
        public ChangedTagArgs() { DataValues = new List<DataValue>(); }

        /// <summary>A copy, so the driver may reuse the one it raised.</summary>
        public ChangedTagArgs(ChangedTagArgs other)
        {
            NodeId = other.NodeId;
            DataValues = new List<DataValue>(other.DataValues);
            AllowNullValues = other.AllowNullValues;
            driverName = other.driverName;
        }

        public NodeId NodeId { get; set; }
        /// <summary>Whether a null value is applied to the node (else it is dropped).</summary>
        public bool AllowNullValues { get; set; }
        /// <summary>The driver the values come from; they are not echoed back to it.</summary>
        public string driverName;
        public List<DataValue> DataValues { get; set; }
    }

    /// <summary>An event a driver reports to the server's system event log.</summary>
    public class SystemEventArgs : EventArgs
    {
        public NodeId sourceNode;
        public string sourceName;
        public string EventName;
        public EventSeverity severity;
        public DateTime time;
        public NodeId eventtype;
        public string details;
        public string comment;
        public string state;
        public string username;
    }

    /// <summary>An audit event a driver reports (e.g. a write it performed).</summary>
    public class AuditEventArgs : EventArgs
    {
        public NodeId sourceNode;
        public string sourceName;
        public string EventName;
        public EventSeverity severity;
        public DateTime time;
        public bool status;
    }

    public class ComunicationStateArgs : EventArgs
    {
        public ComunicationState OldState { get; set; }
        public ComunicationState NewState { get; set; }
    }

    /// <summary>A driver's question for the member tags of an object node; the server fills listTags.</summary>
    public class TagPrototypeArgs : EventArgs
    {
        public string driverName;
        public NodeId sourceNode;
        public List<TagDefinition> listTags;
    }
}
