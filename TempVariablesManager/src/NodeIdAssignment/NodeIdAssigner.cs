/*
 * Gives folders, their subfolders and variables a fresh random Guid when their node id is already
 * stored in the session. The stored ids load once, on first access to Guids, from variables,
 * folders or both, as the scope flags select, and are then reused. New ids are not added to that
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NodeIdAssignment
{
    internal class NodeIdAssigner
    {
        private readonly DevExpress.Xpo.Session session;
        private readonly Scopes.AssignmentScope scope;

        private List<Guid> guids;

        public NodeIdAssigner(DevExpress.Xpo.Session session, Scopes.AssignmentScope scope)
        {
            this.session = session;
            this.scope = scope;
        }

        public bool ContainsNodeId(Guid nodeId)
        {
            return Guids.Contains(nodeId);
        }

        public void AssignFolderNodeIds(TempVariablesModel.Folder folder)
        {
            // Only this folder's own id is checked here; the recursion below handles nested
            // folders and their variables.
            if (Guids.Contains(folder.NodeId))
                folder.NodeId = Guid.NewGuid();

            foreach (var subFolder in folder.Folders)
                AssignFolderNodeIds(subFolder);

            foreach (var variable in folder.Variables)
                AssignVariableNodeId(variable);
        }

        public void AssignVariableNodeId(TempVariablesModel.Variable variable)
        {
            if (!Guids.Contains(variable.NodeId))
                return;
            variable.NodeId = Guid.NewGuid();
        }

        public List<Guid> Guids
        {
            get
            {
                // The cached list does not reflect later changes to the session's data.
                if (guids != null) return guids;
                guids = new List<Guid>();
                // Each flag is tested on its own, so a scope holding both loads both id sets into
                // one list.
                if ((scope & Scopes.AssignmentScope.Variable) == Scopes.AssignmentScope.Variable)
                    guids.AddRange(new DevExpress.Xpo.XPQuery<TempVariablesModel.Variable>(session, true).AsParallel().Select(variable => variable.NodeId).ToList());
                if ((scope & Scopes.AssignmentScope.Folder) == Scopes.AssignmentScope.Folder)
                    guids.AddRange(new DevExpress.Xpo.XPQuery<TempVariablesModel.Folder>(session, true).AsParallel().Select(folder => folder.NodeId).ToList());
                return guids;
            }
        }
    }
}
