using System;
using System.Collections.Generic;
using Opc.Ua;

namespace OPCUAViewModel
{
    /// <summary>
    /// Items whose nodes a connection has just found, with the node view models made for them.
    /// </summary>
    public class NodeIdDiscoveredEventArgs : EventArgs
    {
        private readonly Dictionary<string, NodeId> nodeIds;
        private readonly Dictionary<string, NodeIdViewModel> nodeIdViewModels;

        public NodeIdDiscoveredEventArgs(Dictionary<string, NodeId> nodeIds, Dictionary<string, NodeIdViewModel> nodeIdViewModels, bool isSingleLookup)
        {
            this.nodeIds = nodeIds;
            this.nodeIdViewModels = nodeIdViewModels;
            IsSingleLookup = isSingleLookup;
        }

        /// <summary>True when one item was looked up by itself rather than in a batch.</summary>
        public bool IsSingleLookup { get; }

        public NodeIdViewModel GetNodeIdViewModel(string item)
        {
            return item != null && nodeIdViewModels.TryGetValue(item, out NodeIdViewModel found) ? found : null;
        }
    }
}
