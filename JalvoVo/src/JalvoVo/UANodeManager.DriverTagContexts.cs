using System;
using System.Collections.Generic;
using System.Diagnostics;
using DriverBaseInterfaces;
using Opc.Ua;
using Opc.Ua.Server;
using UFUAModel;
using Utilities.Logger;

namespace JalvoVo
{
	public partial class UANodeManager : CustomNodeManager2
	{
		#region Helper contexts

		/// <summary>
		/// Collects the tag definitions and dynamic settings of a driver.
		/// </summary>
		private sealed partial class DriverTagContext
		{
			/// <summary>
			/// Takes over the dynamic settings of the tag that belong to the driver.
			/// </summary>
			/// <param name="tag">Tag.</param>
			internal void UpdateDynamicSettings(UFUATag tag)
			{
				// Only settings whose lower-cased text starts with DriverTagName belong to this
				// driver; the comparison is case-insensitive only if DriverTagName is itself lower
				// case.
				foreach (var setting in tag.GetDynamicSettings())
				{
					if (!setting.ToLower().StartsWith(DriverTagName))
					{
						continue;
					}

					// A tag keeps at most one dynamic setting for this driver; a second matching
					// setting is reported as an error and the first one stays in place.
					lock (DynamicSettingsByTag)
					{
						if (DynamicSettingsByTag.ContainsKey(tag))
						{
							Logger.WriteToEventLog(Properties.Resources.LoggerSource,
								string.Format(Properties.Resources.ErrorDuplicatedDriverDynamicSettings, tag.Name, setting, tag.NodeId),
								EventLogEntryType.Error, LoggerDestination.EventLog);
						}
						else
						{
							DynamicSettingsByTag[tag] = setting;
						}
					}

					// A setting taken by this driver is removed from the validator's pending list,
					// so settings that are still pending at the end belong to no driver.
					var pending = Binding.Validator.DynamicSettingsByTag;
					lock (pending)
					{
						if (pending.ContainsKey(tag))
						{
							pending[tag].Remove(setting);
							// A tag whose pending list is now empty is dropped from the
							// dictionary, so the absence of a key means nothing is left to claim.
							if (pending[tag].Count == 0)
							{
								pending.Remove(tag);
							}
						}
					}
				}
			}

			/// <summary>
			/// Builds the tag definition of the driver tag.
			/// </summary>
			/// <param name="drivertag">Drivertag.</param>
			internal void BuildTagDefinitions(UFUATag drivertag)
			{
				var manager = Binding.Validator.NodeManager;
				NodeId nodeId = null;

				// Members of sub-prototypes get their node identifier resolved in the manager's
				// namespace; all other tags carry a Guid that is mapped to a NodeId.
				if (drivertag.IsSubPrototypeMember)
				{
					nodeId = drivertag.GetResolvedNodeId(manager.NamespaceIndex);
				}
				else
				{
					nodeId = manager.FromGuidToNodeId(drivertag.NodeId);
				}

				// The indexer throws if UpdateDynamicSettings stored no setting for this tag, so
				// that method must run for the tag first.
				var definition = new TagDefinition
				{
					NodeId = nodeId,
					DynamicSettings = DynamicSettingsByTag[drivertag],
					ArrayDimension = drivertag.ArrayDimension
				};

				lock (AddedDefinitions)
				{
					// A definition whose node is not in the address space is logged and skipped
					// rather than passed to the driver.
					if (!manager.mapNodeIdToNodeState.ContainsKey(definition.NodeId))
					{
						Logger.WriteToEventLog(Properties.Resources.LoggerSource,
							string.Format(Properties.Resources.ErrorMissingDriverNodeIdForDrivers, definition.NodeId, Binding.DriverName),
							EventLogEntryType.Error, LoggerDestination.EventLog);
						return;
					}

					AddedDefinitions.Add(definition);
				}
			}

			/// <summary>
			/// Adds the tag definitions of the children of a prototype tag.
			/// </summary>
			/// <param name="drivertag">Drivertag.</param>
			internal void ProcessPrototypeMembers(UFUATag drivertag)
			{
				var manager = Binding.Validator.NodeManager;
				NodeId nodeId = null;

				if (drivertag.IsSubPrototypeMember)
				{
					nodeId = drivertag.GetResolvedNodeId(manager.NamespaceIndex);
				}
				else
				{
					nodeId = manager.FromGuidToNodeId(drivertag.NodeId);
				}

				// A node without an entry in parentChildIds has no children to add, so nothing
				// happens in that case.
				if (manager.parentChildIds.ContainsKey(nodeId))
				{
					manager.parentChildIds[nodeId].ForEach(AddTagDefinition);
				}
			}

			/// <summary>
			/// Adds a tag definition with the default sampling interval.
			/// </summary>
			/// <param name="id">Node identifier.</param>
			internal void AddTagDefinition(NodeId id)
			{
				// Child definitions carry no dynamic settings and use the configured default
				// sampling interval.
				var definition = new TagDefinition
				{
					NodeId = id,
					SamplingInterval = Binding.Validator.NodeManager.server.UFUAConfiguration.DefaultDataIOSamplingInterval
				};

				lock (ExtraTagDefinitions)
				{
					ExtraTagDefinitions.Add(definition);
				}
			}
		}

		/// <summary>
		/// Reports value changes of an observed node to its driver.
		/// </summary>
		private sealed class ObservedValueHandler
		{
			public NodeId TagNodeId;
			public DriverBinding Binding;

			/// <summary>
			/// Node the state changed.
			/// </summary>
			/// <param name="context">Context.</param>
			/// <param name="node">Node.</param>
			/// <param name="changes">Changes.</param>
			internal void OnNodeStateChanged(ISystemContext context, NodeState node, NodeStateChangeMasks changes)
			{
				if ((changes & NodeStateChangeMasks.Value) != 0)
				{
					// The value is filled in by ReadAttribute; Good and the current UTC server
					// time are the starting values it can overwrite.
					DataValue data = new DataValue
					{
						Value = null,
						ServerTimestamp = DateTime.UtcNow,
						SourceTimestamp = DateTime.MinValue,
						StatusCode = StatusCodes.Good
					};

					node.ReadAttribute(context, Attributes.Value, NumericRange.Empty, null, data);
					// The indexer throws if the driver name is not present in CommDrivers.
					Binding.Validator.NodeManager.server.CommDrivers[Binding.DriverName].UpdateObservedTag(TagNodeId, data);
				}
			}
		}

		/// <summary>
		/// Removes the dynamic settings of a driver from a tag.
		/// </summary>
		private sealed class DisabledDriverContext
		{
			public string TagPrefix;
			public DriverSettingsValidator Store;

			/// <summary>
			/// Removes the dynamic settings of the tag that start with the prefix.
			/// </summary>
			/// <param name="tag">Tag.</param>
			internal void RemoveDynamicSettings(UFUATag tag)
			{
				foreach (var setting in tag.GetDynamicSettings())
				{
					// TagPrefix is compared against the lower-cased setting, so it should be given
					// in lower case.
					if (!setting.ToLower().StartsWith(TagPrefix))
					{
						continue;
					}

					lock (Store.DynamicSettingsByTag)
					{
						if (Store.DynamicSettingsByTag.ContainsKey(tag))
						{
							Store.DynamicSettingsByTag[tag].Remove(setting);
							if (Store.DynamicSettingsByTag[tag].Count == 0)
							{
								Store.DynamicSettingsByTag.Remove(tag);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Passes a status change on to a child node.
		/// </summary>
		private sealed class ChildStateForwarder
		{
			public UANodeManager Manager;
			public uint Status;
			public bool IsRecursive;

			/// <summary>
			/// Forwards the change to the child.
			/// </summary>
			/// <param name="child">Child.</param>
			internal void ForwardChildChange(BaseInstanceState child)
			{
				Manager.SetNodeStatusRecursive(child.NodeId, Status, IsRecursive);
			}
		}

		/// <summary>
		/// Matches nodes against a tag definition.
		/// </summary>
		private sealed class TagCollectionContext
		{
			public List<TagDefinition> TagDefinitions;
			public int TagIndex;
			public Predicate<BaseInstanceState> MatchPredicate;

			/// <summary>
			/// Checks whether the node has the node identifier of the current tag definition.
			/// </summary>
			/// <param name="o">Node.</param>
			internal bool MatchesNodeId(BaseInstanceState o)
			{
				// TagIndex must be a valid index into TagDefinitions; it selects the definition
				// that nodes are matched against.
				return o.NodeId == TagDefinitions[TagIndex].NodeId;
			}
		}

		/// <summary>
		/// Holds a changed tag and its node.
		/// </summary>
		private sealed partial class TagChangeContext
		{
			public NodeState Node;
			public ChangedTagArgs ChangedArgs;
			public UANodeManager NodeManager;
		}

		#endregion
	}
}
