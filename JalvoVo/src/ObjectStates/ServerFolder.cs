/*
 * Declares an OPC UA folder node that only passes its parent to FolderState.
 */
namespace ObjectStates {
    using Opc.Ua;

    internal class ServerFolder : FolderState {

        public ServerFolder(NodeState parent) : base(parent) {}
    }
}
