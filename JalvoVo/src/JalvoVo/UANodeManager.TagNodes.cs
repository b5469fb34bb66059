/*
 * Turns one configured tag into an OPC UA node under a parent node or under a reference node, and
 * records it in the manager's shared lookup tables. The tag's ModelType chooses the path. A method
 * or object is built and returned inside its own case. Each variable kind goes through one shared
 * sequence: type-specific properties, then initial value and array shape, then restored retained
 * value and statistics, then access levels and audit, then registration, historian and alarms.
 * Several steps only queue work in deferredActions instead of doing it here. Alarm creation is
 * capped by the running lastAlarmTicks counter, which is compared against lastSaveTicks.
 */
using DevExpress.Xpo;
using Licensing.Payloads;
using Opc.Ua;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;

using UFUAModel;
using UFUAModel.Helpers;

using DorsaNex;
using DrariNex;
using StatDef;

using Utilities.Logger;

namespace JalvoVo
{
    public partial class UANodeManager
    {
        /// <summary>
        /// Builds one OPC UA node for a configured tag and wires its maps, handlers, properties,
        /// logging and alarms. Returns null when the tag's NodeId is already registered, when an
        /// Object tag's prototype is already being built higher up the call chain, or when
        /// CreateObject yields nothing. When creatingType is true the node is built but kept out
        /// of the shared maps, the retained-value logger, statistics, audit, historian and alarms.
        /// </summary>
        private BaseInstanceState BuildTagNode(UFUATag tag, NodeId reference, NodeState parent = null, bool assignNodeIds = false, bool creatingType = false, bool forceRetentive = false, bool insideObject = false, bool ownerAlwaysInUse = false)
        {
            // The scope object carries the tag, this manager, the creatingType flag and the
            // variable being built. Its matcher methods serve as predicates for the data queries
            // below. The statistics, audit, historian and alarm contexts all bind to this same
            // scope, so their handlers reach this tag and its node.
            TagVariableScope scope = new TagVariableScope();
            scope.tag = tag;
            scope.manager = this;
            scope.creatingType = creatingType;
            scope.variable = null;

            // Type builds skip the duplicate check because they are never registered in
            // mapNodeIdToNodeState. For a normal build, a second tag with the same guid gets a
            // warning and a null result, and nothing else is created or registered for it.
            if (!scope.creatingType)
            {
                NodeId nodeId = FromGuidToNodeId(tag.NodeId);
                if (mapNodeIdToNodeState.ContainsKey(nodeId))
                {
                    Logger.WriteToEventLog(Properties.Resources.LoggerSource,
                        String.Format(Properties.Resources.DuplicatedTagNodeId, nodeId, tag.GetFullName()), EventLogEntryType.Warning, LoggerDestination.EventLog);
                    return null;
                }
            }

            // Item, TwoStateDiscrete, MultiStateDiscrete and AnalogItem only create the variable
            // state here, then carry on past the switch. Method and Object finish their work and
            // return inside their cases. A null ModelType or any other value leaves the switch
            // without creating a state.
            ModelType? modelType = tag.ModelType;
            if (modelType.HasValue)
            {
                switch (modelType.Value)
                {
                    case ModelType.Item:
                        scope.variable = new DataItemState(parent);
                        break;

                    case ModelType.TwoStateDiscrete:
                        scope.variable = new TwoStateDiscreteState(parent);
                        break;

                    case ModelType.MultiStateDiscrete:
                        scope.variable = new MultiStateDiscreteState(parent);
                        break;

                    case ModelType.AnalogItem:
                        scope.variable = new AnalogItemState(parent);
                        break;

                    case ModelType.Method:
                        // The browse name is qualified with this manager's NamespaceIndex, and the
                        // symbolic and display names copy its plain name. Executable and
                        // UserExecutable are both set so that clients are allowed to call the
                        // method.
                        MethodState methodState = new MethodState(parent);
                        methodState.BrowseName = new QualifiedName(tag.Name, NamespaceIndex);
                        methodState.SymbolicName = methodState.BrowseName.Name;
                        methodState.DisplayName = methodState.BrowseName.Name;
                        methodState.ReferenceTypeId = ReferenceTypeIds.HasComponent;
                        methodState.UserExecutable = true;
                        methodState.Executable = true;
                        // With assignNodeIds set, the NodeId is left unassigned here, so Create
                        // receives whatever NodeId the method state already carries.
                        if (!assignNodeIds)
                            methodState.NodeId = FromGuidToNodeId(tag.NodeId);
                        // assignNodeIds is passed through to Create, so the SDK decides whether
                        // child nodes get ids assigned while the method state is created.
                        methodState.Create(SystemContext, methodState.NodeId, new QualifiedName(tag.Name, NamespaceIndex), null, assignNodeIds);

                        // One unit of work serves both prototype lookups, the input one and the
                        // output one. It is disposed once the two argument lists are built.
                        using (UnitOfWork uow = new UnitOfWork(UFUAServer.DefaultDataLayer))
                        {
                            // Input arguments are added only when exactly one prototype passes
                            // scope.MatchesTagPrototypeByName. With zero or two or more matches,
                            // InputArguments stays unset and nothing is added to
                            // mapNodeIdToInputArgs.
                            List<UFUATagPrototype> inputPrototypes = new XPQuery<UFUATagPrototype>(uow).AsParallel().Where(scope.MatchesTagPrototypeByName).ToList();
                            if (inputPrototypes.Count == 1)
                            {
                                UFUATagPrototype inputPrototype = inputPrototypes[0];
                                // The arguments property takes its NodeId from the matched
                                // prototype's guid, not from the method, so its id follows that
                                // prototype record.
                                methodState.InputArguments = new PropertyState<Argument[]>(methodState);
                                methodState.InputArguments.NodeId = FromGuidToNodeId(inputPrototype.NodeId);
                                methodState.InputArguments.BrowseName = ResourceDecryptor.GetResourceString(212);
                                methodState.InputArguments.DisplayName = methodState.InputArguments.BrowseName.Name;
                                methodState.InputArguments.TypeDefinitionId = VariableTypeIds.PropertyType;
                                methodState.InputArguments.ReferenceTypeId = ReferenceTypeIds.HasProperty;
                                methodState.InputArguments.DataType = DataTypeIds.Argument;
                                // ValueRank 1 makes the property a one-dimensional array of
                                // Argument structures, one entry for each prototype member.
                                methodState.InputArguments.ValueRank = 1;

                                List<Argument> inputArguments = new List<Argument>();
                                // Members are sorted by Oid before they become arguments. The
                                // position of each argument in the array therefore follows the
                                // order in which the member records were stored.
                                foreach (UFUATag member in inputPrototype.Members.AsParallel().OrderBy(DelegateCache.Instance.GetTagOid).ToList())
                                {
                                    Argument argument = new Argument { Name = member.Name, Description = member.Description };
                                    // Each of the twelve model data types maps to the matching OPC
                                    // UA DataTypeId. A null DataType, or any value outside these
                                    // cases, leaves argument.DataType at the value Argument starts
                                    // with.
                                    DataType? memberDataType = member.DataType;
                                    if (memberDataType.HasValue)
                                    {
                                        switch (memberDataType.Value)
                                        {
                                            case DataType.Boolean: argument.DataType = DataTypeIds.Boolean; break;
                                            case DataType.SByte: argument.DataType = DataTypeIds.SByte; break;
                                            case DataType.Byte: argument.DataType = DataTypeIds.Byte; break;
                                            case DataType.Int16: argument.DataType = DataTypeIds.Int16; break;
                                            case DataType.UInt16: argument.DataType = DataTypeIds.UInt16; break;
                                            case DataType.Int32: argument.DataType = DataTypeIds.Int32; break;
                                            case DataType.UInt32: argument.DataType = DataTypeIds.UInt32; break;
                                            case DataType.Int64: argument.DataType = DataTypeIds.Int64; break;
                                            case DataType.UInt64: argument.DataType = DataTypeIds.UInt64; break;
                                            case DataType.Float: argument.DataType = DataTypeIds.Float; break;
                                            case DataType.Double: argument.DataType = DataTypeIds.Double; break;
                                            case DataType.String: argument.DataType = DataTypeIds.String; break;
                                        }
                                    }
                                    // A member with ArrayDimension 0 becomes a scalar argument
                                    // with ValueRank -1 and no dimensions. A member with, for
                                    // example, ArrayDimension 4 becomes a one-dimensional argument
                                    // with ArrayDimensions [4].
                                    if (member.ArrayDimension == 0)
                                    {
                                        argument.ValueRank = -1;
                                        argument.ArrayDimensions = null;
                                    }
                                    else
                                    {
                                        argument.ValueRank = 1;
                                        List<uint> dimensions = new List<uint>(1);
                                        dimensions.Add(member.ArrayDimension);
                                        argument.ArrayDimensions = new UInt32Collection(dimensions);
                                    }
                                    inputArguments.Add(argument);
                                }
                                methodState.InputArguments.Value = inputArguments.ToArray();
                                // The finished input array is also stored under the method's
                                // NodeId, so it can be looked up by that id apart from the
                                // property node.
                                mapNodeIdToInputArgs.Add(methodState.NodeId, methodState.InputArguments.Value);
                            }

                            // Output arguments follow the same rules as input arguments, but the
                            // prototype is matched with scope.MatchesTagPrototypeOwner. Again
                            // exactly one match is needed, or OutputArguments is left unset.
                            List<UFUATagPrototype> outputPrototypes = new XPQuery<UFUATagPrototype>(uow).AsParallel().Where(scope.MatchesTagPrototypeOwner).ToList();
                            if (outputPrototypes.Count == 1)
                            {
                                UFUATagPrototype outputPrototype = outputPrototypes[0];
                                methodState.OutputArguments = new PropertyState<Argument[]>(methodState);
                                methodState.OutputArguments.NodeId = FromGuidToNodeId(outputPrototype.NodeId);
                                methodState.OutputArguments.BrowseName = ResourceDecryptor.GetResourceString(244);
                                methodState.OutputArguments.DisplayName = methodState.OutputArguments.BrowseName.Name;
                                methodState.OutputArguments.TypeDefinitionId = VariableTypeIds.PropertyType;
                                methodState.OutputArguments.ReferenceTypeId = ReferenceTypeIds.HasProperty;
                                methodState.OutputArguments.DataType = DataTypeIds.Argument;
                                methodState.OutputArguments.ValueRank = 1;

                                List<Argument> outputArguments = new List<Argument>();
                                // Output members use the same Oid ordering, data type mapping and
                                // array rule as the input members above.
                                foreach (UFUATag member in outputPrototype.Members.AsParallel().OrderBy(DelegateCache.Instance.GetTagOid).ToList())
                                {
                                    Argument argument = new Argument { Name = member.Name, Description = member.Description };
                                    DataType? memberDataType = member.DataType;
                                    if (memberDataType.HasValue)
                                    {
                                        switch (memberDataType.Value)
                                        {
                                            case DataType.Boolean: argument.DataType = DataTypeIds.Boolean; break;
                                            case DataType.SByte: argument.DataType = DataTypeIds.SByte; break;
                                            case DataType.Byte: argument.DataType = DataTypeIds.Byte; break;
                                            case DataType.Int16: argument.DataType = DataTypeIds.Int16; break;
                                            case DataType.UInt16: argument.DataType = DataTypeIds.UInt16; break;
                                            case DataType.Int32: argument.DataType = DataTypeIds.Int32; break;
                                            case DataType.UInt32: argument.DataType = DataTypeIds.UInt32; break;
                                            case DataType.Int64: argument.DataType = DataTypeIds.Int64; break;
                                            case DataType.UInt64: argument.DataType = DataTypeIds.UInt64; break;
                                            case DataType.Float: argument.DataType = DataTypeIds.Float; break;
                                            case DataType.Double: argument.DataType = DataTypeIds.Double; break;
                                            case DataType.String: argument.DataType = DataTypeIds.String; break;
                                        }
                                    }
                                    if (member.ArrayDimension == 0)
                                    {
                                        argument.ValueRank = -1;
                                        argument.ArrayDimensions = null;
                                    }
                                    else
                                    {
                                        argument.ValueRank = 1;
                                        List<uint> dimensions = new List<uint>(1);
                                        dimensions.Add(member.ArrayDimension);
                                        argument.ArrayDimensions = new UInt32Collection(dimensions);
                                    }
                                    outputArguments.Add(argument);
                                }
                                methodState.OutputArguments.Value = outputArguments.ToArray();
                                // The output array is stored under the method's NodeId in a
                                // separate table from the input array.
                                mapNodeIdToOutputArgs.Add(methodState.NodeId, methodState.OutputArguments.Value);
                            }
                        }

                        // With a parent, the method becomes the parent's child. A BaseObjectState
                        // parent gets its ReferenceTypeId set to HasComponent each time a child is
                        // added. Without a parent, the method holds an inverse Organizes reference
                        // to the given reference node.
                        if (parent != null)
                        {
                            if (parent is BaseObjectState)
                                ((BaseObjectState)parent).ReferenceTypeId = ReferenceTypeIds.HasComponent;
                            parent.AddChild(methodState);
                        }
                        else
                        {
                            methodState.AddReference(ReferenceTypeIds.Organizes, true, reference);
                        }
                        // Every call on this method node is routed to this.OnMethodCall.
                        methodState.OnCallMethod = new GenericMethodCalledEventHandler(this.OnMethodCall);

                        // Only nodes outside type building enter mapNodeIdToNodeState, which is
                        // the table the duplicate check at the top reads.
                        if (!scope.creatingType)
                            mapNodeIdToNodeState.Add(methodState.NodeId, methodState);

                        // A method built with a null NodeId, which assignNodeIds can leave, is
                        // skipped here, so dynamic settings are only recorded under a real id.
                        if (!string.IsNullOrEmpty(tag.DynamicSettings) && !NodeId.IsNull(methodState.NodeId))
                            dynamicSettingsByNodeId.Add(methodState.NodeId, tag.DynamicSettings);

                        // The method is added to the views even when creatingType is set; only the
                        // map registration above depends on that flag.
                        AddTagToViews(tag, methodState);
                        return methodState;

                    case ModelType.Object:
                        // The default of null means CreateObject chooses the object's id unless
                        // the condition below supplies the tag's guid-based id.
                        NodeId objectNodeId = null;
                        // When objectNodeId stays null, CreateObject receives no explicit id. This
                        // happens only for a child of a non-reserved parent while the tag is built
                        // inside an object.
                        if (parent == null || IsReservedFolder(parent) || !insideObject)
                            objectNodeId = FromGuidToNodeId(tag.NodeId);

                        // prototypesInBuild holds the prototype names currently being built. If the
                        // same name appears again, the prototype contains itself, and the check
                        // stops the recursion with a warning.
                        if (prototypesInBuild.Contains(tag.PrototypeName))
                        {
                            Logger.WriteToEventLog(Properties.Resources.LoggerSource,
                                String.Format(Properties.Resources.PrototypeModelIsRecursive, tag.PrototypeName, tag.Name), EventLogEntryType.Warning, LoggerDestination.EventLog);
                            return null;
                        }

                        // baseObject is declared outside the try so that it is still in scope
                        // after the finally block has cleaned up.
                        BaseObjectState baseObject = null;
                        try
                        {
                            // The finally block removes the prototype name even if CreateObject
                            // throws. Without it the name would stay in prototypesInBuild, and
                            // every later build of that prototype would be rejected as recursive.
                            prototypesInBuild.Add(tag.PrototypeName);
                            baseObject = CreateObject(tag, parent, objectNodeId, scope.creatingType, forceRetentive);
                        }
                        finally
                        {
                            prototypesInBuild.Remove(tag.PrototypeName);
                        }

                        // A null from CreateObject is passed straight back to the caller. Nothing
                        // has been linked or registered at that point.
                        if (baseObject == null)
                            return null;

                        // An object is linked by the same rule as a method: an inverse Organizes
                        // reference when there is no parent, otherwise a HasComponent child of the
                        // parent.
                        if (parent == null)
                        {
                            baseObject.AddReference(ReferenceTypeIds.Organizes, true, reference);
                        }
                        else
                        {
                            if (parent is BaseObjectState)
                                ((BaseObjectState)parent).ReferenceTypeId = ReferenceTypeIds.HasComponent;
                            parent.AddChild(baseObject);
                        }

                        if (!scope.creatingType)
                        {
                            // A real object is added as a predefined node, entered in
                            // mapNodeIdToNodeState under its own NodeId, and registered by name.
                            // Type builds skip all three steps.
                            AddPredefinedNode(SystemContext, baseObject);
                            mapNodeIdToNodeState.Add(baseObject.NodeId, baseObject);
                            RegisterNodeName(baseObject);

                            // When no explicit id was passed, the object's NodeId came from
                            // CreateObject. The tag's guid-based id is then also mapped to the
                            // same object, so a lookup by either id finds it. Prototype members
                            // skip this second entry.
                            if (!tag.IsPrototypeMember && objectNodeId == null)
                                mapNodeIdToNodeState.Add(FromGuidToNodeId(tag.NodeId), baseObject);

                            // A separate unit of work looks up the prototype by name only to fill
                            // the member-order cache. It does not change the object that was just
                            // built.
                            using (UnitOfWork uow = new UnitOfWork(UFUAServer.DefaultDataLayer))
                            {
                                PrototypeNameMatcher prototypeMatcher = new PrototypeNameMatcher();
                                prototypeMatcher.prototypeName = tag.PrototypeName;
                                List<UFUATagPrototype> prototypes = new XPQuery<UFUATagPrototype>(uow).AsParallel().Where(prototypeMatcher.MatchesPrototypeName).ToList();
                                // Only the first matching prototype is used. Member ordering is
                                // computed once per prototype NodeId and cached in
                                // memberOrderByType.
                                if (prototypes.Count > 0)
                                {
                                    UFUATagPrototype prototype = prototypes[0];
                                    if (!memberOrderByType.ContainsKey(FromGuidToNodeId(prototype.NodeId)))
                                    {
                                        memberOrderByType.Add(FromGuidToNodeId(prototype.NodeId), new Dictionary<string, int>());
                                        AssignMemberOrder(prototype, memberOrderByType[FromGuidToNodeId(prototype.NodeId)]);
                                    }
                                }
                            }

                            // A non-retentive object driven by dynamic settings, not forced
                            // retentive, starts with every node flagged
                            // UncertainInitialValue until real data arrives.
                            if (!forceRetentive && !tag.IsRetentive && !string.IsNullOrEmpty(tag.DynamicSettings))
                                SetNodeStatusRecursive(baseObject.NodeId, StatusCodes.UncertainInitialValue, false);
                        }

                        // Views receive the object in every case that reaches this point,
                        // including type builds.
                        AddTagToViews(tag, baseObject);
                        return baseObject;

                    default:
                        break;
                }
            }

            // Only variable kinds reach this point. The NodeId is always derived from the tag's
            // guid, even when assignNodeIds is set, and that id is then passed on to Create.
            BaseDataVariableState nVariable = scope.variable;
            nVariable.NodeId = FromGuidToNodeId(tag.NodeId);
            nVariable.SymbolicName = tag.Name;
            nVariable.ReferenceTypeId = ReferenceTypeIds.HasComponent;
            // The browse name is the tag name qualified with this manager's namespace.
            // HasComponent is set as the reference type before the node is linked to a parent.
            nVariable.Create(SystemContext, nVariable.NodeId, new QualifiedName(tag.Name, NamespaceIndex), null, assignNodeIds);

            // For nodes inside an object, the name built from the tag and reference is mapped to
            // the variable's NodeId. Both maps keep their first entry and are never overwritten.
            if (!scope.creatingType && insideObject && !NodeId.IsNull(reference))
            {
                // BuildTagNodeId combines the tag with the reference node, and the resulting id's
                // string form becomes the lookup name for this variable.
                NodeId tagNodeId = BuildTagNodeId(tag, reference, true);
                if (!nameByNode.ContainsKey(tagNodeId))
                    nameByNode.Add(tagNodeId, tagNodeId.ToString());
                if (!nodeIdByName.ContainsKey(nameByNode[tagNodeId]))
                    nodeIdByName.Add(nameByNode[tagNodeId], nVariable.NodeId);
            }

            // Each variable kind gets its own optional properties. When a property cannot be
            // filled, any child of that name that already exists only has its NodeId rebuilt by
            // ConstructIdForComponent, so its id still matches its place under this node.
            modelType = tag.ModelType;
            if (modelType == ModelType.MultiStateDiscrete)
            {
                MultiStateDiscreteState multiState = nVariable as MultiStateDiscreteState;
                // Enum strings are filtered with MatchesEnumTag and sorted by Oid, and the array
                // keeps that order. For example, strings stored as Low, Mid, High in Oid order
                // become EnumStrings [Low, Mid, High].
                List<UFUAEnumString> stateStrings = enumStrings.Where(scope.MatchesEnumTag).OrderBy(DelegateCache.Instance.GetEnumStringOid).ToList();
                if (stateStrings.Count > 0)
                {
                    multiState.EnumStrings = new PropertyState<LocalizedText[]>(multiState);
                    multiState.EnumStrings.ReferenceTypeId = ReferenceTypeIds.HasProperty;
                    multiState.EnumStrings.ModellingRuleId = null;
                    multiState.EnumStrings.TypeDefinitionId = VariableTypeIds.PropertyType;
                    multiState.EnumStrings.SymbolicName = ResourceDecryptor.GetResourceString(278);
                    multiState.EnumStrings.BrowseName = ResourceDecryptor.GetResourceString(278);
                    multiState.EnumStrings.DisplayName = ResourceDecryptor.GetResourceString(278);
                    multiState.EnumStrings.Description = null;
                    multiState.EnumStrings.WriteMask = AttributeWriteMask.None;
                    multiState.EnumStrings.UserWriteMask = AttributeWriteMask.None;
                    multiState.EnumStrings.DataType = DataTypeIds.LocalizedText;
                    multiState.EnumStrings.ValueRank = 1;
                    multiState.EnumStrings.ArrayDimensions = null;
                    // AccessLevel 1 sets only the OPC UA CurrentRead bit, so clients can read the
                    // enum strings but never write them. The other built properties below use the
                    // same setting.
                    multiState.EnumStrings.AccessLevel = 1;
                    multiState.EnumStrings.UserAccessLevel = 1;
                    // A MinimumSamplingInterval of -1 is the OPC UA value for an indeterminate
                    // sampling interval.
                    multiState.EnumStrings.MinimumSamplingInterval = -1;
                    multiState.EnumStrings.Historizing = false;
                    multiState.EnumStrings.NodeId = ModelUtils.ConstructIdForComponent(multiState.EnumStrings, NamespaceIndex);
                    multiState.EnumStrings.OnReadValue = new NodeValueEventHandler(this.OnReadLocalizedTextValue);

                    LocalizedText[] texts = new LocalizedText[stateStrings.Count];
                    for (int i = 0; i < stateStrings.Count; i++)
                    {
                        // Each entry uses the stored string data both as the key and as the text,
                        // with an empty locale.
                        texts[i] = new LocalizedText(stateStrings[i].Data, string.Empty, stateStrings[i].Data, null);
                    }
                    multiState.EnumStrings.Value = texts;
                    // The property timestamp comes from the tag's SettingsTimeStamp, not from the
                    // current time, so it reflects when the settings last changed.
                    multiState.EnumStrings.Timestamp = tag.SettingsTimeStamp;
                }
                else if (multiState.EnumStrings != null)
                {
                    multiState.EnumStrings.NodeId = ModelUtils.ConstructIdForComponent(multiState.EnumStrings, NamespaceIndex);
                }
            }
            else if (modelType == ModelType.TwoStateDiscrete)
            {
                TwoStateDiscreteState state = nVariable as TwoStateDiscreteState;
                // Two-state tags use MatchesEnumTagOid, and at least two strings are required.
                // After sorting by Oid, the first string becomes FalseState and the second becomes
                // TrueState; any further strings are ignored. For example, Off at Oid 5 and On at
                // Oid 9 give FalseState Off and TrueState On.
                List<UFUAEnumString> stateStrings = enumStrings.Where(scope.MatchesEnumTagOid).OrderBy(DelegateCache.Instance.GetEnumStringOid).ToList();
                if (stateStrings.Count >= 2)
                {
                    state.TrueState = new PropertyState<LocalizedText>(state);
                    state.TrueState.ReferenceTypeId = ReferenceTypeIds.HasProperty;
                    state.TrueState.ModellingRuleId = null;
                    state.TrueState.TypeDefinitionId = VariableTypeIds.PropertyType;
                    state.TrueState.SymbolicName = ResourceDecryptor.GetResourceString(304);
                    state.TrueState.BrowseName = ResourceDecryptor.GetResourceString(304);
                    state.TrueState.DisplayName = ResourceDecryptor.GetResourceString(304);
                    state.TrueState.Description = null;
                    state.TrueState.WriteMask = AttributeWriteMask.None;
                    state.TrueState.UserWriteMask = AttributeWriteMask.None;
                    state.TrueState.DataType = DataTypeIds.LocalizedText;
                    state.TrueState.ValueRank = -1;
                    state.TrueState.ArrayDimensions = null;
                    state.TrueState.AccessLevel = 1;
                    state.TrueState.UserAccessLevel = 1;
                    state.TrueState.MinimumSamplingInterval = -1;
                    state.TrueState.Historizing = false;
                    state.TrueState.NodeId = ModelUtils.ConstructIdForComponent(state.TrueState, NamespaceIndex);
                    state.TrueState.Value = new LocalizedText(stateStrings[1].Data, string.Empty, stateStrings[1].Data);
                    state.TrueState.Timestamp = tag.SettingsTimeStamp;
                    state.TrueState.OnReadValue = new NodeValueEventHandler(this.OnReadLocalizedTextValue);

                    state.FalseState = new PropertyState<LocalizedText>(state);
                    state.FalseState.ReferenceTypeId = ReferenceTypeIds.HasProperty;
                    state.FalseState.ModellingRuleId = null;
                    state.FalseState.TypeDefinitionId = VariableTypeIds.PropertyType;
                    state.FalseState.SymbolicName = ResourceDecryptor.GetResourceString(326);
                    state.FalseState.BrowseName = ResourceDecryptor.GetResourceString(326);
                    state.FalseState.DisplayName = ResourceDecryptor.GetResourceString(326);
                    state.FalseState.Description = null;
                    state.FalseState.WriteMask = AttributeWriteMask.None;
                    state.FalseState.UserWriteMask = AttributeWriteMask.None;
                    state.FalseState.DataType = DataTypeIds.LocalizedText;
                    state.FalseState.ValueRank = -1;
                    state.FalseState.ArrayDimensions = null;
                    state.FalseState.AccessLevel = 1;
                    state.FalseState.UserAccessLevel = 1;
                    state.FalseState.MinimumSamplingInterval = -1;
                    state.FalseState.Historizing = false;
                    state.FalseState.NodeId = ModelUtils.ConstructIdForComponent(state.FalseState, NamespaceIndex);
                    state.FalseState.Value = new LocalizedText(stateStrings[0].Data, string.Empty, stateStrings[0].Data);
                    state.FalseState.Timestamp = tag.SettingsTimeStamp;
                    state.FalseState.OnReadValue = new NodeValueEventHandler(this.OnReadLocalizedTextValue);
                }
                else
                {
                    // With fewer than two strings, no new labels are created. Any existing
                    // TrueState or FalseState child only has its NodeId rebuilt.
                    if (state.TrueState != null)
                        state.TrueState.NodeId = ModelUtils.ConstructIdForComponent(state.TrueState, NamespaceIndex);
                    if (state.FalseState != null)
                        state.FalseState.NodeId = ModelUtils.ConstructIdForComponent(state.FalseState, NamespaceIndex);
                }
            }
            else if (modelType == ModelType.Item)
            {
                // Only Float and Double items get a ValuePrecision property. Every other data
                // type, and a null DataType, gets none.
                DataItemState dataItem = nVariable as DataItemState;
                DataType? itemDataType = tag.DataType;
                if (itemDataType == DataType.Float || itemDataType == DataType.Double)
                {
                    dataItem.ValuePrecision = new PropertyState<double>(dataItem);
                    dataItem.ValuePrecision.ReferenceTypeId = ReferenceTypeIds.HasProperty;
                    dataItem.ValuePrecision.ModellingRuleId = null;
                    dataItem.ValuePrecision.TypeDefinitionId = VariableTypeIds.PropertyType;
                    dataItem.ValuePrecision.SymbolicName = ResourceDecryptor.GetResourceString(350);
                    dataItem.ValuePrecision.BrowseName = ResourceDecryptor.GetResourceString(350);
                    dataItem.ValuePrecision.DisplayName = ResourceDecryptor.GetResourceString(350);
                    dataItem.ValuePrecision.Description = null;
                    dataItem.ValuePrecision.WriteMask = AttributeWriteMask.None;
                    dataItem.ValuePrecision.UserWriteMask = AttributeWriteMask.None;
                    dataItem.ValuePrecision.DataType = DataTypeIds.Double;
                    dataItem.ValuePrecision.ValueRank = -1;
                    dataItem.ValuePrecision.ArrayDimensions = null;
                    dataItem.ValuePrecision.AccessLevel = 1;
                    dataItem.ValuePrecision.UserAccessLevel = 1;
                    dataItem.ValuePrecision.MinimumSamplingInterval = -1;
                    dataItem.ValuePrecision.Historizing = false;
                    dataItem.ValuePrecision.NodeId = ModelUtils.ConstructIdForComponent(dataItem.ValuePrecision, NamespaceIndex);
                    // ValuePrecision is fixed at 6 for every float or double item. No tag setting
                    // feeds this value.
                    dataItem.ValuePrecision.Value = 6d;
                    dataItem.ValuePrecision.Timestamp = tag.SettingsTimeStamp;
                }
                else if (dataItem.ValuePrecision != null)
                {
                    dataItem.ValuePrecision.NodeId = ModelUtils.ConstructIdForComponent(dataItem.ValuePrecision, NamespaceIndex);
                }

                // A Definition property is created when either DynamicSettings or Description has
                // text. If both are empty, only an existing Definition child is renumbered.
                if (!string.IsNullOrEmpty(tag.DynamicSettings) || !string.IsNullOrEmpty(tag.Description))
                {
                    dataItem.Definition = new PropertyState<string>(dataItem);
                    dataItem.Definition.ReferenceTypeId = ReferenceTypeIds.HasProperty;
                    dataItem.Definition.ModellingRuleId = null;
                    dataItem.Definition.TypeDefinitionId = VariableTypeIds.PropertyType;
                    dataItem.Definition.SymbolicName = ResourceDecryptor.GetResourceString(382);
                    dataItem.Definition.BrowseName = ResourceDecryptor.GetResourceString(382);
                    dataItem.Definition.DisplayName = ResourceDecryptor.GetResourceString(382);
                    dataItem.Definition.Description = null;
                    dataItem.Definition.WriteMask = AttributeWriteMask.None;
                    dataItem.Definition.UserWriteMask = AttributeWriteMask.None;
                    dataItem.Definition.DataType = DataTypeIds.String;
                    dataItem.Definition.ValueRank = -1;
                    dataItem.Definition.ArrayDimensions = null;
                    dataItem.Definition.AccessLevel = 1;
                    dataItem.Definition.UserAccessLevel = 1;
                    dataItem.Definition.MinimumSamplingInterval = -1;
                    dataItem.Definition.Historizing = false;
                    dataItem.Definition.NodeId = ModelUtils.ConstructIdForComponent(dataItem.Definition, NamespaceIndex);
                    // DynamicSettings takes precedence over Description. A tag with both set shows
                    // its dynamic settings text, and Description only appears here when
                    // DynamicSettings is empty.
                    dataItem.Definition.Value = !string.IsNullOrEmpty(tag.DynamicSettings) ? tag.DynamicSettings : tag.Description;
                    dataItem.Definition.Timestamp = tag.SettingsTimeStamp;
                }
                else if (dataItem.Definition != null)
                {
                    dataItem.Definition.NodeId = ModelUtils.ConstructIdForComponent(dataItem.Definition, NamespaceIndex);
                }
            }
            else if (modelType == ModelType.AnalogItem)
            {
                // Analog items repeat the ValuePrecision rule for Item tags. The cast to
                // DataItemState succeeds because AnalogItemState derives from DataItemState in the
                // OPC UA SDK.
                DataItemState dataItem = nVariable as DataItemState;
                DataType? itemDataType = tag.DataType;
                if (itemDataType == DataType.Float || itemDataType == DataType.Double)
                {
                    dataItem.ValuePrecision = new PropertyState<double>(dataItem);
                    dataItem.ValuePrecision.ReferenceTypeId = ReferenceTypeIds.HasProperty;
                    dataItem.ValuePrecision.ModellingRuleId = null;
                    dataItem.ValuePrecision.TypeDefinitionId = VariableTypeIds.PropertyType;
                    dataItem.ValuePrecision.SymbolicName = ResourceDecryptor.GetResourceString(350);
                    dataItem.ValuePrecision.BrowseName = ResourceDecryptor.GetResourceString(350);
                    dataItem.ValuePrecision.DisplayName = ResourceDecryptor.GetResourceString(350);
                    dataItem.ValuePrecision.Description = null;
                    dataItem.ValuePrecision.WriteMask = AttributeWriteMask.None;
                    dataItem.ValuePrecision.UserWriteMask = AttributeWriteMask.None;
                    dataItem.ValuePrecision.DataType = DataTypeIds.Double;
                    dataItem.ValuePrecision.ValueRank = -1;
                    dataItem.ValuePrecision.ArrayDimensions = null;
                    dataItem.ValuePrecision.AccessLevel = 1;
                    dataItem.ValuePrecision.UserAccessLevel = 1;
                    dataItem.ValuePrecision.MinimumSamplingInterval = -1;
                    dataItem.ValuePrecision.Historizing = false;
                    dataItem.ValuePrecision.NodeId = ModelUtils.ConstructIdForComponent(dataItem.ValuePrecision, NamespaceIndex);
                    dataItem.ValuePrecision.Value = 6d;
                    dataItem.ValuePrecision.Timestamp = tag.SettingsTimeStamp;
                }
                else if (dataItem.ValuePrecision != null)
                {
                    dataItem.ValuePrecision.NodeId = ModelUtils.ConstructIdForComponent(dataItem.ValuePrecision, NamespaceIndex);
                }

                AnalogItemState analogItem = nVariable as AnalogItemState;
                // Unlike Item tags, an analog tag gets its Definition, ranges and units only when
                // it names an engineering unit. Without one, the else branch only renumbers
                // children that already exist.
                if (!string.IsNullOrEmpty(tag.UFUAEngineeringUnit))
                {
                    if (!string.IsNullOrEmpty(tag.DynamicSettings) || !string.IsNullOrEmpty(tag.Description))
                    {
                        analogItem.Definition = new PropertyState<string>(analogItem);
                        analogItem.Definition.ReferenceTypeId = ReferenceTypeIds.HasProperty;
                        analogItem.Definition.ModellingRuleId = null;
                        analogItem.Definition.TypeDefinitionId = VariableTypeIds.PropertyType;
                        analogItem.Definition.SymbolicName = ResourceDecryptor.GetResourceString(382);
                        analogItem.Definition.BrowseName = ResourceDecryptor.GetResourceString(382);
                        analogItem.Definition.DisplayName = ResourceDecryptor.GetResourceString(382);
                        analogItem.Definition.Description = null;
                        analogItem.Definition.WriteMask = AttributeWriteMask.None;
                        analogItem.Definition.UserWriteMask = AttributeWriteMask.None;
                        analogItem.Definition.DataType = DataTypeIds.String;
                        analogItem.Definition.ValueRank = -1;
                        analogItem.Definition.ArrayDimensions = null;
                        analogItem.Definition.AccessLevel = 1;
                        analogItem.Definition.UserAccessLevel = 1;
                        analogItem.Definition.MinimumSamplingInterval = -1;
                        analogItem.Definition.Historizing = false;
                        analogItem.Definition.NodeId = ModelUtils.ConstructIdForComponent(analogItem.Definition, NamespaceIndex);
                        analogItem.Definition.Value = !string.IsNullOrEmpty(tag.DynamicSettings) ? tag.DynamicSettings : tag.Description;
                        analogItem.Definition.Timestamp = tag.SettingsTimeStamp;
                    }
                    else if (analogItem.Definition != null)
                    {
                        analogItem.Definition.NodeId = ModelUtils.ConstructIdForComponent(analogItem.Definition, NamespaceIndex);
                    }

                    using (UnitOfWork uow = new UnitOfWork(UFUAServer.DefaultDataLayer))
                    {
                        // The engineering unit is found with scope.MatchesEngineeringUnit, and
                        // only the first match is used for EURange, InstrumentRange and
                        // EngineeringUnits.
                        List<UFUAEngineeringUnit> units = new XPQuery<UFUAEngineeringUnit>(uow).AsParallel().Where(scope.MatchesEngineeringUnit).ToList();
                        if (units.Count > 0)
                        {
                            UFUAEngineeringUnit unit = units[0];

                            analogItem.EURange = new PropertyState<Range>(analogItem);
                            analogItem.EURange.ReferenceTypeId = ReferenceTypeIds.HasProperty;
                            analogItem.EURange.ModellingRuleId = null;
                            analogItem.EURange.TypeDefinitionId = VariableTypeIds.PropertyType;
                            analogItem.EURange.SymbolicName = ResourceDecryptor.GetResourceString(406);
                            analogItem.EURange.BrowseName = ResourceDecryptor.GetResourceString(406);
                            analogItem.EURange.DisplayName = ResourceDecryptor.GetResourceString(406);
                            analogItem.EURange.Description = null;
                            analogItem.EURange.WriteMask = AttributeWriteMask.None;
                            analogItem.EURange.UserWriteMask = AttributeWriteMask.None;
                            analogItem.EURange.DataType = DataTypeIds.Range;
                            analogItem.EURange.ValueRank = -1;
                            analogItem.EURange.ArrayDimensions = null;
                            analogItem.EURange.AccessLevel = 1;
                            analogItem.EURange.UserAccessLevel = 1;
                            analogItem.EURange.MinimumSamplingInterval = -1;
                            analogItem.EURange.Historizing = false;
                            analogItem.EURange.NodeId = ModelUtils.ConstructIdForComponent(analogItem.EURange, NamespaceIndex);
                            // OPC UA's Range constructor takes the high value first, so
                            // EURangeHigh is passed before EURangeLow.
                            analogItem.EURange.Value = new Range(unit.EURangeHigh.Value, unit.EURangeLow.Value);
                            analogItem.EURange.Timestamp = tag.SettingsTimeStamp;

                            // InstrumentRange is added only when the unit's IsValidInstrumentRange
                            // check passes. Otherwise an existing InstrumentRange child is only
                            // renumbered.
                            if (unit.IsValidInstrumentRange())
                            {
                                analogItem.InstrumentRange = new PropertyState<Range>(analogItem);
                                analogItem.InstrumentRange.ReferenceTypeId = ReferenceTypeIds.HasProperty;
                                analogItem.InstrumentRange.ModellingRuleId = null;
                                analogItem.InstrumentRange.TypeDefinitionId = VariableTypeIds.PropertyType;
                                analogItem.InstrumentRange.SymbolicName = ResourceDecryptor.GetResourceString(424);
                                analogItem.InstrumentRange.BrowseName = ResourceDecryptor.GetResourceString(424);
                                analogItem.InstrumentRange.DisplayName = ResourceDecryptor.GetResourceString(424);
                                analogItem.InstrumentRange.Description = null;
                                analogItem.InstrumentRange.WriteMask = AttributeWriteMask.None;
                                analogItem.InstrumentRange.UserWriteMask = AttributeWriteMask.None;
                                analogItem.InstrumentRange.DataType = DataTypeIds.Range;
                                analogItem.InstrumentRange.ValueRank = -1;
                                analogItem.InstrumentRange.ArrayDimensions = null;
                                analogItem.InstrumentRange.AccessLevel = 1;
                                analogItem.InstrumentRange.UserAccessLevel = 1;
                                analogItem.InstrumentRange.MinimumSamplingInterval = -1;
                                analogItem.InstrumentRange.Historizing = false;
                                analogItem.InstrumentRange.NodeId = ModelUtils.ConstructIdForComponent(analogItem.InstrumentRange, NamespaceIndex);
                                analogItem.InstrumentRange.Value = new Range(unit.InstrumentRangeHigh.Value, unit.InstrumentRangeLow.Value);
                                analogItem.InstrumentRange.Timestamp = tag.SettingsTimeStamp;
                            }
                            else if (analogItem.InstrumentRange != null)
                            {
                                analogItem.InstrumentRange.NodeId = ModelUtils.ConstructIdForComponent(analogItem.InstrumentRange, NamespaceIndex);
                            }

                            analogItem.EngineeringUnits = new PropertyState<EUInformation>(analogItem);
                            analogItem.EngineeringUnits.ReferenceTypeId = ReferenceTypeIds.HasProperty;
                            analogItem.EngineeringUnits.ModellingRuleId = null;
                            analogItem.EngineeringUnits.TypeDefinitionId = VariableTypeIds.PropertyType;
                            analogItem.EngineeringUnits.SymbolicName = ResourceDecryptor.GetResourceString(458);
                            analogItem.EngineeringUnits.BrowseName = ResourceDecryptor.GetResourceString(458);
                            analogItem.EngineeringUnits.DisplayName = ResourceDecryptor.GetResourceString(458);
                            analogItem.EngineeringUnits.Description = null;
                            analogItem.EngineeringUnits.WriteMask = AttributeWriteMask.None;
                            analogItem.EngineeringUnits.UserWriteMask = AttributeWriteMask.None;
                            analogItem.EngineeringUnits.DataType = DataTypeIds.EUInformation;
                            analogItem.EngineeringUnits.ValueRank = -1;
                            analogItem.EngineeringUnits.ArrayDimensions = null;
                            analogItem.EngineeringUnits.AccessLevel = 1;
                            analogItem.EngineeringUnits.UserAccessLevel = 1;
                            analogItem.EngineeringUnits.MinimumSamplingInterval = -1;
                            analogItem.EngineeringUnits.Historizing = false;
                            analogItem.EngineeringUnits.NodeId = ModelUtils.ConstructIdForComponent(analogItem.EngineeringUnits, NamespaceIndex);

                            EUInformation euInformation;
                            // A unit with an empty name gets UnitId -1 and no display name. A
                            // named unit gets UnitId 0, its name as DisplayName, and a
                            // NamespaceUri taken from a resource string.
                            if (string.IsNullOrEmpty(unit.UnitName))
                                euInformation = new EUInformation { UnitId = -1 };
                            else
                                euInformation = new EUInformation { UnitId = 0, DisplayName = unit.UnitName, NamespaceUri = ResourceDecryptor.GetResourceString(22) };
                            analogItem.EngineeringUnits.Value = euInformation;
                            analogItem.EngineeringUnits.Timestamp = tag.SettingsTimeStamp;
                        }
                        else
                        {
                            // When no unit matches the tag's unit name, existing unit children are
                            // only renumbered, and a warning names the missing unit and the tag.
                            if (analogItem.EURange != null)
                                analogItem.EURange.NodeId = ModelUtils.ConstructIdForComponent(analogItem.EURange, NamespaceIndex);
                            if (analogItem.InstrumentRange != null)
                                analogItem.InstrumentRange.NodeId = ModelUtils.ConstructIdForComponent(analogItem.InstrumentRange, NamespaceIndex);
                            if (analogItem.EngineeringUnits != null)
                                analogItem.EngineeringUnits.NodeId = ModelUtils.ConstructIdForComponent(analogItem.EngineeringUnits, NamespaceIndex);

                            Logger.WriteToEventLog(Properties.Resources.LoggerSource,
                                String.Format(Properties.Resources.EngineeringUnitNotFound, tag.UFUAEngineeringUnit, tag.GetRelativeName(false)), EventLogEntryType.Warning, LoggerDestination.EventLog);
                        }

                        // Two or more matching units still leave the first one in use. The
                        // duplicate name is reported only once for each run of this manager.
                        if (units.Count > 1)
                        {
                            // warnedUnitNames works as a set of names that have already been
                            // warned about, so each duplicate unit name is logged only once.
                            if (warnedUnitNames == null)
                                warnedUnitNames = new List<string>();
                            if (!warnedUnitNames.Contains(units[0].Name))
                            {
                                warnedUnitNames.Add(units[0].Name);
                                Logger.WriteToEventLog(Properties.Resources.LoggerSource,
                                    String.Format(Properties.Resources.DuplicatedEngineeringUnits, units[0].Name), EventLogEntryType.Warning, LoggerDestination.EventLog);
                            }
                        }
                    }
                }
                else
                {
                    if (analogItem.EURange != null)
                        analogItem.EURange.NodeId = ModelUtils.ConstructIdForComponent(analogItem.EURange, NamespaceIndex);
                    if (analogItem.InstrumentRange != null)
                        analogItem.InstrumentRange.NodeId = ModelUtils.ConstructIdForComponent(analogItem.InstrumentRange, NamespaceIndex);
                    if (analogItem.EngineeringUnits != null)
                        analogItem.EngineeringUnits.NodeId = ModelUtils.ConstructIdForComponent(analogItem.EngineeringUnits, NamespaceIndex);
                }
            }

            // Variables are linked by the same parent rule as methods and objects.
            if (parent != null)
            {
                if (parent is BaseObjectState)
                    ((BaseObjectState)parent).ReferenceTypeId = ReferenceTypeIds.HasComponent;
                parent.AddChild(nVariable);
            }
            else
            {
                nVariable.AddReference(ReferenceTypeIds.Organizes, true, reference);
            }

            nVariable.Description = tag.Description;
            // The twelve model data types map to OPC UA DataTypeIds. A null DataType, or one
            // outside the list, leaves nVariable.DataType as Create left it.
            DataType? dataType = tag.DataType;
            if (dataType.HasValue)
            {
                switch (dataType.Value)
                {
                    case DataType.Boolean: nVariable.DataType = DataTypeIds.Boolean; break;
                    case DataType.SByte: nVariable.DataType = DataTypeIds.SByte; break;
                    case DataType.Byte: nVariable.DataType = DataTypeIds.Byte; break;
                    case DataType.Int16: nVariable.DataType = DataTypeIds.Int16; break;
                    case DataType.UInt16: nVariable.DataType = DataTypeIds.UInt16; break;
                    case DataType.Int32: nVariable.DataType = DataTypeIds.Int32; break;
                    case DataType.UInt32: nVariable.DataType = DataTypeIds.UInt32; break;
                    case DataType.Int64: nVariable.DataType = DataTypeIds.Int64; break;
                    case DataType.UInt64: nVariable.DataType = DataTypeIds.UInt64; break;
                    case DataType.Float: nVariable.DataType = DataTypeIds.Float; break;
                    case DataType.Double: nVariable.DataType = DataTypeIds.Double; break;
                    case DataType.String: nVariable.DataType = DataTypeIds.String; break;
                }
            }

            // The built-in type is resolved through the server's type tree from the DataType just
            // set. It drives value conversion, array creation, default values and the log entities
            // below.
            BuiltInType builtinType = TypeInfo.GetBuiltInType(nVariable.DataType, Server.TypeTree);

            // The initial value is chosen in this order: parsed InitialValue text; else an array
            // of ArrayDimension default elements; else an empty string for String tags; else the
            // built-in type's default. For example, a Double tag with ArrayDimension 3 and no
            // initial value gets a three-element array.
            if (!string.IsNullOrEmpty(tag.InitialValue))
            {
                try
                {
                    // The decimal and group separators come from fixed resource strings instead of
                    // the current culture, so ConvertValue parses InitialValue with these exact
                    // separators.
                    NumberFormatInfo numberFormat = new NumberFormatInfo
                    {
                        NumberDecimalSeparator = ResourceDecryptor.GetResourceString(494),
                        NumberGroupSeparator = ResourceDecryptor.GetResourceString(500)
                    };
                    nVariable.Value = ConvertValue(tag.InitialValue, builtinType, tag.ArrayDimension, numberFormat, false);
                }
                catch (Exception ex)
                {
                    // A conversion failure is logged as a warning and the build carries on. The
                    // default-value branches below are not taken, so the value stays as it was
                    // before this step.
                    Logger.WriteToEventLog(Properties.Resources.LoggerSource,
                        String.Format(Properties.Resources.FailedToSetInitalValueTag, tag.InitialValue, tag.GetRelativeName(false), ex.Message), EventLogEntryType.Warning, LoggerDestination.EventLog);
                }
            }
            else if (tag.ArrayDimension != 0)
            {
                nVariable.Value = TypeInfo.CreateArray(builtinType, new int[] { (int)tag.ArrayDimension });
            }
            else if (builtinType == BuiltInType.String)
            {
                nVariable.Value = string.Empty;
            }
            else
            {
                nVariable.Value = TypeInfo.GetDefaultValue(builtinType);
            }
            // The current UTC time is used as the timestamp unless a retained value restored below
            // replaces it.
            nVariable.Timestamp = DateTime.UtcNow;

            // The optional audit-enabled property is added only to scalar variables, and only when
            // AddOptionalProperties is on. Its value is read through scope.ReadAuditEnabled.
            if (tag.ArrayDimension == 0)
            {
                nVariable.ValueRank = -1;
                nVariable.ArrayDimensions = null;

                if (Properties.Settings.Default.AddOptionalProperties)
                {
                    BaseVariableState auditEnabledProperty = CreateProperty(nVariable, ResourceDecryptor.GetResourceString(506), false);
                    auditEnabledProperty.DataType = DataTypeIds.Boolean;
                    auditEnabledProperty.OnReadValue = new NodeValueEventHandler(scope.ReadAuditEnabled);
                }
            }
            else
            {
                // An array tag is declared one-dimensional. For example, ArrayDimension 10 gives
                // ValueRank 1 and ArrayDimensions [10].
                nVariable.ValueRank = 1;
                List<uint> dimensions = new List<uint>(1);
                dimensions.Add(tag.ArrayDimension);
                nVariable.ArrayDimensions = new ReadOnlyList<uint>(dimensions);
            }

            // A value is persisted for nodes forced retentive (members of a retentive object) and
            // for standalone retentive tags. Prototype members that are not forced retentive are
            // not persisted.
            if (forceRetentive || (!tag.IsPrototypeMember && tag.IsRetentive))
            {
                // Type builds never touch the tag logger, so only real nodes read or persist
                // retained values.
                if (!scope.creatingType)
                {
                    // InitTagLogger runs before tagLogger is used here. The statistics block below
                    // calls it again before its own use.
                    InitTagLogger();
                    UFUATagLogEntity tagLog = new UFUATagLogEntity
                    {
                        NodeId = nVariable.NodeId.ToString(),
                        TagName = ModelUtils.ConstructNameForComponent(nVariable),
                        Value = new DataValue(),
                        builtinType = builtinType,
                        arraySizeOneDimension = tag.ArrayDimension
                    };
                    // GetDataValue fills tagLog.Value when a stored value exists. On success the
                    // node takes the stored value, source timestamp and status, which replace the
                    // initial value and the UtcNow timestamp set above.
                    bool restored = tagLogger.GetDataValue(tagLog);
                    if (restored)
                    {
                        nVariable.Value = tagLog.Value.Value;
                        nVariable.Timestamp = tagLog.Value.SourceTimestamp;
                        nVariable.StatusCode = tagLog.Value.StatusCode;
                    }
                    // The indexer assignment replaces any earlier entry for the same NodeId
                    // instead of throwing.
                    tagLogEntities[nVariable.NodeId] = tagLog;
                    // Later changes to the node reach the tag logger through its StateChanged
                    // event.
                    nVariable.StateChanged += new NodeStateChangedHandler(this.OnNodeStateChangedTagLogger);
                    // When nothing was stored, the node is queued with QueueNodeChange so its
                    // current initial value enters the change path.
                    if (!restored)
                        QueueNodeChange(nVariable);
                }
            }
            else if (!string.IsNullOrEmpty(tag.DynamicSettings))
            {
                // A dynamic-settings tag that is not retained starts with status
                // UncertainInitialValue, so clients can tell it apart from a value that has been
                // confirmed.
                nVariable.StatusCode = StatusCodes.UncertainInitialValue;
            }

            // Statistics are built only for standalone tags outside type builds. hasStatisticsTags
            // records that at least one such tag exists.
            if (tag.EnableStatistics && !tag.IsPrototypeMember && !scope.creatingType)
            {
                TagLoggerStatisticsNodes statistics = new TagLoggerStatisticsNodes();
                statistics.Binding = scope;
                hasStatisticsTags = true;
                InitTagLogger();

                // A tag that is both retentive and statistics-enabled already has a log entity
                // from the retention step, so both features share that one entity. Otherwise the
                // entity is created here with the same StateChanged hookup and restore-or-queue
                // rule, but the restored value is not copied onto the node.
                if (!tagLogEntities.ContainsKey(statistics.Binding.variable.NodeId))
                {
                    UFUATagLogEntity tagLog = new UFUATagLogEntity
                    {
                        NodeId = statistics.Binding.variable.NodeId.ToString(),
                        TagName = ModelUtils.ConstructNameForComponent(statistics.Binding.variable),
                        Value = new DataValue(),
                        builtinType = builtinType,
                        arraySizeOneDimension = statistics.Binding.tag.ArrayDimension
                    };
                    tagLogEntities[statistics.Binding.variable.NodeId] = tagLog;
                    statistics.Binding.variable.StateChanged += new NodeStateChangedHandler(this.OnNodeStateChangedTagLogger);
                    if (!tagLogger.GetDataValue(tagLog))
                        QueueNodeChange(statistics.Binding.variable);
                }

                // enableStatistics is set on the shared entity, which may be the retention entity
                // from above.
                statistics.LogEntry = tagLogEntities[statistics.Binding.variable.NodeId];
                statistics.LogEntry.enableStatistics = true;

                // Each property is bound to the read handler matching its own statParams key.
                statistics.minState = CreateProperty(statistics.Binding.variable, StatisticsDefinitions.statParams[StatProps.Min], statistics.LogEntry.Min);
                statistics.maxState = CreateProperty(statistics.Binding.variable, StatisticsDefinitions.statParams[StatProps.Max], statistics.LogEntry.Max);
                statistics.averageState = CreateProperty(statistics.Binding.variable, StatisticsDefinitions.statParams[StatProps.Average], statistics.LogEntry.Average);
                statistics.countUpdatesState = CreateProperty(statistics.Binding.variable, StatisticsDefinitions.statParams[StatProps.CountUpdates], statistics.LogEntry.CountUpdates);
                TimeSpan totalTimeOn = statistics.LogEntry.TotalTimeOn;
                // TotalTimeOn is exposed as the TimeSpan's string form with DataType String. For
                // example, one and a half hours reads as 01:30:00.
                statistics.totalTimeOnState = CreateProperty(statistics.Binding.variable, StatisticsDefinitions.statParams[StatProps.TotalTimeOn], totalTimeOn.ToString());
                statistics.totalTimeOnState.DataType = DataTypeIds.String;

                // When the entity raises StatisticUpdated, the statistics object's
                // OnLogEntityChanged is called. Reads of the five properties go to its Read
                // handlers, not to stored property values.
                statistics.LogEntry.StatisticUpdated += new EventHandler(statistics.OnLogEntityChanged);
                statistics.minState.OnReadValue = new NodeValueEventHandler(statistics.ReadMinValue);
                statistics.maxState.OnReadValue = new NodeValueEventHandler(statistics.ReadMaxValue);
                statistics.countUpdatesState.OnReadValue = new NodeValueEventHandler(statistics.ReadCountUpdates);
                statistics.averageState.OnReadValue = new NodeValueEventHandler(statistics.ReadAverageValue);
                statistics.totalTimeOnState.OnReadValue = new NodeValueEventHandler(statistics.ReadTotalTimeOn);
            }

            // The three levels map to the OPC UA bits CurrentRead (1) and CurrentWrite (2), with
            // ReadWrite giving 3. GetValueOrDefault switches a null AccessLevel on the enum's zero
            // value, and a value outside the three cases gives 0, no access.
            UFUAModel.AccessLevels? accessLevel = tag.AccessLevel;
            switch (accessLevel.GetValueOrDefault())
            {
                case UFUAModel.AccessLevels.Read:
                    nVariable.AccessLevel = nVariable.UserAccessLevel = 1;
                    break;
                case UFUAModel.AccessLevels.Write:
                    nVariable.AccessLevel = nVariable.UserAccessLevel = 2;
                    break;
                case UFUAModel.AccessLevels.ReadWrite:
                    nVariable.AccessLevel = nVariable.UserAccessLevel = 3;
                    break;
                default:
                    nVariable.AccessLevel = nVariable.UserAccessLevel = 0;
                    break;
            }

            // The tag's user access level and read and write masks are stored against the node
            // state. OnReadUserAccessLevel, bound further down, answers reads of this node's user
            // access level.
            scope.accessSettings = new AccessSettings
            {
                UserAccessLevel = tag.UserAccessLevel,
                UserReadAccessMask = tag.UserReadAccessMask,
                UserWriteAccessMask = tag.UserWriteAccessMask
            };
            // The table is keyed by the node state object, not by NodeId, and it is filled for
            // type builds as well.
            mapNodeStateToAccessSettings.Add(nVariable, scope.accessSettings);

            if (tag.AuditTraceEnabled && !scope.creatingType)
            {
                CommentRequiredContext commentContext = new CommentRequiredContext();
                commentContext.Binding = scope;
                commentContext.Binding.accessSettings.IsAuditTraceEnabled = commentContext.Binding.tag.AuditTraceEnabled;
                commentContext.Binding.accessSettings.IsCommentRequiredOnAudit = commentContext.Binding.tag.EnterCommentOnAudit;
                commentContext.Binding.accessSettings.IsPasswordRequiredOnAudit = commentContext.Binding.tag.EnterPasswordOnAudit;
                commentContext.Binding.accessSettings.MinAccessLevelRequiredOnAudit = commentContext.Binding.tag.MinAccessLevelRequiredOnAudit;
                // WasWritable records whether the tag was writable before any comment
                // restriction removes the write bit below.
                commentContext.WasWritable = (commentContext.Binding.variable.AccessLevel & 2) == 2;

                // When a comment is required on audit, the write bit is cleared from both access
                // levels. For example, ReadWrite 3 becomes 3 & ~2 = 1, read only. accessRestricted
                // records that at least one tag was restricted this way.
                if (commentContext.Binding.accessSettings.IsCommentRequiredOnAudit)
                {
                    accessRestricted = true;
                    // The mask ~2 clears only the CurrentWrite bit and keeps any read bit.
                    int restrictedAccessLevel = commentContext.Binding.variable.AccessLevel;
                    restrictedAccessLevel &= ~2;
                    commentContext.Binding.variable.AccessLevel = commentContext.Binding.variable.UserAccessLevel = (byte)restrictedAccessLevel;
                }

                // Audit events are recorded only when logging is enabled and InitHistorianLogger
                // leaves a historian logger in place. The audit max-age step is queued in
                // deferredActions rather than applied now.
                if (isLoggingEnabled)
                {
                    InitHistorianLogger(server.UFUAConfiguration.EnableEventDataProtection);
                    if (historianLogger != null)
                    {
                        commentContext.Binding.variable.StateChanged += new NodeStateChangedHandler(this.OnNodeStateChangedAudit);
                        // ApplyAuditMaxAge runs later, when the deferred actions are processed,
                        // not during this build.
                        deferredActions.Add(new Action(commentContext.Binding.ApplyAuditMaxAge));
                    }
                }

                // Three audit properties are created with their current values. Reads of them go
                // through the comment context and scope handlers, so clients see the live audit
                // user and comment.
                PropertyState commentRequiredProperty = CreateProperty(commentContext.Binding.variable, ResourceDecryptor.GetResourceString(530), commentContext.Binding.accessSettings.IsCommentRequiredOnAudit);
                PropertyState lastUserNameProperty = CreateProperty(commentContext.Binding.variable, ResourceDecryptor.GetResourceString(572), commentContext.Binding.accessSettings.LastUserNameOnAudit);
                PropertyState lastCommentProperty = CreateProperty(commentContext.Binding.variable, ResourceDecryptor.GetResourceString(614), commentContext.Binding.accessSettings.LastCommentOnAudit);
                commentRequiredProperty.OnReadValue = new NodeValueEventHandler(commentContext.ReadCommentRequired);
                lastUserNameProperty.OnReadValue = new NodeValueEventHandler(commentContext.Binding.ReadLastUserNameOnAudit);
                lastCommentProperty.OnReadValue = new NodeValueEventHandler(commentContext.Binding.ReadLastCommentOnAudit);
            }

            // Every variable, including type builds, gets the same read, write and
            // user-access-level handlers. It also gets MinimumSamplingInterval 0 and Historizing
            // false.
            nVariable.OnReadUserAccessLevel = new NodeAttributeEventHandler<byte>(this.OnReadUserAccessLevel);
            nVariable.MinimumSamplingInterval = 0;
            nVariable.Historizing = false;
            nVariable.OnReadValue = new NodeValueEventHandler(this.OnReadTagValue);
            nVariable.OnWriteValue = new NodeValueEventHandler(this.OnWriteTagValue);

            // Only real nodes enter mapNodeIdToNodeState and the name registry. Type builds stay
            // out so their ids never clash with instances.
            if (!scope.creatingType)
            {
                mapNodeIdToNodeState.Add(nVariable.NodeId, nVariable);
                RegisterNodeName(nVariable);
            }

            // Dynamic settings are keyed by the variable's NodeId and skipped when that id is
            // null. Unlike map registration, this step also runs for type builds.
            if (!string.IsNullOrEmpty(tag.DynamicSettings) && !NodeId.IsNull(nVariable.NodeId))
                dynamicSettingsByNodeId.Add(nVariable.NodeId, tag.DynamicSettings);

            AddTagToViews(tag, nVariable);

            // Nodes built with creatingType stop here, without in-use registration, historian or
            // alarms.
            if (scope.creatingType)
                return nVariable;

            // The node and its ancestors are kept in use when the tag asks for it, when the global
            // setting applies to every variable, or when the tag is shared and its owning object is
            // always in use.
            if (tag.AlwaysInUse == true || Properties.Settings.Default.AlwaysInUseAllVariables || (tag.UseShared == true && ownerAlwaysInUse))
                RegisterNodeWithAncestors(nVariable);

            // Historian logging needs both a settings name on the tag and logging enabled for the
            // manager.
            if (!string.IsNullOrEmpty(tag.HistorianSettings) && isLoggingEnabled)
            {
                using (UnitOfWork uow = new UnitOfWork(UFUAServer.DefaultDataLayer))
                {
                    HistorianSettingsContext historianContext = new HistorianSettingsContext();
                    historianContext.Binding = scope;
                    historianContext.Settings = new XPQuery<UFUAHistorianSettings>(uow).AsParallel().Where(historianContext.Binding.MatchesHistorianSettings).ToList();

                    if (historianContext.Settings.Count > 0)
                    {
                        // Data protection is turned on when any matched historian setting enables
                        // it. For example, one protected setting out of two is enough.
                        bool dataProtection = historianContext.Settings.AsParallel().Where(DelegateCache.Instance.IsDataProtectionEnabled).ToList().Count > 0;
                        InitHistorianLogger(dataProtection);
                        if (historianLogger != null)
                        {
                            // The historian handler is attached and the settings are queued in
                            // deferredActions only after InitHistorianLogger has left a non-null
                            // logger.
                            historianContext.Binding.variable.StateChanged += new NodeStateChangedHandler(this.OnNodeStateChangedHistorian);
                            deferredActions.Add(new Action(historianContext.ApplyHistorianSettings));
                        }
                    }

                    if (historianContext.Settings.Count > 1)
                    {
                        // warnedHistorianNames works as a set of names that have already been warned
                        // about, so each duplicated historian name is logged only once.
                        if (warnedHistorianNames == null)
                            warnedHistorianNames = new List<string>();
                        if (!warnedHistorianNames.Contains(historianContext.Settings[0].Name))
                        {
                            warnedHistorianNames.Add(historianContext.Settings[0].Name);
                            Logger.WriteToEventLog(Properties.Resources.LoggerSource,
                                String.Format(Properties.Resources.DuplicatedHistoricalPrototypeName, historianContext.Settings[0].Name), EventLogEntryType.Warning, LoggerDestination.EventLog);
                        }
                    }
                }
            }

            // Alarm thresholds for this tag are selected with scope.MatchesAlarmThreshold. A tag
            // without thresholds returns here with its variable fully built.
            List<DorsaNexThreshold> atList = alarmThresholds.Where(scope.MatchesAlarmThreshold).ToList();
            if (atList.Count <= 0)
                return nVariable;

            // Once lastAlarmTicks has reached lastSaveTicks, no more alarms are created for any
            // tag. isRunning makes the LicenseMaxAlarmReached warning appear once instead of once
            // per tag.
            if (lastAlarmTicks >= lastSaveTicks)
            {
                if (!isRunning)
                {
                    Logger.GetDestinationLog(LoggerDestination.LogFile).Warn(string.Format(Properties.Resources.LicenseMaxAlarmReached, lastSaveTicks));
                    isRunning = true;
                }
                return nVariable;
            }

            // Item stays null when the variable is not an AnalogItemState, because it is set with
            // an as-cast.
            AnalogItemContext analogContext = new AnalogItemContext();
            analogContext.Binding = scope;
            analogContext.Item = analogContext.Binding.variable as AnalogItemState;
            // creatingType is always false at this point, because type nodes returned
            // earlier. The alarm handler is therefore always attached.
            if (!analogContext.Binding.creatingType)
                analogContext.Binding.variable.StateChanged += new NodeStateChangedHandler(this.OnNodeStateChangedAlarm);

            foreach (DorsaNexThreshold aThr in atList)
            {
                // Each threshold gets its own AlarmContext, and all of them share the same
                // AnalogItemContext and scope.
                AlarmContext alarm = new AlarmContext();
                alarm.Binding = analogContext;
                alarm.Threshold = aThr;

                // The counter rises before the limit check. For example, with lastSaveTicks 10 and
                // lastAlarmTicks 9, the first threshold takes it to 10 and proceeds, and the
                // second takes it to 11, logs once and returns. Later tags then stop at the
                // earlier check.
                long alarmCount = ++lastAlarmTicks;
                if (alarmCount > lastSaveTicks)
                {
                    if (!isRunning)
                    {
                        Logger.GetDestinationLog(LoggerDestination.LogFile).Warn(string.Format(Properties.Resources.LicenseMaxAlarmReached, lastSaveTicks));
                        isRunning = true;
                    }
                    return nVariable;
                }

                // The alarm watches the variable itself unless its definition names a statistic.
                alarm.AlarmDefinition = alarm.Threshold.DorsaNexDefinitionRef;
                alarm.AlarmState = nVariable;

                // For a statistic alarm, the watched node is the child whose browse name matches
                // that statistic's property name. Such children exist only when statistics were
                // built above, so without them the alarm stays on the variable.
                if (alarm.AlarmDefinition.StatisticData != StatProps.None)
                {
                    BrowseNameFilter browseNameFilter = new BrowseNameFilter();
                    browseNameFilter.browseName = StatisticsDefinitions.statParams[alarm.AlarmDefinition.StatisticData];
                    List<BaseInstanceState> children = new List<BaseInstanceState>();
                    nVariable.GetChildren(SystemContext, children);
                    BaseInstanceState statisticNode = children.AsParallel().Where(browseNameFilter.MatchesBrowseName).FirstOrDefault();
                    if (statisticNode != null)
                    {
                        alarm.AlarmState = statisticNode;
                        if (!scope.creatingType)
                        {
                            if (!mapNodeIdToNodeState.ContainsKey(alarm.AlarmState.NodeId))
                                mapNodeIdToNodeState.Add(alarm.AlarmState.NodeId, alarm.AlarmState);
                            alarm.AlarmState.StateChanged += new NodeStateChangedHandler(this.OnNodeStateChangedAlarm);
                            nodeStates.Add(alarm.AlarmState);
                        }
                    }
                }

                // The definition's guid-based NodeId selects the alarm source entry in
                // alarmSources.
                NodeId alarmDefinitionNodeId = FromGuidToNodeId(alarm.AlarmDefinition.DorsaNexDefinitions.NodeId);
                // The condition id is built from the tag id, the reference node, the definition,
                // the namespace and the threshold expression, so each threshold on a tag gets its
                // own condition.
                alarm.ConditionId = AlarmStatus.ConstructNodeId((NodeId)tag.NodeId, reference, alarm.AlarmDefinition, NamespaceIndex, alarm.Threshold.Expression);
                alarm.MessageBuilder = new StringBuilder();
                // The message is built from a resource format string filled with the node's
                // component name and the definition name. The threshold's readable expression is
                // appended after it.
                alarm.MessageBuilder.AppendFormat(ResourceDecryptor.GetResourceString(654), ModelUtils.ConstructNameForComponent(nVariable), alarm.AlarmDefinition.Name);
                alarm.MessageBuilder.Append(alarm.Threshold.GetFriendlyExpressionString());
                alarm.Source = alarmSources[alarmDefinitionNodeId];
                // Alias tags are sorted by reference Oid and then mapped to their tag entities, so
                // the list order follows the order in which the references were stored.
                alarm.TagReferences = alarm.Threshold.AliasTags
                    .OrderBy(DelegateCache.Instance.GetTagEntityReferenceOid)
                    .Select(DelegateCache.Instance.GetTagEntityOfReference)
                    .ToList();

                // The alarm is only queued here. ApplyAlarmThreshold runs later with the deferred
                // actions.
                deferredActions.Add(new Action(alarm.ApplyAlarmThreshold));
            }

            // The variable is returned whether or not any alarm was queued for it.
            return nVariable;
        }
    }
}
