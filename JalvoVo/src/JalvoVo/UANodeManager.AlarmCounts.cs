/*
 * Applies one report of alarm-count changes to the server's address space. Each nonzero delta in
 * the report is added to the matching total on the alarm panel, if there is one. It is then added
 * to the same counter in every registered folder group in the chain of folders directly above the
 * alarm's source. Group counters are looked up through alarmNodesById and mapNodeIdToNodeState.
 * Every variable whose value changes is passed to QueueNodeChange.
 */
namespace JalvoVo
{
	using System;

	using Opc.Ua;
	using Opc.Ua.Server;
	using Opc.Ua.Configuration;

	using StatDef;
	using UFUAHistorianModel;
	using UFInterfaces;

	using DorsaNex;
	using DrariNex;

	using System.Security.Principal;
	/// <summary>
	/// A node manager for a server that exposes several variables.
	/// </summary>
	public partial class UANodeManager : Opc.Ua.Server.CustomNodeManager2
	{
		#region Private Methods

		#region AlarmInfoReportedHandler
		/// <summary>
		/// Works in two stages: first the panel totals, then the group counters found by climbing
		/// from the source. A counter whose delta is zero is left untouched, so it gets no new
		/// timestamp and no queued change.
		/// </summary>
		private void UpdateAlarmCounts(ReadWriteTasks.AlarmCounts e)
		{
			// Without an alarm panel only the panel stage is skipped; the group counters below are
			// still updated.
			if (alarmPanel != null)
			{
				if (e.NumEnabled != 0)
				{
					// The delta is added rather than assigned, so the panel keeps a running total;
					// e.g. a value of 5 with NumEnabled of 2 becomes 7.
					alarmPanel.AlarmsNumEnabled.Value += e.NumEnabled;
					// The timestamp is set before the node is queued, so the queued change carries
					// the time of this update.
					alarmPanel.AlarmsNumEnabled.Timestamp = System.DateTime.UtcNow;
					QueueNodeChange(alarmPanel.AlarmsNumEnabled);
				}

				if (e.NumShelved != 0)
				{
					alarmPanel.AlarmsNumShelved.Value += e.NumShelved;
					alarmPanel.AlarmsNumShelved.Timestamp = System.DateTime.UtcNow;
					QueueNodeChange(alarmPanel.AlarmsNumShelved);
				}

				if (e.NumActiveOn != 0)
				{
					alarmPanel.AlarmsNumActiveOn.Value += e.NumActiveOn;
					alarmPanel.AlarmsNumActiveOn.Timestamp = System.DateTime.UtcNow;
					QueueNodeChange(alarmPanel.AlarmsNumActiveOn);
				}

				if (e.NumActiveOff != 0)
				{
					alarmPanel.AlarmsNumActiveOff.Value += e.NumActiveOff;
					alarmPanel.AlarmsNumActiveOff.Timestamp = System.DateTime.UtcNow;
					QueueNodeChange(alarmPanel.AlarmsNumActiveOff);
				}

				if (e.NumActiveOnOff != 0)
				{
					alarmPanel.AlarmsNumActiveOnOff.Value += e.NumActiveOnOff;
					alarmPanel.AlarmsNumActiveOnOff.Timestamp = System.DateTime.UtcNow;
					QueueNodeChange(alarmPanel.AlarmsNumActiveOnOff);
				}

				if (e.NumNotAck != 0)
				{
					alarmPanel.AlarmsNumNotAck.Value += e.NumNotAck;
					alarmPanel.AlarmsNumNotAck.Timestamp = System.DateTime.UtcNow;
					QueueNodeChange(alarmPanel.AlarmsNumNotAck);
				}
			}

			// The climb starts at the source's parent, so the source node itself is never looked
			// up as a group.
			NodeState next = ((BaseInstanceState)e.Source).Parent; // Guaranteed to at least have a non-null source
			// The climb continues only while the ancestor is a ServerFolder and stops at the first
			// null or non-folder parent. Only the unbroken run of folders above the source is
			// visited.
			while (next != null && next is ObjectStates.ServerFolder)
			{
				NodeId nodeId = next.NodeId;
				// A folder with no entry in alarmNodesById has no counters, so it is passed over,
				// but the climb still continues above it.
				if (alarmNodesById.ContainsKey(nodeId))
				{
					// Holds the NodeIds of this group's counter variables; any of them may be
					// null, and each is checked separately below.
					DriverModel.AlarmNodeIds groupNodeInfoItem = alarmNodesById[nodeId];

					if (e.NumShelved != 0)
					{
						BaseVariableState shelvedStateNode = null;
						// The counter is updated only if its NodeId is set, is mapped to a node,
						// and that node is a variable; otherwise it is skipped.
						if (!Opc.Ua.NodeId.IsNull(groupNodeInfoItem.AlarmsNumShelvedStateNodeId) &&
							mapNodeIdToNodeState.ContainsKey(groupNodeInfoItem.AlarmsNumShelvedStateNodeId))
						{
							shelvedStateNode = mapNodeIdToNodeState[groupNodeInfoItem.AlarmsNumShelvedStateNodeId] as BaseVariableState;
						}
						if (shelvedStateNode != null)
						{
							long nodeStateVal;
							// Any exception while reading, converting or writing leaves this
							// counter at its old value. The other counters and higher folders are
							// still processed.
							try
							{
								// The stored value is read as a 64-bit integer whatever its
								// declared type; e.g. a stored 4 with NumShelved of 1 gives 5.
								nodeStateVal = Convert.ToInt64(shelvedStateNode.Value);

								nodeStateVal = nodeStateVal + e.NumShelved;
								BuiltInType builtInType = TypeInfo.GetBuiltInType(shelvedStateNode.DataType, base.Server.TypeTree);
								// The sum is converted back to the node's own built-in data type,
								// looked up through the server's type tree, before it is stored.
								shelvedStateNode.Value = ConvertValue(nodeStateVal, builtInType, 0u, null, false);
								// Unlike the panel totals, group counters get no new timestamp
								// before being queued.
								QueueNodeChange(shelvedStateNode);
							}
							catch
							{ } // Ignore exceptions
						}
					}

					// This block and the four after it repeat the shelved-count steps, each for
					// its own counter NodeId and delta.
					if (e.NumEnabled != 0)
					{
						BaseVariableState enabledStateNode = null;
						if (!Opc.Ua.NodeId.IsNull(groupNodeInfoItem.AlarmsNumEnabledStateNodeId) &&
							mapNodeIdToNodeState.ContainsKey(groupNodeInfoItem.AlarmsNumEnabledStateNodeId))
						{
							enabledStateNode = mapNodeIdToNodeState[groupNodeInfoItem.AlarmsNumEnabledStateNodeId] as BaseVariableState;
						}
						if (enabledStateNode != null)
						{
							long nodeStateVal;
							try
							{
								nodeStateVal = Convert.ToInt64(enabledStateNode.Value);

								nodeStateVal = nodeStateVal + e.NumEnabled;
								BuiltInType builtInType = TypeInfo.GetBuiltInType(enabledStateNode.DataType, base.Server.TypeTree);
								enabledStateNode.Value = ConvertValue(nodeStateVal, builtInType, 0u, null, false);
								QueueNodeChange(enabledStateNode);
							}
							catch
							{ } // Ignore exceptions
						}
					}

					if (e.NumActiveOn != 0)
					{
						BaseVariableState activeOnStateNode = null;
						if (!Opc.Ua.NodeId.IsNull(groupNodeInfoItem.AlarmsNumActiveOnStateNodeId) &&
							mapNodeIdToNodeState.ContainsKey(groupNodeInfoItem.AlarmsNumActiveOnStateNodeId))
						{
							activeOnStateNode = mapNodeIdToNodeState[groupNodeInfoItem.AlarmsNumActiveOnStateNodeId] as BaseVariableState;
						}
						if (activeOnStateNode != null)
						{
							long nodeStateVal;
							try
							{
								nodeStateVal = Convert.ToInt64(activeOnStateNode.Value);

								nodeStateVal = nodeStateVal + e.NumActiveOn;
								BuiltInType builtInType = TypeInfo.GetBuiltInType(activeOnStateNode.DataType, base.Server.TypeTree);
								activeOnStateNode.Value = ConvertValue(nodeStateVal, builtInType, 0u, null, false);
								QueueNodeChange(activeOnStateNode);
							}
							catch
							{ } // Ignore exceptions
						}
					}

					if (e.NumActiveOff != 0)
					{
						BaseVariableState activeOffStateNode = null;
						if (!Opc.Ua.NodeId.IsNull(groupNodeInfoItem.AlarmsNumActiveOffStateNodeId) &&
							mapNodeIdToNodeState.ContainsKey(groupNodeInfoItem.AlarmsNumActiveOffStateNodeId))
						{
							activeOffStateNode = mapNodeIdToNodeState[groupNodeInfoItem.AlarmsNumActiveOffStateNodeId] as BaseVariableState;
						}
						if (activeOffStateNode != null)
						{
							long nodeStateVal;
							try
							{
								nodeStateVal = Convert.ToInt64(activeOffStateNode.Value);

								nodeStateVal = nodeStateVal + e.NumActiveOff;
								BuiltInType builtInType = TypeInfo.GetBuiltInType(activeOffStateNode.DataType, base.Server.TypeTree);
								activeOffStateNode.Value = ConvertValue(nodeStateVal, builtInType, 0u, null, false);
								QueueNodeChange(activeOffStateNode);
							}
							catch
							{ } // Ignore exceptions
						}
					}

					if (e.NumActiveOnOff != 0)
					{
						BaseVariableState activeOnOffStateNode = null;
						if (!Opc.Ua.NodeId.IsNull(groupNodeInfoItem.AlarmsNumActiveOnOffStateNodeId) &&
							mapNodeIdToNodeState.ContainsKey(groupNodeInfoItem.AlarmsNumActiveOnOffStateNodeId))
						{
							activeOnOffStateNode = mapNodeIdToNodeState[groupNodeInfoItem.AlarmsNumActiveOnOffStateNodeId] as BaseVariableState;
						}
						if (activeOnOffStateNode != null)
						{
							long nodeStateVal;
							try
							{
								nodeStateVal = Convert.ToInt64(activeOnOffStateNode.Value);

								nodeStateVal = nodeStateVal + e.NumActiveOnOff;
								BuiltInType builtInType = TypeInfo.GetBuiltInType(activeOnOffStateNode.DataType, base.Server.TypeTree);
								activeOnOffStateNode.Value = ConvertValue(nodeStateVal, builtInType, 0u, null, false);
								QueueNodeChange(activeOnOffStateNode);
							}
							catch
							{ } // Ignore exceptions
						}
					}

					// The not-acknowledged count is the last counter handled for this group before
					// the climb moves up a level.
					if (e.NumNotAck != 0)
					{
						BaseVariableState notAckStateNode = null;
						if (!Opc.Ua.NodeId.IsNull(groupNodeInfoItem.AlarmsNumNotAckStateNodeId) &&
							mapNodeIdToNodeState.ContainsKey(groupNodeInfoItem.AlarmsNumNotAckStateNodeId))
						{
							notAckStateNode = mapNodeIdToNodeState[groupNodeInfoItem.AlarmsNumNotAckStateNodeId] as BaseVariableState;
						}
						if (notAckStateNode != null)
						{
							long nodeStateVal;
							try
							{
								nodeStateVal = Convert.ToInt64(notAckStateNode.Value);

								nodeStateVal = nodeStateVal + e.NumNotAck;
								BuiltInType builtInType = TypeInfo.GetBuiltInType(notAckStateNode.DataType, base.Server.TypeTree);
								notAckStateNode.Value = ConvertValue(nodeStateVal, builtInType, 0u, null, false);
								QueueNodeChange(notAckStateNode);
							}
							catch
							{ } // Ignore exceptions
						}
					}
				}
				// Every registered folder on the way up receives the same delta. A change reported
				// at a leaf is therefore counted once at each group level above it.
				next = ((BaseInstanceState)next).Parent;
			}
		}
		#endregion
		#endregion
	}
}
