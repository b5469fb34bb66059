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
        private BaseObjectState AddAreaNode(UFUAArea area, NodeId parentId, BaseObjectState parent = null)
        {
            // Creating a new id for a folder or a process linked to area tag
            // Retreiving the tag id
            NodeId nodeId = FromGuidToNodeId(area.NodeId);
            // Checking if the id is already registered
            if (mapNodeIdToNodeState.ContainsKey(nodeId))
            {
                // A repeated area id is logged and the whole subtree is skipped: no folder,
                // children, alarm sources or counters are added, and null is returned to the
                // caller.
                Logger.WriteToEventLog(Resources.LoggerSource, string.Format(Resources.DuplicatedAreaNodeId, nodeId, area.Name), EventLogEntryType.Warning, LoggerDestination.EventLog);
                return null;
            }
            // Creating new object state
            ServerFolder folder = new ServerFolder(parent)
            {
                // Inserting initial type definition id
                TypeDefinitionId = ObjectTypeIds.FolderType,
                NodeId = nodeId,
                // Inserting browser name
                BrowseName = new QualifiedName(area.Name, NamespaceIndex)
            };
            // Display and symbolic names are taken from the browse name, so all three always match
            // the area name.
            folder.DisplayName = folder.BrowseName.Name;
            folder.SymbolicName = folder.BrowseName.Name;
            //--------------- EVENT ----------------
            // Enables the generation of events and subscribing to events
            folder.ReferenceTypeId = ReferenceTypeIds.HasNotifier;
            // The folder is an event notifier so clients can subscribe to events raised by its
            // alarm sources and read their event history; without these bits the area cannot be
            // used as an event root.
            folder.EventNotifier = (byte)(EventNotifiers.SubscribeToEvents | EventNotifiers.HistoryRead);
            //--------------- EVENT ----------------
            // Linking the object to its parent
            if (parent != null)
                parent.AddChild(folder);
            // Inserting new reference
            folder.AddReference(ReferenceTypeIds.Organizes, true, parentId);
            // Recursively cycling down process subtags
            foreach (var subArea in area.UFUAAreas)
                AddAreaNode(subArea, folder.NodeId, folder);
            // Cheking alarm source tags
            foreach (var alarmSource in area.DorsaNexSources)
            {
                // Inserting alarm source folder and recursively cycling down associated tags
                CreateAlarmSource(alarmSource, folder.NodeId, folder);
            }
            // Adding the object to the server
            AddPredefinedNode(SystemContext, folder);
            // Inserting object state in the dictionary
            mapNodeIdToNodeState.Add(folder.NodeId, folder);
            // These ids start empty and only receive a value when the matching tag is configured;
            // the dictionary entry below is filled only from configured tags, so an unconfigured
            // counter keeps its default in the entry.
            var alarmsNumEnabledId = new NodeId();
            var alarmsNumActiveOnId = new NodeId();
            var alarmsNumActiveOffId = new NodeId();
            var alarmsNumActiveOnOffId = new NodeId();
            var alarmsNumShelvedId = new NodeId();
            var alarmsNumNotAckId = new NodeId();
            var messagesNumEnabledId = new NodeId();
            var messagesNumActiveOnId = new NodeId();
            // An area with no counter tags configured gets no entry in alarmNodesById at all, so
            // lookups for it must handle a missing key.
            var messagesNumShelvedId = new NodeId();
            // Checking if Enabled parameter is registered
            if (!area.AlarmsNumEnabledTag.IsEmpty())
            {
                // Getting Enabled tag node id
                alarmsNumEnabledId = area.AlarmsNumEnabledTag.ResolveNodeId(NamespaceIndex);
                // Cheking if NodeState is not yet recorded into dictionary
                if (!alarmNodesById.ContainsKey(folder.NodeId))
                    // Inserting NodeId and alarm node ids into Dictionary
                    alarmNodesById[folder.NodeId] = new DriverModel.AlarmNodeIds(area.Name);
                // Updating AlarmsNumEnabledStateNodeId
                alarmNodesById[folder.NodeId].AlarmsNumEnabledStateNodeId = alarmsNumEnabledId;
            }
            // Checking if ActiveOn parameter is registered
            if (!area.AlarmsNumActiveOnTag.IsEmpty())
            {
                // Getting ActiveOn tag node id
                alarmsNumActiveOnId = area.AlarmsNumActiveOnTag.ResolveNodeId(NamespaceIndex);
                // Cheking if NodeState is not yet recorded into dictionary
                if (!alarmNodesById.ContainsKey(folder.NodeId))
                    // Inserting NodeId and alarm node ids into Dictionary
                    alarmNodesById[folder.NodeId] = new DriverModel.AlarmNodeIds(area.Name);
                // Updating AlarmsNumActiveOnStateNodeId
                alarmNodesById[folder.NodeId].AlarmsNumActiveOnStateNodeId = alarmsNumActiveOnId;
            }
            // Checking if ActiveOff parameter is registered
            if (!area.AlarmsNumActiveOffTag.IsEmpty())
            {
                // Getting ActiveOff tag node id
                alarmsNumActiveOffId = area.AlarmsNumActiveOffTag.ResolveNodeId(NamespaceIndex);
                // Cheking if NodeState is not yet recorded into dictionary
                if (!alarmNodesById.ContainsKey(folder.NodeId))
                    // Inserting NodeId and alarm node ids into Dictionary
                    alarmNodesById[folder.NodeId] = new DriverModel.AlarmNodeIds(area.Name);
                // Updating AlarmsNumActiveOffStateNodeId
                alarmNodesById[folder.NodeId].AlarmsNumActiveOffStateNodeId = alarmsNumActiveOffId;
            }
            // Checking if ActiveOnOff parameter is registered
            if (!area.AlarmsNumActiveOnOffTag.IsEmpty())
            {
                // Getting ActiveOnOff tag node id
                alarmsNumActiveOnOffId = area.AlarmsNumActiveOnOffTag.ResolveNodeId(NamespaceIndex);
                // Cheking if NodeState is not yet recorded into dictionary
                if (!alarmNodesById.ContainsKey(folder.NodeId))
                    // Inserting NodeId and alarm node ids into Dictionary
                    alarmNodesById[folder.NodeId] = new DriverModel.AlarmNodeIds(area.Name);
                // Updating AlarmsNumActiveOnOffStateNodeId
                alarmNodesById[folder.NodeId].AlarmsNumActiveOnOffStateNodeId = alarmsNumActiveOnOffId;
            }
            // Checking if Shelved parameter is registered
            if (!area.AlarmsNumShelvedTag.IsEmpty())
            {
                // Getting Shelved tag node id
                alarmsNumShelvedId = area.AlarmsNumShelvedTag.ResolveNodeId(NamespaceIndex);
                // Cheking if NodeState is not yet recorded into dictionary
                if (!alarmNodesById.ContainsKey(folder.NodeId))
                    // Inserting NodeId and alarm node ids into Dictionary
                    alarmNodesById[folder.NodeId] = new DriverModel.AlarmNodeIds(area.Name);
                // Updating AlarmsNumShelvedStateNodeId
                alarmNodesById[folder.NodeId].AlarmsNumShelvedStateNodeId = alarmsNumShelvedId;
            }
            // Checking if NotAck parameter is registered
            if (!area.AlarmsNumNotAckTag.IsEmpty())
            {
                // Getting NotAck tag node id
                alarmsNumNotAckId = area.AlarmsNumNotAckTag.ResolveNodeId(NamespaceIndex);
                // Cheking if NodeState is not yet recorded into dictionary
                if (!alarmNodesById.ContainsKey(folder.NodeId))
                    // Inserting NodeId and alarm node ids into Dictionary
                    alarmNodesById[folder.NodeId] = new DriverModel.AlarmNodeIds(area.Name);
                // Updating AlarmsNumNotAckStateNodeId
                alarmNodesById[folder.NodeId].AlarmsNumNotAckStateNodeId = alarmsNumNotAckId;
            }
            // Checking if MessagesNumEnabled parameter is registered
            if (!area.MessagesNumEnabledTag.IsEmpty())
            {
                // Getting MessagesNumEnabled tag node id
                messagesNumEnabledId = area.MessagesNumEnabledTag.ResolveNodeId(NamespaceIndex);
                // Cheking if NodeState is not yet recorded into dictionary
                if (!alarmNodesById.ContainsKey(folder.NodeId))
                    // Inserting NodeId and alarm node ids into Dictionary
                    alarmNodesById[folder.NodeId] = new DriverModel.AlarmNodeIds(area.Name);
                // Updating MessagesNumEnabledStateNodeId
                alarmNodesById[folder.NodeId].MessagesNumEnabledStateNodeId = messagesNumEnabledId;
            }
            // Checking if MessagesNumActiveOn parameter is registered
            if (!area.MessagesNumActiveOnTag.IsEmpty())
            {
                // Getting MessagesNumActiveOn tag node id
                messagesNumActiveOnId = area.MessagesNumActiveOnTag.ResolveNodeId(NamespaceIndex);
                // Cheking if NodeState is not yet recorded into dictionary
                if (!alarmNodesById.ContainsKey(folder.NodeId))
                    // Inserting NodeId and alarm node ids into Dictionary
                    alarmNodesById[folder.NodeId] = new DriverModel.AlarmNodeIds(area.Name);
                // Updating MessagesNumActiveOnStateNodeId
                alarmNodesById[folder.NodeId].MessagesNumActiveOnStateNodeId = messagesNumActiveOnId;
            }
            // Checking if MessagesNumShelved parameter is registered
            if (!area.MessagesNumShelvedTag.IsEmpty())
            {
                // Getting MessagesNumShelved tag node id
                messagesNumShelvedId = area.MessagesNumShelvedTag.ResolveNodeId(NamespaceIndex);
                // Cheking if NodeState is not yet recorded into dictionary
                if (!alarmNodesById.ContainsKey(folder.NodeId))
                    // Inserting NodeId and alarm node ids into Dictionary
                    alarmNodesById[folder.NodeId] = new DriverModel.AlarmNodeIds(area.Name);
                // Updating MessagesNumShelvedStateNodeId
                alarmNodesById[folder.NodeId].MessagesNumShelvedStateNodeId = messagesNumShelvedId;
            }
            // Returing the new object state when done
            return folder;
        }
        // Fuction used to create the write audit method
        private void CreateWriteAuditMethod()
        {
            // Method name
            string methodName = Resources.IIgGpXaVqR_aPNbJlDVv4;
            // Method arguments
            List<Argument> arguments;
            // Creating new Method state
            MethodState method = new MethodState(baseFolderTags);
            // The browse name is set before Create so the method node is created under this name.
            method.BrowseName = new QualifiedName(methodName, NamespaceIndex);
            // Information
            method.SymbolicName = method.BrowseName.Name;
            // Display and symbolic names repeat the browse name so clients see the same method
            // name everywhere.
            method.DisplayName = method.BrowseName.Name;
            // Reference Type Id
            method.ReferenceTypeId = ReferenceTypeIds.HasComponent;
            // User Executable
            method.UserExecutable = true;
            // Executable
            method.Executable = true;
            // Creating object
            method.Create(SystemContext, method.NodeId, new QualifiedName(methodName, NamespaceIndex), null, true);
            // Input parameter
            method.InputArguments = new PropertyState<Argument[]>(method)
            {
                // Id
                NodeId = new NodeId($"{methodName}/{Resources.IIgGpXaVqR_cQ3ioIvvFt}", NamespaceIndex),
                BrowseName = Resources.IIgGpXaVqR_cQ3ioIvvFt,
                ValueRank = 1
            };
            // The input argument property follows the standard layout for method arguments: a
            // PropertyType variable of Argument values, referenced by HasProperty, with ValueRank
            // 1 because it holds a one-dimensional array.
            method.InputArguments.DisplayName = method.InputArguments.BrowseName.Name;
            method.InputArguments.TypeDefinitionId = VariableTypeIds.PropertyType;
            method.InputArguments.ReferenceTypeId = ReferenceTypeIds.HasProperty;
            method.InputArguments.DataType = DataTypeIds.Argument;
            // Order matters: clients must pass the arguments in this sequence, one NodeId followed
            // by five scalar strings, and ValueRank -1 marks each as a single value rather than an
            // array.
            arguments = new List<Argument>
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
            method.InputArguments.Value = arguments.ToArray();
            // Dictionary.Add throws if this method node id is already present, so this setup must
            // run only once per node manager.
            mapNodeIdToInputArgs.Add(method.NodeId, method.InputArguments.Value);
            // Output Parameter
            method.OutputArguments = new PropertyState<Argument[]>(method)
            {
                // Id
                NodeId = new NodeId($"{methodName}/{Resources.IIgGpXaVqR_ai8YbKQGLk}", NamespaceIndex),
                BrowseName = Resources.IIgGpXaVqR_ai8YbKQGLk,
                ValueRank = 1
            };
            // The output property uses the same argument layout as the input property, with its
            // own node id built from the method name.
            method.OutputArguments.DisplayName = method.OutputArguments.BrowseName.Name;
            method.OutputArguments.TypeDefinitionId = VariableTypeIds.PropertyType;
            method.OutputArguments.ReferenceTypeId = ReferenceTypeIds.HasProperty;
            method.OutputArguments.DataType = DataTypeIds.Argument;
            // Two outputs are returned in this order: a string and an Int32 result code.
            arguments = new List<Argument>
            {
                new Argument { Name = Resources.IIgGpXaVqR_kBvundJIbU, DataType = DataTypeIds.String, ValueRank = -1, ArrayDimensions = null },
                new Argument { Name = Resources.WriteAuditResultCode, DataType = DataTypeIds.Int32, ValueRank = -1, ArrayDimensions = null }
            };
            // The outputs are stored by method node id, mirroring the input map, for use when the
            // call is answered.
            method.OutputArguments.Value = arguments.ToArray();
            mapNodeIdToOutputArgs.Add(method.NodeId, method.OutputArguments.Value);
            // Add the method to the folder
            baseFolderTags.AddChild(method);
            // Binded Method will be provided with value written in the audit ServiceNode
            method.OnCallMethod = OnWriteAuditValue;
            // Inserting method in the dictionary
            mapNodeIdToNodeState.Add(method.NodeId, method);
        }
        #endregion Private Methods
    }
}
