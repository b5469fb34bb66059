/*
 * Keeps alarm count variables current and runs the background loops that apply queued tag updates
 * and monitored-item changes. UpdateConditionCounts adds signed deltas to the panel-wide counters
 * and to the counters of each registered ancestor folder, queueing every changed node through
 * QueueNodeChange. NotifyChangedTags and ProcessPendingMonitoredItems each wait on their own
 * signal, then copy, clear and reset their queue under base.Lock and process the copy outside the
 * lock. The other helpers classify folders, columns and tags, forward system events and seed
 * default sampling readings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DataLoggerModel;
using DriverBaseInterfaces;
using Measurements;
using DriverModel;
using Opc.Ua;
using Opc.Ua.Server;
using EventQueueModels;
using ReadWriteTasks;
using ObjectStates;
using UFUAModel;
using AlarmModel;

namespace JalvoVo
{
	public partial class UANodeManager : CustomNodeManager2
	{
		/// <summary>
		/// Skips any zero delta, and a negative delta lowers the count. Panel counters are added to
		/// in place, while folder counters are read, summed and converted back to the variable's
		/// own data type.
		/// </summary>
		private void UpdateConditionCounts(AlarmCounts args)
		{
			if (alarmPanel != null)
			{
				if (args.NumShelved != 0L)
				{
					alarmPanel.MessagesNumShelved.Value += args.NumShelved;
					alarmPanel.MessagesNumShelved.Timestamp = DateTime.UtcNow;
					QueueNodeChange(alarmPanel.MessagesNumShelved);
				}
				if (args.NumEnabled != 0L)
				{
					alarmPanel.MessagesNumEnabled.Value += args.NumEnabled;
					alarmPanel.MessagesNumEnabled.Timestamp = DateTime.UtcNow;
					QueueNodeChange(alarmPanel.MessagesNumEnabled);
				}
				if (args.NumActiveOn != 0L)
				{
					alarmPanel.MessagesNumActiveOn.Value += args.NumActiveOn;
					alarmPanel.MessagesNumActiveOn.Timestamp = DateTime.UtcNow;
					QueueNodeChange(alarmPanel.MessagesNumActiveOn);
				}
			}
			// Walks up through consecutive ServerFolder ancestors of the source and stops at the
			// first parent that is not a ServerFolder.
			NodeState parent = ((BaseInstanceState)args.Source).Parent;
			while (parent is ServerFolder folder)
			{
				NodeId sourceNodeId = folder.NodeId;
				// The parent is advanced before the registration check, so an unregistered folder
				// is skipped and the walk still moves upward instead of looping on the same node.
				parent = folder.Parent;
				if (!alarmNodesById.ContainsKey(sourceNodeId))
				{
					continue;
				}
				AlarmNodeIds alarmNodeIds = alarmNodesById[sourceNodeId];
				if (args.NumShelved != 0L)
				{
					BaseVariableState messagesNumShelvedState = null;
					if (!NodeId.IsNull(alarmNodeIds.MessagesNumShelvedStateNodeId))
					{
						if (mapNodeIdToNodeState.ContainsKey(alarmNodeIds.MessagesNumShelvedStateNodeId))
						{
							messagesNumShelvedState = mapNodeIdToNodeState[alarmNodeIds.MessagesNumShelvedStateNodeId] as BaseVariableState;
						}
					}
					if (messagesNumShelvedState != null)
					{
						try
						{
							// For example, a stored UInt16 value of 3 with a delta of -1 becomes 2
							// and is written back as UInt16. Any exception from reading or
							// converting leaves this folder's counter unchanged and queues no
							// change.
							long num = Convert.ToInt64(messagesNumShelvedState.Value);
							num += args.NumShelved;
							BuiltInType builtInType = TypeInfo.GetBuiltInType(messagesNumShelvedState.DataType, base.Server.TypeTree);
							messagesNumShelvedState.Value = ConvertValue(num, builtInType, 0u, null, false);
							QueueNodeChange(messagesNumShelvedState);
						}
						catch
						{
						}
					}
				}
				if (args.NumEnabled != 0L)
				{
					BaseVariableState messagesNumEnabledState = null;
					if (!NodeId.IsNull(alarmNodeIds.MessagesNumEnabledStateNodeId))
					{
						if (mapNodeIdToNodeState.ContainsKey(alarmNodeIds.MessagesNumEnabledStateNodeId))
						{
							messagesNumEnabledState = mapNodeIdToNodeState[alarmNodeIds.MessagesNumEnabledStateNodeId] as BaseVariableState;
						}
					}
					if (messagesNumEnabledState != null)
					{
						try
						{
							long num = Convert.ToInt64(messagesNumEnabledState.Value);
							num += args.NumEnabled;
							BuiltInType builtInType = TypeInfo.GetBuiltInType(messagesNumEnabledState.DataType, base.Server.TypeTree);
							messagesNumEnabledState.Value = ConvertValue(num, builtInType, 0u, null, false);
							QueueNodeChange(messagesNumEnabledState);
						}
						catch
						{
						}
					}
				}
				if (args.NumActiveOn != 0L)
				{
					BaseVariableState messagesNumActiveOnState = null;
					if (!NodeId.IsNull(alarmNodeIds.MessagesNumActiveOnStateNodeId))
					{
						if (mapNodeIdToNodeState.ContainsKey(alarmNodeIds.MessagesNumActiveOnStateNodeId))
						{
							messagesNumActiveOnState = mapNodeIdToNodeState[alarmNodeIds.MessagesNumActiveOnStateNodeId] as BaseVariableState;
						}
					}
					if (messagesNumActiveOnState != null)
					{
						try
						{
							long num = Convert.ToInt64(messagesNumActiveOnState.Value);
							num += args.NumActiveOn;
							BuiltInType builtInType = TypeInfo.GetBuiltInType(messagesNumActiveOnState.DataType, base.Server.TypeTree);
							messagesNumActiveOnState.Value = ConvertValue(num, builtInType, 0u, null, false);
							QueueNodeChange(messagesNumActiveOnState);
						}
						catch
						{
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns true only for a non-root folder that has neither a folder association nor a tag
		/// prototype.
		/// </summary>
		private bool IsFolderOrphaned(UFUAFolder folder)
		{
			if (folder.Name != base.AliasRoot)
			{
				if (folder.UFUAFolderAss == null)
				{
					return folder.UFUATagPrototype == null;
				}
				return false;
			}
			return false;
		}

		/// <summary>
		/// Mirrors IsFolderOrphaned for the root alias: true only when the root has neither an
		/// association nor a prototype.
		/// </summary>
		private bool IsRootFolderWithoutPrototype(UFUAFolder folder)
		{
			if (folder.Name == base.AliasRoot)
			{
				if (folder.UFUAFolderAss != null)
				{
					return false;
				}
				return folder.UFUATagPrototype == null;
			}
			return false;
		}

		/// <summary>
		/// An invalid column returns false without resolving its tag's NodeId.
		/// </summary>
		private bool IsColumnNodeRegistered(DataLoggerColumn column)
		{
			if (!column.IsValid)
			{
				return false;
			}
			return mapNodeIdToNodeState.ContainsKey(column.ColumnTag.ResolveNodeId(base.NamespaceIndex));
		}

		private void HandleSystemEvent(SystemEventArgs args)
		{
			RaiseSystemEvents(args.sourceNode, args.sourceName, args.EventName, args.severity, args.time, null, true);
		}

		private void ClearNodeChangeMasks(NodeState node)
		{
			node.ClearChangeMasks(base.SystemContext, includeChildren: true);
		}

		/// <summary>
		/// A tag without dynamic settings is never exposed. A sub-prototype member that does not
		/// use shared data is exposed when its NodeId is pending. Otherwise only tags that are not
		/// prototype members are exposed.
		/// </summary>
		private bool ShouldExposeTag(UFUATag tag)
		{
			if (string.IsNullOrEmpty(tag.DynamicSettings))
			{
				return false;
			}
			if (tag.IsSubPrototypeMember && !tag.UseShared.Value && pendingGuids != null && pendingGuids.Contains(tag.NodeId))
			{
				return true;
			}
			return !tag.IsPrototypeMember;
		}

		/// <summary>
		/// Replaces any existing reading for this node. Index -1 holds the configured default
		/// sampling interval, and the lock keeps concurrent registrations from interleaving.
		/// </summary>
		private void RegisterSampler(TagDefinition tag)
		{
			lock (metricsByNode)
			{
				metricsByNode[tag.NodeId] = new Reading
				{
					ItemCount = 1u,
					Value = server.UFUAConfiguration.DefaultDataIOSamplingInterval,
					ValuesByIndex = new Dictionary<int, double>()
				};
				metricsByNode[tag.NodeId].ValuesByIndex.Add(-1, server.UFUAConfiguration.DefaultDataIOSamplingInterval);
			}
		}

		/// <summary>
		/// The eventsSuspended flag is checked only between batches, so the loop ends after the
		/// current wait and batch complete.
		/// </summary>
		private void NotifyChangedTags(object stateobj)
		{
			while (!eventsSuspended)
			{
				if (!eventsSuspended)
				{
					changesSignal.WaitOne();
				}
				List<ChangedTagArgs> updates;
				// Copying, clearing and resetting in one locked step hands each queued update to
				// exactly one batch.
				lock (base.Lock)
				{
					updates = changedTagQueue.ToList();
					changedTagQueue.Clear();
					changesSignal.Reset();
				}
				updates.ForEach(delegate(ChangedTagArgs ctga)
				{
					NodeState nodeState = FindNodeState(ctga.NodeId);
					if (nodeState != null)
					{
						// Values are applied in list order, so the last DataValue wins. A node
						// that is not a variable receives no values but still has its masks
						// cleared.
						ctga.DataValues.ForEach(delegate(DataValue dv)
						{
							if (nodeState is BaseVariableState variableState)
							{
								variableState.Value = dv.Value;
								variableState.StatusCode = dv.StatusCode;
								variableState.Timestamp = dv.SourceTimestamp;
							}
						});
						// Clearing the change masks with their children publishes the new value,
						// status and timestamp to subscribers.
						nodeState.ClearChangeMasks(base.SystemContext, includeChildren: true);
					}
				});
			}
		}

		private void ProcessPendingMonitoredItems(object stateobject)
		{
			while (!eventsSuspended)
			{
				if (!eventsSuspended)
				{
					pendingChangesSignal.WaitOne();
				}
				List<ChangeRecord> items;
				lock (base.Lock)
				{
					items = pendingChanges.ToList();
					pendingChanges.Clear();
					pendingChangesSignal.Reset();
				}
				List<List<ChangeRecord>> list = new List<List<ChangeRecord>>();
				// Groups records by driver. Each pass collects every record whose driver equals
				// the first record's driver and then removes them, so drivers A, B, A produce two
				// groups, one with both A records and one with the B record.
				while (items.Count > 0)
				{
					list.Add(items.AsParallel().Where((ChangeRecord x) => Equals(x.Driver, items[0].Driver)).ToList());
					var driver = items[0].Driver;
					items.RemoveAll((ChangeRecord x) => Equals(x.Driver, driver));
				}
				// Each driver's group goes to DispatchDriverChanges concurrently, one call per
				// driver.
				Parallel.ForEach(list, DispatchDriverChanges);
			}
		}

		/// <summary>
		/// Holds fields only: a continuation point together with the queued events, the overflow
		/// flag, the count limit and the filters.
		/// </summary>
		private class HistoryEventReadState
		{
			public byte[] continuationPoint;
			public LinkedList<BaseEventState> pendingEvents;
			public bool hasOverflowed;
			public uint maxEventCount;
			public EventFilter eventFilter;
			public FilterContext filterContext;
		}

		private class AggregateMonitorState
		{
			public byte[] continuationPoint;
			public LinkedList<DataValue> values;
			public uint maxValueCount;
			public AggregateFilter aggregateFilter;
		}
	}
}
