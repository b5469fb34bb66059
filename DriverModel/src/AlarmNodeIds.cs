using System.Collections.Generic;
using System.Linq;
using Opc.Ua;

namespace DriverModel
{
    /// <summary>The tags of an alarm area that receive its alarm and message counters.</summary>
    public class AlarmNodeIds
    {
        public AlarmNodeIds(string areaName)
        {
            AreaName = areaName;
        }

        public string AreaName { get; }
        public NodeId AlarmsNumEnabledStateNodeId { get; set; }
        public NodeId AlarmsNumActiveOnStateNodeId { get; set; }
        public NodeId AlarmsNumActiveOffStateNodeId { get; set; }
        public NodeId AlarmsNumActiveOnOffStateNodeId { get; set; }
        public NodeId AlarmsNumNotAckStateNodeId { get; set; }
        public NodeId AlarmsNumShelvedStateNodeId { get; set; }
        public NodeId MessagesNumActiveOnStateNodeId { get; set; }
        public NodeId MessagesNumEnabledStateNodeId { get; set; }
        public NodeId MessagesNumShelvedStateNodeId { get; set; }

        /// <summary>The counter tags that are set: the tags the server calculates for the area.</summary>
        public List<NodeId> getReferencedCalculatedTags()
        {
            return new[]
            {
                AlarmsNumEnabledStateNodeId, AlarmsNumActiveOnStateNodeId, AlarmsNumActiveOffStateNodeId,
                AlarmsNumActiveOnOffStateNodeId, AlarmsNumNotAckStateNodeId, AlarmsNumShelvedStateNodeId,
                MessagesNumActiveOnStateNodeId, MessagesNumEnabledStateNodeId, MessagesNumShelvedStateNodeId,
            }.Where(id => !NodeId.IsNull(id)).Distinct().ToList();
        }
    }
}
