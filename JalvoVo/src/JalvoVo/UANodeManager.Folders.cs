/*
 * Builds the OPC UA address-space folders for this node manager from the configured UFUAFolder
 * tree and registers alarm sources beneath them. CreateFolder walks a folder recursively, building
 * its subfolders first and then its tags through BuildTagNode, and derives node ids from the
 * configured GUIDs through FromGuidToNodeId. Outside type creation, every folder and alarm source
 * is first checked against mapNodeIdToNodeState and then added there once it is registered with
 * AddPredefinedNode. CreateAlarmSource also records each source in alarmSources and groups its id
 * under its parent in alarmChildNodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Opc.Ua;
using Opc.Ua.Server;
using UFInterfaces;
using DorsaNex;
using AlriRex;
using UFUAModel;
using JalvoVo.Properties;
using Utilities.Logger;
using System.Diagnostics;
using Utilities;

namespace JalvoVo
{
    #region UAServer namespace
    /// <summary>
    /// A node manager for a server that exposes several variables.
    /// </summary>
    public partial class UANodeManager : CustomNodeManager2
    {
        /// <summary>
        /// Hangs a named folder under the Server object, which it looks up in the diagnostics node
        /// manager. If that lookup finds nothing, the folder instead gets an inverse Organizes
        /// reference to Server. Nothing here registers the folder or adds it to
        /// mapNodeIdToNodeState.
        /// </summary>
        private BaseObjectState CreateDiagnosticsFolder(string NombrePadre, Guid GUID)
        {
            NodeState carpetaPadre = server.ServerInstance.DiagnosticsNodeManager.FindPredefinedNode(
            ObjectIds.Server,
            typeof(ServerObjectState));
            FolderState carpetaIdioma = new FolderState(carpetaPadre)
            {
                TypeDefinitionId = ObjectTypeIds.FolderType
            };

            carpetaIdioma.BrowseName = new QualifiedName(NombrePadre, this.NamespaceIndex);
            carpetaIdioma.DisplayName = carpetaIdioma.BrowseName.Name;
            carpetaIdioma.SymbolicName = carpetaIdioma.BrowseName.Name;
            carpetaIdioma.NodeId = FromGuidToNodeId(GUID);
            if (carpetaPadre != null)
            {
                carpetaPadre.AddChild(carpetaIdioma);
            }
            else
            {
                carpetaIdioma.AddReference(ReferenceTypeIds.Organizes, true, ObjectIds.Server);
            }
            return carpetaIdioma;
        }

        /// <summary>
        /// Builds a parentless folder that is linked to the standard Objects folder only through an
        /// inverse Organizes reference. The caller is responsible for registering the returned
        /// node.
        /// </summary>
        protected BaseObjectState CreateRootFolder(string name, Guid guid)
        {
            FolderState rootFolderState = new FolderState(null)
            {
                TypeDefinitionId = ObjectTypeIds.FolderType,
                BrowseName = new QualifiedName(name, this.NamespaceIndex)
            };
            rootFolderState.DisplayName = rootFolderState.BrowseName.Name;
            rootFolderState.SymbolicName = rootFolderState.BrowseName.Name;
            rootFolderState.NodeId = FromGuidToNodeId(guid);
            rootFolderState.AddReference(ReferenceTypeIds.Organizes, true, ObjectIds.ObjectsFolder);
            return rootFolderState;
        }

        /// <summary>
        /// Returns null when the folder's GUID-derived id is already mapped, and then none of its
        /// subtree is built. When creatingType is true, the duplicate check and the registration
        /// are both skipped and sibling names are made unique instead. The remaining flags are
        /// passed down unchanged to every recursive call and to BuildTagNode.
        /// </summary>
        protected virtual BaseObjectState CreateFolder(UFUAFolder ufuaFolder, NodeId parent, BaseObjectState parentFolder = null, bool bAssignNodeId = false, bool creatingType = false, bool bAssignFolderId = false, bool forceRetentive = false, bool bInsideObject = false)
        {
            if (!creatingType)
            {
                // This check always uses the GUID-derived id, even when bAssignFolderId later
                // gives the folder an id from the NodeIdFactory.
                NodeId folderNodeId = FromGuidToNodeId(ufuaFolder.NodeId);
                if (this.mapNodeIdToNodeState.ContainsKey(folderNodeId))
                {
                    Logger.WriteToEventLog(Resources.LoggerSource, string.Format(Resources.DuplicatedFolderNodeId, folderNodeId, ufuaFolder.GetFullName()), EventLogEntryType.Warning, LoggerDestination.EventViewer);
                    return null;
                }
            }

            FolderState rootFolder = new FolderState(parentFolder)
            {
                TypeDefinitionId = ObjectTypeIds.FolderType
            };
            rootFolder.BrowseName = new QualifiedName(ufuaFolder.Name, this.NamespaceIndex);
            rootFolder.DisplayName = rootFolder.BrowseName.Name;
            rootFolder.SymbolicName = rootFolder.BrowseName.Name;
            if (bAssignFolderId)
            {
                rootFolder.NodeId = this.SystemContext.NodeIdFactory.New(this.SystemContext, rootFolder);
            }
            else
            {
                rootFolder.NodeId = FromGuidToNodeId(ufuaFolder.NodeId);
            }

            // A top-level folder points back to the given parent NodeId. A nested folder is added
            // as a child of parentFolder, after ReferenceTypeId has been set on parentFolder
            // itself.
            if (parentFolder == null)
            {
                rootFolder.AddReference(ReferenceTypeIds.Organizes, true, parent);
            }
            else
            {
                parentFolder.ReferenceTypeId = ReferenceTypeIds.HasComponent;
                parentFolder.AddChild(rootFolder);
            }

            // Holds the sibling names seen so far in this folder, so later duplicates can be
            // renamed when a type is being built.
            List<string> nameList = new List<string>();
            IEnumerator<UFUAFolder> iFolder = ufuaFolder.UFUAFolders.GetEnumerator();
            try
            {
                while (iFolder.MoveNext())
                {
                    UFUAFolder folder = iFolder.Current;
                    if (creatingType)
                    {
                        // Underscores are appended until no sibling in the collection has that
                        // name. For example, with siblings "A", "A" and "A_", the first "A" keeps
                        // its name and the second becomes "A__". The new name is written back into
                        // the configuration object.
                        if (nameList.Contains(folder.Name))
                        {
                            string originalName = folder.Name;
                            string folderName = originalName;
                            bool exist = true;
                            while (exist)
                            {
                                folderName = string.Format("{0}_", folderName);
                                exist = ufuaFolder.UFUAFolders.AsParallel().Where(o => o.Name == folderName).SingleOrDefault() != null;
                            }
                            folder.Name = folderName;

                            Logger.WriteToEventLog(Resources.LoggerSource, string.Format(Resources.DuplicatedFolderNameOnPrototype, originalName, folder.PrototypeReference.Name, folderName), EventLogEntryType.Warning, LoggerDestination.EventViewer);
                        }
                        nameList.Add(folder.Name);
                    }
                    // Because rootFolder is passed as parentFolder, the child is attached with
                    // AddChild, and the NodeId argument is not used for linking.
                    CreateFolder(folder, rootFolder.NodeId, rootFolder, bAssignNodeId, creatingType, bAssignFolderId, forceRetentive, bInsideObject);
                }
            }
            finally
            {
                // Disposes the enumerator even if building a child throws.
                if (iFolder != null)
                {
                    iFolder.Dispose();
                }
            }

            // Tag names are checked for duplicates separately from folder names, so a tag may
            // share a subfolder's name.
            nameList.Clear();
            IEnumerator<UFUATag> iUfuaTag = ufuaFolder.UFUATags.GetEnumerator();
            try
            {
                while (iUfuaTag.MoveNext())
                {
                    UFUATag tag = iUfuaTag.Current;
                    if (creatingType)
                    {
                        if (nameList.Contains(tag.Name))
                        {
                            string originalName = tag.Name;
                            string tagName = originalName;
                            bool exist = true;
                            while (exist)
                            {
                                tagName = string.Format("{0}_", tagName);
                                exist = ufuaFolder.UFUATags.AsParallel().Where(o => o.Name == tagName).SingleOrDefault() != null;
                            }
                            tag.Name = tagName;

                            Logger.WriteToEventLog(Resources.LoggerSource, string.Format(Resources.DuplicatedMemberNameOnPrototype, originalName, tag.PrototypeReference.Name, tagName), EventLogEntryType.Warning, LoggerDestination.EventViewer);
                        }
                        nameList.Add(tag.Name);
                    }
                    BuildTagNode(tag, rootFolder.NodeId, rootFolder, bAssignNodeId, creatingType, forceRetentive, bInsideObject, false);
                }
            }
            finally
            {
                if (iUfuaTag != null)
                {
                    iUfuaTag.Dispose();
                }
            }

            // Type-creation trees are returned to the caller without being registered or mapped.
            if (creatingType)
                return rootFolder;

            // add the node to the node manager.
            AddPredefinedNode(this.SystemContext, rootFolder);
            // Descendants were already registered during the recursion above, so the parent enters
            // the map after its children.
            this.mapNodeIdToNodeState.Add(rootFolder.NodeId, rootFolder);
            return rootFolder;
        }

        /// <summary>
        /// Returns null, and wires nothing, when the source's id is already mapped. Otherwise it
        /// creates the SourceState and links it with the parent node in both directions: an inverse
        /// HasEventSource notifier on the source and a forward one on the parent. It allows event
        /// subscription and history reads, and registers the node. Registration and mapping happen
        /// before Init, which receives the retentive connection string and the configured maximum
        /// number of alarm history branches. Finally it subscribes three handlers and indexes the
        /// source by its id.
        /// </summary>
        private BaseObjectState CreateAlarmSource(DorsaNexSource alarmSource, NodeId parent, BaseObjectState parentNode)
        {
            NodeId nodeId = FromGuidToNodeId(alarmSource.NodeId);
            if (this.mapNodeIdToNodeState.ContainsKey(nodeId))
            {
                Logger.WriteToEventLog(Resources.LoggerSource, string.Format(Resources.DuplicatedSourceNodeId, nodeId, alarmSource.Name), EventLogEntryType.Warning, LoggerDestination.EventViewer);
                return null;
            }

            SourceState state = new SourceState(parentNode, alarmSource.Name, alarmSource.GetRelativeName(), nodeId, this.SystemContext);
            state.AddNotifier(SystemContext, ReferenceTypeIds.HasEventSource, true, parentNode);
            parentNode.AddNotifier(SystemContext, ReferenceTypeIds.HasEventSource, false, state);
            state.EventNotifier |= EventNotifiers.SubscribeToEvents | EventNotifiers.HistoryRead;
            AddPredefinedNode(this.SystemContext, state);
            mapNodeIdToNodeState.Add(state.NodeId, state);
            state.Init(server.RetentiveConnectionString, server.UFUAConfiguration.MaxHistoryAlarmsBranches.Value);
            state.UpdatedStatusEvent += OnSourceStateChangedAlarm;
            state.AlarmsStatusChanged += HandleChangedAlarms;
            state.AlarmStateChanged += OnAlarmStateChanged;
            this.alarmSources.Add(nodeId, state);

            // Creates the parent's list the first time one of its sources is added. Later sources
            // under the same parent are appended to that list.
            if (!alarmChildNodes.ContainsKey(parent))
            {
                alarmChildNodes[parent] = new List<NodeId>();
            }
            this.alarmChildNodes[parent].Add(nodeId);

            return state;
        }
    }
    #endregion
}
