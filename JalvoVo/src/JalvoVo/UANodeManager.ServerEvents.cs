/*
 * Routes server-side notifications for the node manager and decides which nodes belong to a browse
 * view. Driver communication changes set the server state, and server state changes are raised as
 * system events. Audit and system event arguments are passed on to the reporting methods
 * unchanged. Session identity changes become audit-session entries in the event logger. Node
 * lookups go through a locked id-to-state map that retries with rewritten string ids, and view
 * checks recurse down through child nodes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using UFUAModel;
using DriverBaseInterfaces;
using Opc.Ua;
using Opc.Ua.Server;
using AlriRex;
using Utilities;
using System.Linq;
using UFInterfaces;

namespace JalvoVo
{
    /// <summary>
    /// A node manager for a server that exposes several types of objects.
    /// </summary>
    public partial class UANodeManager : CustomNodeManager2
    {
        /// <summary>
        /// Looks up a node.
        /// </summary>
        /// <param name="nodeId">The node id.</param>
        /// <returns>The node. Null if the node id does not exist.</returns>
        private NodeState FindNodeState(NodeId nodeId)
        {

            // Tries the id as given, then, for string ids only, up to two rewritten forms. Returns
            // null when none of them is in the map.
            NodeState ret = null;
            // The lock is on the dictionary itself, so this is only consistent with writers that
            // lock the same object.
            lock (mapNodeIdToNodeState)
            {
                NodeId actnode = nodeId;
                if (!mapNodeIdToNodeState.ContainsKey(actnode))
                {
                    if (nodeId.IdType == IdType.String)
                    {
                        string nodestr = nodeId.ToString();
                        // Cuts the text at the first "_id". For example, "ns=2;s=Pump1_id7"
                        // becomes "ns=2;s=Pump1".
                        int n = nodestr.IndexOf("_id");
                        if (n != -1)
                        {
                            nodestr = nodestr.Substring(0, n);
                            actnode = new NodeId(nodestr);
                        }
                        if (!mapNodeIdToNodeState.ContainsKey(actnode))
                        {
                            // Works on the possibly cut string, so both rewrites can apply
                            // together before the final lookup.
                            nodestr = nodestr.Replace("ns=2;o=", "ns=2;s=");
                            actnode = new NodeId(nodestr);
                        }
                    }
                }
                if (mapNodeIdToNodeState.ContainsKey(actnode))
                {
                    ret = mapNodeIdToNodeState[actnode];
                }
            }
            return ret;
        }
        private void OnTagChanged(object sender, ChangedTagArgs e)
        {
                
        }
        protected void UANodeManager_AudiEvent(object sender, AuditEventArgs e)
        {
            // Each audit argument is forwarded as is, with no filtering or changes.
            ReportAuditEvent(e.sourceNode, e.sourceName, e.EventName, e.severity, e.time, e.status, true);
        }
        protected void UANodeManager_SystemEvent(object sender, SystemEventArgs e)
        {
          
            // Copies the detail fields of the event into a SystemEvent payload so
            // RaiseSystemEvents gets them with the source and severity.
            SystemEvent evnt = new SystemEvent
            {
                evtype = e.eventtype,
                details = e.details,
                comment = e.comment,
                state = e.state,
                username = e.username
            };
            RaiseSystemEvents(e.sourceNode, e.sourceName, e.EventName, e.severity, e.time, evnt, true);
        }
        protected void UANodeManager_StateChanged(object sender, ComunicationStateArgs e)
        {
            // A driver entering Running sets Running. Any other transition sets Running if
            // some driver still reports Running, and CommunicationFault if none does.
            if (e.NewState == ComunicationState.Running)
                server.UpdateServerState(ServerState.Running);
            else
            {
               // Finds any driver still in Running. FirstOrDefault returns null when no driver is
               // running, and also when the driver collection is empty.
               ICommunicationDriver2 drv=server.CommDrivers.Values.AsParallel().Where(m => m.State == ComunicationState.Running).Select(n=>(ICommunicationDriver2)n).FirstOrDefault();
                if (drv == null)
                    server.UpdateServerState(ServerState.CommunicationFault);
                else
                    server.UpdateServerState(ServerState.Running);
            }
        }
        private void OnServerStateChanged(object sender, ServerStateChangedEventArgs e)
        {
            string message = string.Format(Properties.Resources.ServerStateChangeEventLog,
                              e.OldState, e.NewState);
            // Raised with no source node and no payload. On the OPC UA 1-1000 scale,
            // CommunicationFault and Failed get the high severity 900, and every other state gets
            // 100.
            RaiseSystemEvents(null, e.ServerName, message,
                       (e.NewState == ServerState.CommunicationFault || e.NewState == ServerState.Failed) ?

                          (EventSeverity)900 :
                          (EventSeverity)100, DateTime.UtcNow, null, true);
        }
        private void OnSessionStateChanged(object sender, SessionStateEventArgs e)
        {
            // While events are suspended, session changes are dropped without being logged.
            if (eventsSuspended) return;
            string anonymousUser = UserTokenType.Anonymous.ToString();
            // No change of identity means nothing to log. String == compares values, and two nulls
            // also count as equal.
            if ((e.OldUserNameIndentity == e.NewUserNameIndentity))
            {
                return;
            }
            // Going from no identity or anonymous to anonymous is not logged. Anonymous is matched
            // by the enum name text.
            if ((e.OldUserNameIndentity == null) || (e.OldUserNameIndentity == anonymousUser))
            {
                if (e.NewUserNameIndentity == anonymousUser)
                {
                    return;
                }
            }
            // The logger is created on demand. If it still cannot be obtained, the entry is
            // dropped.
            InitEventLogger();
            if (eventLogger == null)
            {
                return;
            }
            UFUAEventLogEntity entry = new UFUAEventLogEntity();
            entry.EventId = Guid.NewGuid();
            entry.EventConnection = server.UFUAConfiguration.EventDefaultConnection;
            entry.MaxAge = server.UFUAConfiguration.EventMaxAge;

            if (e.SessionState == SessionEventReason.Impersonating)
            {
                // A null old identity passes this test too, so null to named is logged as a change
                // with an empty old name.
                if ((e.OldUserNameIndentity != anonymousUser) && (e.NewUserNameIndentity != anonymousUser))
                {
                    entry.EventMessage = string.Format(Properties.Resources.EventLogSessionChangedMessage, e.OldUserNameIndentity, e.NewUserNameIndentity);
                    entry.EventState = Properties.Resources.EventLogSessionActivatedState;
                    entry.UserName = e.NewUserNameIndentity;
                }
                else if (e.OldUserNameIndentity != anonymousUser)
                {
                    entry.EventMessage = string.Format(Properties.Resources.EventLogSessionClosedMessage, e.OldUserNameIndentity);
                    entry.EventState = Properties.Resources.EventLogSessionClosedState;
                    entry.UserName = e.OldUserNameIndentity;
                }
                else
                {
                    entry.EventMessage = string.Format(Properties.Resources.EventLogSessionActivatedMessage, e.NewUserNameIndentity);
                    entry.EventState = Properties.Resources.EventLogSessionActivatedState;
                    entry.UserName = e.NewUserNameIndentity;
                }
            }
            else if (e.SessionState == SessionEventReason.Closing)
            {
                // For Closing, the old identity is logged whatever the new one is.
                entry.EventMessage = string.Format(Properties.Resources.EventLogSessionClosedMessage, e.OldUserNameIndentity);
                entry.EventState = Properties.Resources.EventLogSessionClosedState;
                entry.UserName = e.OldUserNameIndentity;
            }
            else
            {
                // Any other reason is logged as a change from the old identity to the new one.
                entry.EventMessage = string.Format(Properties.Resources.EventLogSessionChangedMessage, e.OldUserNameIndentity, e.NewUserNameIndentity);
                entry.EventState = Properties.Resources.EventLogSessionActivatedState;
                entry.UserName = e.NewUserNameIndentity;
            }

            // These fields are the same for every branch. Occurrence, sequence and severity are
            // always zero for session entries.
            entry.EventType = ObjectTypeIds.AuditSessionEventType;
            entry.SourceNode = e.ClientIdentity;
            entry.SourceName = e.ClientName;
            entry.EventDateTime = DateTime.UtcNow;
            entry.EventDetails = string.Format(Properties.Resources.EventLogSessionIdentity, e.SessionIdentity, e.SessionName);
            entry.EventComment = null;
            entry.EventOccurence = 0;
            entry.EventSequence = 0;
            entry.Severity = 0;
            eventLogger.AddLogEntity(entry);
        }

        protected override bool IsNodeInView(ServerSystemContext context, ContinuationPoint continuationPoint, NodeState node)
        {
            // if no view is specified then return the root folder.
            if (continuationPoint.View == null)
            {
                // With no view, every node is in view.
                return true;
            }

            bool isRelevant = false;

            lock (Lock)
            {
                // An unknown view id also leaves every node visible, so browsing is not filtered.
                if (!componentsByNode.ContainsKey(continuationPoint.View.ViewId))
                {
                    return true;
                }

                // the root folder is in view if referenced directly.
                if (node == alarmsRootFolder)
                {
                    return true;
                }
                // The tags, drivers and diagnostics root folders are always in view, like the
                // alarms root folder.
                if (node == baseFolderTags)
                {
                    return true;
                }
                if (node == driversRootFolder)
                {
                    return true;
                }

                if (node == diagnosticsRootFolder)
                {
                    return true;
                }

                // check if one of the nodes in the view directly references the node.
                if (componentsByNode[continuationPoint.View.ViewId].Contains(node.NodeId))
                {
                    // This holds when the node id was recorded among the view's components.
                    return true;
                }

                // Otherwise the node counts as in view if any child, or any deeper descendant, is
                // in view. The recursion uses SystemContext rather than the given context, and it
                // takes Lock again, which is allowed because Monitor locks can be re-entered.
                List<BaseInstanceState> children = new List<BaseInstanceState>();
                node.GetChildren(SystemContext, children);

                foreach (BaseInstanceState child in children)
                {
                    if (IsNodeInView(SystemContext, continuationPoint, child))
                    {
                        isRelevant = true;
                        break;
                    }
                }
            }

            return isRelevant;
        }
        protected override bool IsReferenceInView(
              ServerSystemContext context,
              ContinuationPoint continuationPoint,
              IReference reference)
        {
            // if no view is specified then return the root folder.
            if (continuationPoint.View == null)
            {
                return true;
            }

            // true of the reference points to absolute node id. Meaning it is on a different node manager and we presume it is in view.
            if (reference.TargetId.IsAbsolute)
            {
                // This stops before any local lookup, so targets in other node managers are never
                // filtered.
                return true;
            }

            // look up local target.
            NodeState target = FindPredefinedNode((NodeId)reference.TargetId, typeof(NodeState));

            if (target == null)
            {
                // A target that is not among the predefined nodes is treated as in view.
                return true;
            }

            // A local target is in view exactly when IsNodeInView accepts it, including through
            // its descendants.
            return IsNodeInView(context, continuationPoint, target);
        }
    }
}
