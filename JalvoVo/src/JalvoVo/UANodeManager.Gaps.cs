using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Opc.Ua;
using Opc.Ua.Server;
using DataLoggerModel;
using Utilities.Converters;
using UFUAHistorianModel;
using DorsaNex;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using DriverBaseInterfaces;
using AlriRex;
using Utilities.Logger;
using DrariNex;
using UFUAModel;
using XpoHelpers;
using DataLoggerManager;
using EventQueueModels;
using Licensing.Payloads;

namespace JalvoVo
{
    public partial class UANodeManager : CustomNodeManager2
    {
        /// <summary>Nodes that the drivers observe (GetObservingNodes), for the whole manager.</summary>
        private readonly List<NodeId> workingNodesThroughDrivers = new List<NodeId>();

        /// <summary>Polling time of a dynamic tag that names none: the configuration's default.</summary>
        private int ConfigPollingTime => server.UFUAConfiguration.DefaultDataIOSamplingInterval;

        /// <summary>Browse names the server gives to the properties of its variables.</summary>
        private static class UADAServerInfo
        {
            /// <summary>The property that stamps the user of an audited write (LastUserNameOnAudit).</summary>
            internal static readonly QualifiedName ACCESSSTAMPBROWSENAME = ResourceDecryptor.GetResourceString(572);
        }

        /// <summary>Adds the descendants of a node to a view's components.</summary>
        private void RegisterChildNodes(NodeId viewId, BaseInstanceState state)
        {
            List<BaseInstanceState> children = new List<BaseInstanceState>();
            state.GetChildren(SystemContext, children);
            foreach (BaseInstanceState child in children)
            {
                componentsByNode[viewId].Add(child.NodeId);
                RegisterChildNodes(viewId, child);
            }
        }

        /// <summary>Gives the node of a dynamic tag (by the tag's Id) and its children a status.</summary>
        private void UpdateInputAddressStatus(int tagId, uint statusCode)
        {
            using (UnitOfWork unitOfWork = new UnitOfWork(UFUAServer.DefaultDataLayer))
            {
                UFUATag tag = unitOfWork.Query<UFUATag>().Where(t => t.Id == tagId).FirstOrDefault();
                if (tag != null)
                    SetNodeStatusRecursive(FromGuidToNodeId(tag.NodeId), statusCode, true);
            }
        }

        /// <summary>An output tag's node is given its status as an input tag's is.</summary>
        private void UpdateOutputAddressStatus(int tagId, uint statusCode) => UpdateInputAddressStatus(tagId, statusCode);

        /// <summary>
        /// Lets an on-change data logger record on every change of its columns: each valid column's
        /// node is mapped to the logger and watched, as the interval loggers' columns are.
        /// </summary>
        private void UpdateDataLoggerTriggerColumns(DataLoggerSettings settings)
        {
            foreach (DataLoggerColumn column in settings.Columns.Where(IsColumnNodeRegistered).ToList())
            {
                NodeState tagNode = mapNodeIdToNodeState[column.ColumnTag.ResolveNodeId(NamespaceIndex)];
                if (!dataLoggerSettingsByNode.ContainsKey(tagNode.NodeId))
                    dataLoggerSettingsByNode.Add(tagNode.NodeId, new List<DataLoggerSettings>());
                if (dataLoggerSettingsByNode[tagNode.NodeId].Contains(settings))
                    continue;
                dataLoggerSettingsByNode[tagNode.NodeId].Add(settings);
                tagNode.StateChanged += OnNodeSateChangedDataLogger;
                RegisterNodeWithAncestors(tagNode);
                tagNode.UpdateChangeMasks(NodeStateChangeMasks.NonValue);
                nodeStates.Add(tagNode);
            }
        }

        /// <summary>
        /// Hands one driver the sampling changes queued for it: per node the latest record counts;
        /// nodes still monitored are put in use with their interval, the others out of use.
        /// </summary>
        private void DispatchDriverChanges(List<ChangeRecord> items)
        {
            ICommunicationDriver driver = items[0].Driver;
            var inUse = new ChangeBatch { Items = items, Tags = new List<TagDefinition>() };
            var notInUse = new ChangeBatch { Items = items, Tags = new List<TagDefinition>() };
            foreach (ChangeRecord latest in items.GroupBy(r => r.NodeId).Select(g => g.Last()))
            {
                if (latest.BoolOpen)
                    inUse.AddTagDefinition(latest);
                else
                    notInUse.AddTagDefinition(latest);
            }
            if (inUse.Tags.Count > 0)
                driver.InUseDynamics(inUse.Tags, true);
            if (notInUse.Tags.Count > 0)
                driver.InUseDynamics(notInUse.Tags, false);
        }

        private sealed partial class AlarmUpdateScope
        {
            public UANodeManager Owner;
            public List<string> Errors;
            public Dictionary<SourceState, List<AlarmStatus>> SourcesByState;
        }

        /// <summary>Collects the text of every alarm to save it in the runtime alarm database.</summary>
        private sealed class AlarmDispatchContext
        {
            public UANodeManager Owner;
            public List<AlarmEntry> Entries;

            internal void DispatchAlarmsForNode(NodeId nodeId)
            {
                foreach (AlarmStatus alarm in Owner.alarmStatuses[nodeId])
                {
                    lock (Entries)
                    {
                        Entries.Add(new AlarmEntry { NodeId = alarm.nodeId, Text = alarm.Message });
                    }
                }
            }
        }

        /// <summary>Runs a block at another priority of the current thread, then restores it.</summary>
        private sealed class ChangeThreadPriority : IDisposable
        {
            private readonly ThreadPriority previous;

            public ChangeThreadPriority(ThreadPriority priority)
            {
                previous = Thread.CurrentThread.Priority;
                Thread.CurrentThread.Priority = priority;
            }

            public void Dispose()
            {
                Thread.CurrentThread.Priority = previous;
            }
        }
    }
}
