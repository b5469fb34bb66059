/*
 * Turns a tag that names a prototype into an OPC UA object node, and registers that prototype once
 * as an object type built from its folders and members. The prototype is looked up by name in a
 * fresh unit of work, and the resulting type node is cached in objectTypeStates under the lock so
 * that later calls reuse it. When only the type is wanted, the method stops after registration and
 * returns null. Otherwise it creates the instance object and fills it from the prototype's folders
 * and members through CreateFolder and BuildTagNode. If the tag carries sub-prototype members, a
 * clone of the prototype with those members swapped in is used instead.
 */
using DevExpress.Xpo;
using Opc.Ua;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using UFUAModel;
using UFUAModel.Helpers;
using JalvoVo.Properties;
using Utilities;
using Utilities.Logger;
using XpoHelpers;
using static UFUAModel.UFUABaseObject;
using static UFUAModel.UFUATag;

namespace JalvoVo
{
    public partial class UANodeManager : Opc.Ua.Server.CustomNodeManager2
    {
        protected BaseObjectState CreateObject(UFUATag ufuaTag, NodeState parentFolder, NodeId nodeId, bool creatingType = false, bool forceRetentive = false)
        {
            // The unit of work stays open for the whole method because the prototype and its
            // clones are loaded and read from this session.
            using (Session session = new UnitOfWork(UFUAServer.DefaultDataLayer))
            {
                UFUATagPrototype ufuaPrototype;

                // Only the first prototype with a matching name is used; with no match,
                // ufuaPrototype stays null and the instance is later built without a type
                // definition or children.
                List<UFUATagPrototype> prototypes = new XPQuery<UFUATagPrototype>(session).AsParallel().Where(p => p.Name == ufuaTag.PrototypeName).ToList();

                if (prototypes.Count > 0)
                {
                    ufuaPrototype = prototypes[0];
                }
                else
                {
                    ufuaPrototype = null;
                }

                NodeId typeDefinitionId = NodeId.Null;

                if (ufuaPrototype != default(UFUATagPrototype))
                {
                    // The check for an existing entry and the later Add happen under one lock, so
                    // two concurrent calls for the same prototype cannot both build and register
                    // its type.
                    lock (Lock)
                    {
                        if (!objectTypeStates.ContainsKey(ufuaPrototype.Name))
                        {
                            BaseObjectTypeState baseObjectTypeState = new BaseObjectTypeState
                            {
                                SuperTypeId = NodeId.Create(58u, Namespaces.OpcUa, SystemContext.NamespaceUris),
                                WriteMask = AttributeWriteMask.None,
                                UserWriteMask = AttributeWriteMask.None,
                                IsAbstract = false,
                                NodeId = FromGuidToNodeId(ufuaPrototype.NodeId),
                                BrowseName = new QualifiedName(ufuaPrototype.Name, NamespaceIndex),
                                DisplayName = ufuaPrototype.Name,
                                SymbolicName = ufuaPrototype.Name,
                                Description = ufuaPrototype.Description,
                            };

                            // Folders are added in ascending order of their Type value cast to
                            // int, so children of the same kind stay grouped.
                            List<UFUAFolder> folders = ufuaPrototype.Folders.AsParallel().OrderBy(f => (int)f.Type).ToList();
                            List<string> addedNames = new List<string>();

                            foreach (UFUAFolder folder in folders)
                            {
                                // A repeated name is rewritten by applying the NameAlreadyUsed
                                // format to the previous result, again and again, until no folder
                                // in the list has that name. The folder's Name is then changed on
                                // the loaded object, and a warning is logged with both the old and
                                // new names.
                                if (addedNames.Contains(folder.Name))
                                {
                                    string duplicatedFolderName = folder.Name;
                                    string uniqueFolderName = duplicatedFolderName;
                                    bool isDuplicatedFolderName = true;

                                    while (isDuplicatedFolderName)
                                    {
                                        uniqueFolderName = string.Format(Resources.NameAlreadyUsed, uniqueFolderName);
                                        isDuplicatedFolderName = folders.AsParallel().Where(f => f.Name == uniqueFolderName).SingleOrDefault() != null;
                                    }

                                    folder.Name = uniqueFolderName;

                                    Logger.WriteToEventLog(
                                        Resources.LoggerSource,
                                        string.Format(
                                            Resources.DuplicatedFolderNameOnPrototype,
                                            duplicatedFolderName,
                                            ufuaPrototype.Name,
                                            uniqueFolderName
                                        ),
                                        EventLogEntryType.Warning
                                    );
                                }

                                addedNames.Add(folder.Name);

                                // Folder nodes hang off the type's NodeId with no parent state; a
                                // null result is skipped rather than added as a child.
                                BaseObjectState folderState = CreateFolder(folder, baseObjectTypeState.NodeId, null, false, true, false, false, true);

                                if (folderState != null)
                                {
                                    baseObjectTypeState.AddChild(folderState);
                                }
                            }

                            // The same ordering and duplicate handling is applied to members.
                            // addedNames is cleared first, so a member may share a name with a
                            // folder.
                            List<UFUATag> members = ufuaPrototype.Members.AsParallel().OrderBy(m => (int)m.Type).ToList();
                            addedNames.Clear();

                            foreach (UFUATag tag in members)
                            {
                                if (addedNames.Contains(tag.Name))
                                {
                                    string duplicatedMemberName = tag.Name;
                                    string uniqueMemberName = duplicatedMemberName;
                                    bool isDuplicatedMemberName = true;

                                    while (isDuplicatedMemberName)
                                    {
                                        uniqueMemberName = string.Format(Resources.NameAlreadyUsed, uniqueMemberName);
                                        isDuplicatedMemberName = members.AsParallel().Where(m => m.Name == uniqueMemberName).SingleOrDefault() != null;
                                    }

                                    tag.Name = uniqueMemberName;

                                    Logger.WriteToEventLog(
                                        Resources.LoggerSource,
                                        string.Format(
                                            Resources.DuplicatedMemberNameOnPrototype,
                                            duplicatedMemberName,
                                            ufuaPrototype.Name,
                                            uniqueMemberName
                                        ),
                                        EventLogEntryType.Warning
                                    );
                                }

                                addedNames.Add(tag.Name);

                                // A member whose node cannot be built returns null and is left out
                                // of the type.
                                BaseInstanceState instanceState = BuildTagNode(tag, baseObjectTypeState.NodeId, null, false, true, false, true, false);

                                if (instanceState != null)
                                {
                                    baseObjectTypeState.AddChild(instanceState);
                                }
                            }

                            // The type is cached before it is exposed through AddPredefinedNode,
                            // and the cache key is the prototype name, not its NodeId.
                            objectTypeStates.Add(ufuaPrototype.Name, baseObjectTypeState);
                            AddPredefinedNode(SystemContext, baseObjectTypeState);
                        }

                        // A type built just now and one found in the cache both supply the
                        // definition id here.
                        typeDefinitionId = objectTypeStates[ufuaPrototype.Name].NodeId;
                    }
                }

                // When only registering the type, no instance node is built, and the null return
                // carries no error.
                if (creatingType)
                {
                    return null;
                }

                BaseObjectState object_SingleInstance = new BaseObjectState(parentFolder)
                {
                    BrowseName = new QualifiedName(ufuaTag.Name, base.NamespaceIndex),
                    DisplayName = ufuaTag.Name,
                    SymbolicName = ufuaTag.Name,
                    TypeDefinitionId = typeDefinitionId,
                    ReferenceTypeId = ReferenceTypeIds.HasComponent,
                };

                // A null nodeId lets the manager assign a new id. A passed id is used as is, which
                // keeps ids stable across rebuilds.
                if (nodeId == null)
                {
                    object_SingleInstance.NodeId = New(SystemContext, object_SingleInstance);
                }
                else
                {
                    object_SingleInstance.NodeId = nodeId;
                }

                // Dynamic settings are recorded only when the tag has any and the object ended up
                // with a non-null NodeId.
                if (!string.IsNullOrEmpty(ufuaTag.DynamicSettings) && !NodeId.IsNull(object_SingleInstance.NodeId))
                {
                    dynamicSettingsByNodeId.Add(object_SingleInstance.NodeId, ufuaTag.DynamicSettings);
                }

                // With no prototype found, the bare object is returned after a warning, without
                // folders or members.
                if (ufuaPrototype == default(UFUATagPrototype))
                {
                    Logger.WriteToEventLog(
                        Resources.LoggerSource,
                        string.Format(Resources.PrototypeModelNotFound, ufuaTag.PrototypeName, ufuaTag.Name),
                        EventLogEntryType.Warning
                    );

                    return object_SingleInstance;
                }

                // Only the first sub-prototype entry is taken into account.
                if (ufuaTag.SubPrototypeMembers != null &&
                    ufuaTag.SubPrototypeMembers.Count > 0)
                {
                    UFUATagPrototype subPrototype = ufuaTag.SubPrototypeMembers[0];

                    AssociationHelper helper = new AssociationHelper(session);
                    CloneIXPSimpleObjectHelper ixpHelper = new CloneIXPSimpleObjectHelper(session, session, false, true, true, true);

                    // Sub-prototype members that contain a prototype are collected. The real
                    // prototype is cloned within the same session, and its association references
                    // are copied onto the clone, so the swaps below do not touch the stored
                    // prototype.
                    List<UFUATag> memberWithPrototypes = subPrototype.GetTagMembers(false).AsParallel().Where(m => m.ContainsPrototype()).ToList();
                    UFUATagPrototype clonedTmp = ixpHelper.Clone<UFUATagPrototype>(ufuaPrototype, false, null);
                    helper.CopyAssociationReferences(ufuaPrototype, clonedTmp);
                    List<UFUATag> members = clonedTmp.GetTagMembers(false);

                    memberWithPrototypes.ForEach(m =>
                    {
                        // IndexOf receives the first equal member, or null when none matches,
                        // which yields -1 and leaves that entry as it is.
                        int index = members.IndexOf(members.AsParallel().Where(pm => pm.Equals(m)).FirstOrDefault());

                        if (index != -1)
                        {
                            members[index] = m;
                        }
                    });

                    // From here on, the instance's children are built from the clone instead of
                    // the stored prototype.
                    ufuaPrototype = clonedTmp;
                }

                foreach (UFUAFolder item in ufuaPrototype.Folders.AsParallel().OrderBy(f => (int)f.Type).ToList())
                {
                    // Children are created under the new object, as retentive when either the tag
                    // or forceRetentive says so.
                    CreateFolder(item, object_SingleInstance.NodeId, object_SingleInstance, true, false, true, ufuaTag.IsRetentive || forceRetentive, true);
                }

                foreach (UFUATag member in ufuaPrototype.Members.AsParallel().OrderBy(m => (int)m.Type).ToList())
                {
                    // A null AlwaysInUse on the tag is passed to BuildTagNode as false.
                    BuildTagNode(member, object_SingleInstance.NodeId, object_SingleInstance, true, false, ufuaTag.IsRetentive || forceRetentive, true, ufuaTag.AlwaysInUse ?? false);
                }

                return object_SingleInstance;
            }
        }
    }
}
