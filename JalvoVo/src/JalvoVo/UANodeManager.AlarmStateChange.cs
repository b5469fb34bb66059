/*
 * Reacts to state changes of OPC UA nodes and of alarm sources. The three NodeState handlers act
 * only on non-value changes. Each reads the node's current Value into a new DataValue, then either
 * switches logging for the tags tied to an enable node or fills a reused log entity with before
 * and after values and passes it to historianLogger. OnAlarmStateChanged turns an old and new
 * AlarmState flag pair into six signed deltas and updates activeAlarmCount, which drives the
 * beeper. It adds the deltas per source node into pending dictionaries under syncLock, and
 * StartSystemTagTimer then schedules RefreshMonitoredValues once.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Opc.Ua;
using Opc.Ua.Server;
using DorsaNex;
using UFUAHistorianModel;

namespace JalvoVo
{
	public partial class UANodeManager : CustomNodeManager2
	{
		public void OnEnabledNodeStateChangedHistorian(ISystemContext context, NodeState node, NodeStateChangeMasks changes)
		{
			// Pure value updates end here; only non-value changes go on.
			if ((changes & NodeStateChangeMasks.NonValue) == NodeStateChangeMasks.None)
			{
				return;
			}
			DataValue value = new DataValue
			{
				Value = null,
				ServerTimestamp = DateTime.UtcNow,
				SourceTimestamp = DateTime.MinValue,
				StatusCode = StatusCodes.Good
			};
			// ReadAttribute fills the prepared DataValue in place, so the initial Good status and
			// timestamps stay unless the node overwrites them.
			node.ReadAttribute(context, Attributes.Value, NumericRange.Empty, null, value);
			bool state = !(Convert.ToDouble(value.Value) == 0.0);
			// Each tag gets its own NodeChangeNotifier, so no notifier instance is shared between
			// the parallel iterations.
			Parallel.ForEach<string>(this.enabledTagNodes[node.NodeId], tag =>
			{
				new NodeChangeNotifier { NodeManager = this, enabled = state }.ApplyLoggingState(tag);
			});
		}

		public void OnNodeStateChangedHistorian(ISystemContext context, NodeState node, NodeStateChangeMasks changes)
		{
			if ((changes & NodeStateChangeMasks.NonValue) != NodeStateChangeMasks.None)
			{
				DataValue value = new DataValue
				{
					Value = null,
					ServerTimestamp = DateTime.UtcNow,
					SourceTimestamp = DateTime.MinValue,
					StatusCode = StatusCodes.Good
				};
				node.ReadAttribute(context, Attributes.Value, NumericRange.Empty, null, value);
				// Nodes without a registered historian entity are ignored.
				if (this.historianEntities.ContainsKey(node.NodeId))
				{
					UFUAHistorianLogEntity ufuahistorianLogEntity = this.historianEntities[node.NodeId];
					// The same entity object is reused on every change, so the old value is copied
					// into valueBefore before value is replaced.
					ufuahistorianLogEntity.valueBefore = new DataValue(ufuahistorianLogEntity.value);
					ufuahistorianLogEntity.value = value;
					ufuahistorianLogEntity.User = GetUserName(context);
					ufuahistorianLogEntity.Reason = null;
					ufuahistorianLogEntity.resolvedValue = GetDiscreteValueText(node, value, false);
					ufuahistorianLogEntity.resolvedValueBefore = GetDiscreteValueText(node, ufuahistorianLogEntity.valueBefore, false);
					this.historianLogger.AddLogEntity(ufuahistorianLogEntity);
				}
			}
		}

		public void OnNodeStateChangedAudit(ISystemContext context, NodeState node, NodeStateChangeMasks changes)
		{
			if ((changes & NodeStateChangeMasks.NonValue) != NodeStateChangeMasks.None)
			{
				DataValue value = new DataValue
				{
					Value = null,
					ServerTimestamp = DateTime.UtcNow,
					SourceTimestamp = DateTime.MinValue,
					StatusCode = StatusCodes.Good
				};
				node.ReadAttribute(context, Attributes.Value, NumericRange.Empty, null, value);
				// Both an audit entry and access settings must exist for the node, or nothing is
				// logged.
				if (this.auditEntries.ContainsKey(node.NodeId) && this.mapNodeStateToAccessSettings.ContainsKey(node))
				{
					UFUAHistorianLogEntity ufuahistorianLogEntity = this.auditEntries[node.NodeId];
					AccessSettings accessSettings = this.mapNodeStateToAccessSettings[node];
					ufuahistorianLogEntity.valueBefore = new DataValue(ufuahistorianLogEntity.value);
					ufuahistorianLogEntity.value = value;
					ufuahistorianLogEntity.resolvedValue = GetDiscreteValueText(node, value, false);
					ufuahistorianLogEntity.resolvedValueBefore = GetDiscreteValueText(node, ufuahistorianLogEntity.valueBefore, false);
					// Without a user identity, User and Reason are cleared. If a comment is
					// required, User and Reason keep whatever the entity already holds.
					if (context.UserIdentity == null)
					{
						ufuahistorianLogEntity.Reason = null;
						ufuahistorianLogEntity.User = null;
					}
					else if (!accessSettings.IsCommentRequiredOnAudit)
					{
						ufuahistorianLogEntity.User = GetUserName(context);
						ufuahistorianLogEntity.Reason = null;
					}
					this.historianLogger.AddLogEntity(ufuahistorianLogEntity);
				}
			}
		}

		private void OnAlarmStateChanged(object sender, AlarmStateChangedArgs e)
		{
			// Identical states produce no deltas, no beeper change and no pending record.
			if (e.oldState == e.newState)
			{
				return;
			}
			// Each counter is a delta of -1, 0 or +1 for this one transition.
			long numShelved = 0L;
			long numEnabled = 0L;
			long numActiveOn = 0L;
			long numActiveOff = 0L;
			long numActiveOnOff = 0L;
			long numNotAck = 0L;
			if ((e.oldState & AlarmState.Shelved) != 0)
			{
				if ((e.newState & AlarmState.Shelved) == 0)
				{
					numShelved = -1L;
				}
			}
			else if ((e.newState & AlarmState.Shelved) != 0)
			{
				numShelved = 1L;
			}
			// numEnabled follows the Active flag, not the Enabled flag.
			if ((e.oldState & AlarmState.Active) != 0)
			{
				if ((e.newState & AlarmState.Active) == 0)
				{
					numEnabled = -1L;
				}
			}
			else if ((e.newState & AlarmState.Active) != 0)
			{
				numEnabled = 1L;
			}
			// When Active changed, the other counters move only if the new state is Enabled; the
			// Shelved flag picks the silent bucket over the audible one.
			if (numEnabled != 0L)
			{
				if ((e.newState & AlarmState.Enabled) != 0)
				{
					if ((e.newState & AlarmState.Shelved) == 0)
					{
						// Activation or clearing of an enabled alarm moves its audible or silent
						// count together with the resettable count, e.g. becoming active while
						// audible gives numActiveOn = numActiveOnOff = 1.
						numActiveOn = (numActiveOnOff = numEnabled);
					}
					else
					{
						numActiveOff = (numActiveOnOff = numEnabled);
					}
					if ((e.newState & AlarmState.Acknowledged) == 0)
					{
						numNotAck = numEnabled;
					}
				}
			}
			else if (e.oldState != 0)
			{
				// Active did not change here. If the alarm turns disabled after being enabled, it
				// leaves the bucket it was in. For example, an old state of Enabled without
				// Acknowledged gives numActiveOn = numActiveOnOff = numNotAck = -1.
				if ((e.newState & AlarmState.Enabled) == 0)
				{
					if ((e.oldState & AlarmState.Enabled) != 0)
					{
						if ((e.oldState & AlarmState.Shelved) == 0)
						{
							numActiveOn = (numActiveOnOff = -1L);
						}
						else
						{
							numActiveOff = (numActiveOnOff = -1L);
						}
						if ((e.oldState & AlarmState.Acknowledged) == 0)
						{
							numNotAck = -1L;
						}
					}
				}
				else
				{
					// Shelving moves the alarm between buckets. An old state of Enabled|Shelved
					// and a new state of Enabled give numActiveOn = 1 and numActiveOff = -1.
					// Coming from a disabled state adds numActiveOnOff = 1 instead.
					if ((e.oldState & AlarmState.Shelved) != 0)
					{
						if ((e.newState & AlarmState.Shelved) == 0)
						{
							numActiveOn = 1L;
							if ((e.oldState & AlarmState.Enabled) == 0)
							{
								numActiveOnOff = 1L;
							}
							else
							{
								numActiveOff = -1L;
							}
						}
					}
					else if ((e.newState & AlarmState.Shelved) != 0)
					{
						numActiveOff = 1L;
						if ((e.oldState & AlarmState.Enabled) == 0)
						{
							numActiveOnOff = 1L;
						}
						else
						{
							numActiveOn = -1L;
						}
					}
					// Clearing Acknowledged adds one unacknowledged alarm; setting it removes one.
					if ((e.oldState & AlarmState.Acknowledged) != 0)
					{
						if ((e.newState & AlarmState.Acknowledged) == 0)
						{
							numNotAck = 1L;
						}
					}
					else if ((e.newState & AlarmState.Acknowledged) != 0)
					{
						numNotAck = -1L;
					}
				}
			}
			if (e.canPlay)
			{
				long previousCount = this.activeAlarmCount;
				// The alarm kind chooses the delta: messages use numActiveOn, acknowledgeable
				// alarms use numNotAck, resettable ones use numActiveOnOff, and the rest use
				// numActiveOn.
				if (e.isMessage)
				{
					this.activeAlarmCount += numActiveOn;
				}
				else if (e.canAck)
				{
					this.activeAlarmCount += numNotAck;
				}
				else if (e.canReset)
				{
					this.activeAlarmCount += numActiveOnOff;
				}
				else
				{
					this.activeAlarmCount += numActiveOn;
				}
				// The beeper is updated only when the count changes, and it plays while the count
				// is above zero.
				if (previousCount != this.activeAlarmCount)
				{
					Beeper.BeepState.ChangePlayState(this.activeAlarmCount > 0L);
				}
			}
			// A transition that moves no counter is not recorded and starts no timer.
			if (numShelved == 0L && numEnabled == 0L && numActiveOn == 0L && numActiveOff == 0L && numActiveOnOff == 0L && numNotAck == 0L)
			{
				return;
			}
			// The sender must be a SourceState; any other sender makes this cast throw.
			SourceState source = (SourceState)sender;
			NodeId nodeId = ((NodeState)source).NodeId;
			bool startTimer = true;
			// Handlers can run concurrently, so the pending dictionaries are created and merged
			// only under syncLock.
			lock (this.syncLock)
			{
				if (e.isMessage)
				{
					if (this.pendingMessageCounts == null)
					{
						this.pendingMessageCounts = new Dictionary<NodeId, ReadWriteTasks.AlarmCounts>();
					}
					// A second transition for the same node adds to the existing record. If the
					// deltas cancel out, such as +1 then -1, the record is removed and no timer is
					// started.
					if (this.pendingMessageCounts.ContainsKey(nodeId))
					{
						this.pendingMessageCounts[nodeId].Add(numShelved, numEnabled, numActiveOn, numActiveOff, numActiveOnOff, numNotAck);
						if (this.pendingMessageCounts[nodeId].IsEmpty)
						{
							startTimer = false;
							this.pendingMessageCounts.Remove(nodeId);
						}
					}
					else
					{
						this.pendingMessageCounts.Add(nodeId, new ReadWriteTasks.AlarmCounts(source, numShelved, numEnabled, numActiveOn, numActiveOff, numActiveOnOff, numNotAck));
					}
				}
				else
				{
					if (this.pendingAlarmCounts == null)
					{
						this.pendingAlarmCounts = new Dictionary<NodeId, ReadWriteTasks.AlarmCounts>();
					}
					if (this.pendingAlarmCounts.ContainsKey(nodeId))
					{
						this.pendingAlarmCounts[nodeId].Add(numShelved, numEnabled, numActiveOn, numActiveOff, numActiveOnOff, numNotAck);
						if (this.pendingAlarmCounts[nodeId].IsEmpty)
						{
							startTimer = false;
							this.pendingAlarmCounts.Remove(nodeId);
						}
					}
					else
					{
						this.pendingAlarmCounts.Add(nodeId, new ReadWriteTasks.AlarmCounts(source, numShelved, numEnabled, numActiveOn, numActiveOff, numActiveOnOff, numNotAck));
					}
				}
			}
			if (startTimer)
			{
				this.StartSystemTagTimer();
			}
		}

		private void StartSystemTagTimer()
		{
			lock (this.syncLock)
			{
				// No timer is created while sampling is active or while a timer is already
				// pending.
				if (!this.hasActiveSampling && this.systemTagTimer == null)
				{
					// One-shot timer: the -1 ms period means it fires once after the configured
					// delay, and a new one starts only while systemTagTimer is null and no sampling
					// is active.
					this.systemTagTimer = new Timer(new TimerCallback(this.RefreshMonitoredValues), this, TimeSpan.FromMilliseconds(Properties.Settings.Default.DelayUpdateSystemTags), TimeSpan.FromMilliseconds(-1.0));
				}
			}
		}
	}
}
