using Opc.Ua;
using Opc.Ua.Server;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UFInterfaces;
using DorsaNex;
using UFUAModel;
using Utilities.Logger;
using JalvoVo.Properties;
using ObjectStates;

namespace JalvoVo
{
    public partial class UANodeManager : CustomNodeManager2
    {
        #region Private Methods
        // Function used to recursively add all tags info
        private BaseObjectState AddAreaNode(UFUAArea a, NodeId c, BaseObjectState e = null)
        {
            // Creating a new id for a folder or a process linked to area tag
            // Retreiving the tag id
            NodeId i = FromGuidToNodeId(a.NodeId);
            // Checking if the id is already registered
            if (mapNodeIdToNodeState.ContainsKey(i))
            {
                // A repeated area id is logged and the whole subtree is skipped: no folder,
                // children, alarm sources or counters are added, and null is returned to the
                // caller.
                Logger.WriteToEventLog(Resources.LoggerSource, string.Format(Resources.DuplicatedAreaNodeId, i, a.Name), EventLogEntryType.Warning, LoggerDestination.EventLog);
                return null;
            }
            // Creating new object state
            ServerFolder o = new ServerFolder(e)
            {
                // Inserting initial type definition id
                TypeDefinitionId = ObjectTypeIds.FolderType,
                NodeId = i,
                // Inserting browser name
                BrowseName = new QualifiedName(a.Name, NamespaceIndex)
            };
            // Display and symbolic names are taken from the browse name, so all three always match
            // the area name.
            o.DisplayName = (LocalizedText)o.BrowseName.Name;
            o.SymbolicName = o.BrowseName.Name;
            //--------------- EVENT ----------------
            // Enables the generation of events and subscribing to events
            o.ReferenceTypeId = ReferenceTypeIds.HasNotifier;
            // The folder is an event notifier so clients can subscribe to events raised by its
            // alarm sources and read their event history; without these bits the area cannot be
            // used as an event root.
            o.EventNotifier = (byte)(EventNotifiers.SubscribeToEvents | EventNotifiers.HistoryRead);
            //--------------- EVENT ----------------
            // Linking the object to its parent
            if (e != null)
                e.AddChild(o);
            // Inserting new reference
            o.AddReference(ReferenceTypeIds.Organizes, true, c);
            // Recursively cycling down process subtags
            foreach (var s in a.UFUAAreas)
                AddAreaNode(s, o.NodeId, o);
            // Cheking alarm source tags
            foreach (var @as in a.DorsaNexSources)
            {
                // Inserting alarm source folder and recursively cycling down associated tags
                CreateAlarmSource(@as, o.NodeId, o);
            }
            // Adding the object to the server
            AddPredefinedNode(SystemContext, o);
            // Inserting object state in the dictionary
            mapNodeIdToNodeState.Add(o.NodeId, o);
            // These ids start empty and only receive a value when the matching tag is configured;
            // the dictionary entry below is filled only from configured tags, so an unconfigured
            // counter keeps its default in the entry.
            var by = new NodeId();
            var ch = new NodeId();
            var @do = new NodeId();
            var ea = new NodeId();
            var ev = new NodeId();
            var fe = new NodeId();
            var ff = new NodeId();
            var fg = new NodeId();
            // An area with no counter tags configured gets no entry in alarmNodesById at all, so
            // lookups for it must handle a missing key.
            var fh = new NodeId();
            // Checking if Enabled parameter is registered
            if (!a.AlarmsNumEnabledTag.IsEmpty())
            {
                // Getting Enabled tag node id
                by = a.AlarmsNumEnabledTag.ResolveNodeId(NamespaceIndex);
                // Cheking if NodeState is not yet recorded into dictionary
                if (!alarmNodesById.ContainsKey(o.NodeId))
                    // Inserting NodeId and alarm node ids into Dictionary
                    alarmNodesById[o.NodeId] = new DriverModel.AlarmNodeIds(a.Name);
                // Updating AlarmsNumEnabledStateNodeId
                alarmNodesById[o.NodeId].AlarmsNumEnabledStateNodeId = by;
            }
            // Checking if ActiveOn parameter is registered
            if (!a.AlarmsNumActiveOnTag.IsEmpty())
            {
                // Getting ActiveOn tag node id
                ch = a.AlarmsNumActiveOnTag.ResolveNodeId(NamespaceIndex);
                // Cheking if NodeState is not yet recorded into dictionary
                if (!alarmNodesById.ContainsKey(o.NodeId))
                    // Inserting NodeId and alarm node ids into Dictionary
                    alarmNodesById[o.NodeId] = new DriverModel.AlarmNodeIds(a.Name);
                // Updating AlarmsNumActiveOnStateNodeId
                alarmNodesById[o.NodeId].AlarmsNumActiveOnStateNodeId = ch;
            }
            // Checking if ActiveOff parameter is registered
            if (!a.AlarmsNumActiveOffTag.IsEmpty())
            {
                // Getting ActiveOff tag node id
                @do = a.AlarmsNumActiveOffTag.ResolveNodeId(NamespaceIndex);
                // Cheking if NodeState is not yet recorded into dictionary
                if (!alarmNodesById.ContainsKey(o.NodeId))
                    // Inserting NodeId and alarm node ids into Dictionary
                    alarmNodesById[o.NodeId] = new DriverModel.AlarmNodeIds(a.Name);
                // Updating AlarmsNumActiveOffStateNodeId
                alarmNodesById[o.NodeId].AlarmsNumActiveOffStateNodeId = @do;
            }
            // Checking if ActiveOnOff parameter is registered
            if (!a.AlarmsNumActiveOnOffTag.IsEmpty())
            {
                // Getting ActiveOnOff tag node id
                ea = a.AlarmsNumActiveOnOffTag.ResolveNodeId(NamespaceIndex);
                // Cheking if NodeState is not yet recorded into dictionary
                if (!alarmNodesById.ContainsKey(o.NodeId))
                    // Inserting NodeId and alarm node ids into Dictionary
                    alarmNodesById[o.NodeId] = new DriverModel.AlarmNodeIds(a.Name);
                // Updating AlarmsNumActiveOnOffStateNodeId
                alarmNodesById[o.NodeId].AlarmsNumActiveOnOffStateNodeId = ea;
            }
            // Checking if Shelved parameter is registered
            if (!a.AlarmsNumShelvedTag.IsEmpty())
            {
                // Getting Shelved tag node id
                ev = a.AlarmsNumShelvedTag.ResolveNodeId(NamespaceIndex);
                // Cheking if NodeState is not yet recorded into dictionary
                if (!alarmNodesById.ContainsKey(o.NodeId))
                    // Inserting NodeId and alarm node ids into Dictionary
                    alarmNodesById[o.NodeId] = new DriverModel.AlarmNodeIds(a.Name);
                // Updating AlarmsNumShelvedStateNodeId
                alarmNodesById[o.NodeId].AlarmsNumShelvedStateNodeId = ev;
            }
            // Checking if NotAck parameter is registered
            if (!a.AlarmsNumNotAckTag.IsEmpty())
            {
                // Getting NotAck tag node id
                fe = a.AlarmsNumNotAckTag.ResolveNodeId(NamespaceIndex);
                // Cheking if NodeState is not yet recorded into dictionary
                if (!alarmNodesById.ContainsKey(o.NodeId))
                    // Inserting NodeId and alarm node ids into Dictionary
                    alarmNodesById[o.NodeId] = new DriverModel.AlarmNodeIds(a.Name);
                // Updating AlarmsNumNotAckStateNodeId
                alarmNodesById[o.NodeId].AlarmsNumNotAckStateNodeId = fe;
            }
            // Checking if MessagesNumEnabled parameter is registered
            if (!a.MessagesNumEnabledTag.IsEmpty())
            {
                // Getting MessagesNumEnabled tag node id
                ff = a.MessagesNumEnabledTag.ResolveNodeId(NamespaceIndex);
                // Cheking if NodeState is not yet recorded into dictionary
                if (!alarmNodesById.ContainsKey(o.NodeId))
                    // Inserting NodeId and alarm node ids into Dictionary
                    alarmNodesById[o.NodeId] = new DriverModel.AlarmNodeIds(a.Name);
                // Updating MessagesNumEnabledStateNodeId
                alarmNodesById[o.NodeId].MessagesNumEnabledStateNodeId = ff;
            }
            // Checking if MessagesNumActiveOn parameter is registered
            if (!a.MessagesNumActiveOnTag.IsEmpty())
            {
                // Getting MessagesNumActiveOn tag node id
                fg = a.MessagesNumActiveOnTag.ResolveNodeId(NamespaceIndex);
                // Cheking if NodeState is not yet recorded into dictionary
                if (!alarmNodesById.ContainsKey(o.NodeId))
                    // Inserting NodeId and alarm node ids into Dictionary
                    alarmNodesById[o.NodeId] = new DriverModel.AlarmNodeIds(a.Name);
                // Updating MessagesNumActiveOnStateNodeId
                alarmNodesById[o.NodeId].MessagesNumActiveOnStateNodeId = fg;
            }
            // Checking if MessagesNumShelved parameter is registered
            if (!a.MessagesNumShelvedTag.IsEmpty())
            {
                // Getting MessagesNumShelved tag node id
                fh = a.MessagesNumShelvedTag.ResolveNodeId(NamespaceIndex);
                // Cheking if NodeState is not yet recorded into dictionary
                if (!alarmNodesById.ContainsKey(o.NodeId))
                    // Inserting NodeId and alarm node ids into Dictionary
                    alarmNodesById[o.NodeId] = new DriverModel.AlarmNodeIds(a.Name);
                // Updating MessagesNumShelvedStateNodeId
                alarmNodesById[o.NodeId].MessagesNumShelvedStateNodeId = fh;
            }
            // Returing the new object state when done
            return o;
        }
        // Fuction used to create the write audit method
        private void CreateWriteAuditMethod()
        {
            // Method name
            string a = Resources.IIgGpXaVqR_aPNbJlDVv4;
            // Method arguments
            List<Argument> e;
            // Creating new Method state
            MethodState c = new MethodState(baseFolderTags);
            // The browse name is set before Create so the method node is created under this name.
            c.BrowseName = new QualifiedName(a, NamespaceIndex);
            // Information
            c.SymbolicName = c.BrowseName.Name;
            // Display and symbolic names repeat the browse name so clients see the same method
            // name everywhere.
            c.DisplayName = (LocalizedText)c.BrowseName.Name;
            // Reference Type Id
            c.ReferenceTypeId = ReferenceTypeIds.HasComponent;
            // User Executable
            c.UserExecutable = true;
            // Executable
            c.Executable = true;
            // Creating object
            c.Create(SystemContext, c.NodeId, new QualifiedName(a, NamespaceIndex), null, true);
            // Input parameter
            c.InputArguments = new PropertyState<Argument[]>(c)
            {
                // Id
                NodeId = new NodeId($"{a}/{Resources.IIgGpXaVqR_cQ3ioIvvFt}", NamespaceIndex),
                BrowseName = (QualifiedName)Resources.IIgGpXaVqR_cQ3ioIvvFt,
                ValueRank = 1
            };
            // The input argument property follows the standard layout for method arguments: a
            // PropertyType variable of Argument values, referenced by HasProperty, with ValueRank
            // 1 because it holds a one-dimensional array.
            c.InputArguments.DisplayName = (LocalizedText)c.InputArguments.BrowseName.Name;
            c.InputArguments.TypeDefinitionId = VariableTypeIds.PropertyType;
            c.InputArguments.ReferenceTypeId = ReferenceTypeIds.HasProperty;
            c.InputArguments.DataType = DataTypeIds.Argument;
            // Order matters: clients must pass the arguments in this sequence, one NodeId followed
            // by five scalar strings, and ValueRank -1 marks each as a single value rather than an
            // array.
            e = new List<Argument>
            {
                new Argument { Name = Resources.IIgGpXaVqR_QOPUOzRNQl, DataType = DataTypeIds.NodeId, ValueRank = -1, ArrayDimensions = null },
                new Argument { Name = Resources.IIgGpXaVqR_Cr6b9TVZRB, DataType = DataTypeIds.String, ValueRank = -1, ArrayDimensions = null },
                new Argument { Name = Resources.IIgGpXaVqR_WWufuQ25jU, DataType = DataTypeIds.String, ValueRank = -1, ArrayDimensions = null },
                new Argument { Name = Resources.IIgGpXaVqR_neVFXp4Jcl, DataType = DataTypeIds.String, ValueRank = -1, ArrayDimensions = null },
                new Argument { Name = Resources.IIgGpXaVqR_xtaPhwt4et, DataType = DataTypeIds.String, ValueRank = -1, ArrayDimensions = null },
                new Argument { Name = Resources.IIgGpXaVqR_joEvUow5Mq, DataType = DataTypeIds.String, ValueRank = -1, ArrayDimensions = null }
            };
            // The argument array is also kept in mapNodeIdToInputArgs under the method node id, so
            // the call handler can look up the expected inputs by method id.
            c.InputArguments.Value = e.ToArray();
            // Dictionary.Add throws if this method node id is already present, so this setup must
            // run only once per node manager.
            mapNodeIdToInputArgs.Add(c.NodeId, c.InputArguments.Value);
            // Output Parameter
            c.OutputArguments = new PropertyState<Argument[]>(c)
            {
                // Id
                NodeId = new NodeId($"{a}/{Resources.IIgGpXaVqR_ai8YbKQGLk}", NamespaceIndex),
                BrowseName = (QualifiedName)Resources.IIgGpXaVqR_ai8YbKQGLk,
                ValueRank = 1
            };
            // The output property uses the same argument layout as the input property, with its
            // own node id built from the method name.
            c.OutputArguments.DisplayName = (LocalizedText)c.OutputArguments.BrowseName.Name;
            c.OutputArguments.TypeDefinitionId = VariableTypeIds.PropertyType;
            c.OutputArguments.ReferenceTypeId = ReferenceTypeIds.HasProperty;
            c.OutputArguments.DataType = DataTypeIds.Argument;
            // Two outputs are returned in this order: a string and an Int32 result code.
            e = new List<Argument>
            {
                new Argument { Name = Resources.IIgGpXaVqR_kBvundJIbU, DataType = DataTypeIds.String, ValueRank = -1, ArrayDimensions = null },
                new Argument { Name = Resources.WriteAuditResultCode, DataType = DataTypeIds.Int32, ValueRank = -1, ArrayDimensions = null }
            };
            // The outputs are stored by method node id, mirroring the input map, for use when the
            // call is answered.
            c.OutputArguments.Value = e.ToArray();
            mapNodeIdToOutputArgs.Add(c.NodeId, c.OutputArguments.Value);
            // Add the method to the folder
            baseFolderTags.AddChild(c);
            // Binded Method will be provided with value written in the audit ServiceNode
            c.OnCallMethod = OnWriteAuditValue;
            // Inserting method in the dictionary
            mapNodeIdToNodeState.Add(c.NodeId, c);
        }
        #endregion Private Methods
    }
}
