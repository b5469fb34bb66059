/*
 * Event data holding a dictionary of monitored item view models keyed by node id, with lookups
 * that report whether an id is present and return its view model, or null when absent.
 */
using System.Collections.Generic;
using System;
using Opc.Ua;
namespace OPCUAViewModel
{
    public class MonitoreItemListChangedEventArgs : System.EventArgs 
    {
        private Dictionary<NodeId, MonitoredItemViewModel> _addedItems; 
        public MonitoreItemListChangedEventArgs(Dictionary<NodeId, MonitoredItemViewModel> added)
        {
            // Holds the caller's dictionary by reference, so later changes to it show through
            // these event args.
            _addedItems = added;
        }

        public bool HasMonitoredItem(NodeId nodeId)
        {
            if (_addedItems.ContainsKey(nodeId))
            {
                return true;
            }
            return false;
        }

        public MonitoredItemViewModel GetMonitoredItemViewModel(NodeId nodeId)
        {
            if (_addedItems.ContainsKey(nodeId))
            {
                return _addedItems[nodeId];
            }
            return null;
        }

    }
}
