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
        private readonly Dictionary<string, NodeIdViewModel> nodeIdViewModels;

        /// <summary>Only the view models are kept: the handlers read nothing else.</summary>
        public NodeIdDiscoveredEventArgs(Dictionary<string, NodeId> nodeIds, Dictionary<string, NodeIdViewModel> nodeIdViewModels, bool isSingleLookup)
        {
            this.nodeIdViewModels = nodeIdViewModels;
        }

        public NodeIdViewModel GetNodeIdViewModel(string item)
        {
            return item != null && nodeIdViewModels.TryGetValue(item, out NodeIdViewModel found) ? found : null;
        }
    }
}
