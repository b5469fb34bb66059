/*
 * Builds, caches and returns OPC UA alarm condition nodes for this event source from AlarmStatus
 * descriptions. The method first checks the mainConditions or branchConditions cache under
 * syncLock. Outside the lock it picks a concrete alarm class from AlarmStatus.type, attaches the
 * optional members its CreateAlrMember flags ask for, and creates the node with the shared
 * systemContext. It then fills the standard event fields and wires this source's handler methods.
 * A condition without a branch also becomes a child of this source, and the finished node is
 * stored in the same cache that was checked, so later calls with the same nodeId return it.
 */
using Opc.Ua;
using System;
using UFUAModel;
using AccessLevels = Opc.Ua.AccessLevels;

namespace DorsaNex
{
    /// <summary>
    /// A source of events and alarms.
    /// </summary>
    public partial class SourceState : BaseObjectState
    {
        /// <summary>
        /// Creates an alarm with an input condition state.
        /// </summary>
        /// <param name="AlarmStatus">The input alarm to create.</param>
        /// <param name="branchId">the branch identifier</param>
        /// <param name="conditionaName">The condition name; the symbolic name is used when null.</param>
        /// <returns>The alarm state.</returns>
        public AlarmConditionState GetOrCreateAlarmConditionState(AlarmStatus AlarmStatus, NodeId branchId = null, string conditionaName = null)
        {
            AlarmConditionState alarmConditionState = null;
            // syncLock guards both caches, but it is held only for the lookup and released while
            // the node is built, so construction does not block other callers on this lock.
            lock (syncLock)
            {
                // With no branch the condition is looked up in mainConditions, and with a
                // branch in branchConditions, both keyed by AlarmStatus.nodeId. A cache hit returns
                // the existing node and ignores conditionaName.
                if (branchId is null)
                {
                    if (mainConditions.TryGetValue(AlarmStatus.nodeId, out alarmConditionState))
                        return alarmConditionState;
                }
                else
                {
                    // The branch cache is keyed by nodeId alone, so a later call with a different
                    // branchId but the same nodeId gets the branch node cached first.
                    if (branchConditions.TryGetValue(AlarmStatus.nodeId, out alarmConditionState))
                        return alarmConditionState;
                }
            }

            // The concrete class fixed here is later reported as EventType; any AlarmType not
            // listed falls to a plain AlarmConditionState with no limit properties.
            switch (AlarmStatus.type)
            {
                case AlarmType.Trip:
                    {
                        // Trip alarms get a NormalState property, the off-normal member that holds
                        // the NodeId of the variable with the normal value; it is attached but
                        // left unfilled here.
                        var offNormal = new TripAlarmState(this);
                        offNormal.NormalState = new PropertyState<NodeId>(offNormal);
                        alarmConditionState = offNormal;
                        break;
                    }
                case AlarmType.ExclusiveLevel:
                    {
                        var alarm = new ExclusiveLevelAlarmState(this);
                        // Limits is read by position: index 0 is HighHigh, 1 High, 2 Low and 3
                        // LowLow, so it must hold at least four entries for any limit alarm type.
                        alarm.HighHighLimit = new PropertyState<double>(alarm);
                        alarm.HighLimit = new PropertyState<double>(alarm);
                        alarm.LowLimit = new PropertyState<double>(alarm);
                        alarm.LowLowLimit = new PropertyState<double>(alarm);
                        // A limit with a value becomes readable and writable, and a missing one
                        // gets no access; for Limits {90, null, null, 10}, HighHighLimit and
                        // LowLowLimit are CurrentReadOrWrite while HighLimit and LowLimit are
                        // None.
                        alarm.HighHighLimit.AccessLevel = AlarmStatus.Limits[0].HasValue ? AccessLevels.CurrentReadOrWrite : AccessLevels.None;
                        alarm.HighLimit.AccessLevel = AlarmStatus.Limits[1].HasValue ? AccessLevels.CurrentReadOrWrite : AccessLevels.None;
                        alarm.LowLimit.AccessLevel = AlarmStatus.Limits[2].HasValue ? AccessLevels.CurrentReadOrWrite : AccessLevels.None;
                        alarm.LowLowLimit.AccessLevel = AlarmStatus.Limits[3].HasValue ? AccessLevels.CurrentReadOrWrite : AccessLevels.None;
                        alarmConditionState = alarm;
                        break;
                    }
                case AlarmType.NonExclusiveLevel:
                    {
                        var alarm = new NonExclusiveLevelAlarmState(this);
                        alarm.HighHighLimit = new PropertyState<double>(alarm);
                        alarm.HighLimit = new PropertyState<double>(alarm);
                        alarm.LowLimit = new PropertyState<double>(alarm);
                        alarm.LowLowLimit = new PropertyState<double>(alarm);
                        // Non-exclusive alarms can have several limits active at once, so each
                        // limit gets its own two-state member besides its limit property; the
                        // exclusive types have no such members.
                        alarm.HighHighState = new TwoStateVariableState(alarm);
                        alarm.HighState = new TwoStateVariableState(alarm);
                        alarm.LowState = new TwoStateVariableState(alarm);
                        alarm.LowLowState = new TwoStateVariableState(alarm);
                        alarm.HighHighLimit.AccessLevel = AlarmStatus.Limits[0].HasValue ? AccessLevels.CurrentReadOrWrite : AccessLevels.None;
                        alarm.HighLimit.AccessLevel = AlarmStatus.Limits[1].HasValue ? AccessLevels.CurrentReadOrWrite : AccessLevels.None;
                        alarm.LowLimit.AccessLevel = AlarmStatus.Limits[2].HasValue ? AccessLevels.CurrentReadOrWrite : AccessLevels.None;
                        alarm.LowLowLimit.AccessLevel = AlarmStatus.Limits[3].HasValue ? AccessLevels.CurrentReadOrWrite : AccessLevels.None;
                        alarmConditionState = alarm;
                        break;
                    }
                case AlarmType.ExclusiveDeviation:
                    {
                        var alarm = new ExclusiveDeviationAlarmState(this);
                        alarm.HighHighLimit = new PropertyState<double>(alarm);
                        alarm.HighLimit = new PropertyState<double>(alarm);
                        alarm.LowLimit = new PropertyState<double>(alarm);
                        alarm.LowLowLimit = new PropertyState<double>(alarm);
                        alarm.HighHighLimit.AccessLevel = AlarmStatus.Limits[0].HasValue ? AccessLevels.CurrentReadOrWrite : AccessLevels.None;
                        alarm.HighLimit.AccessLevel = AlarmStatus.Limits[1].HasValue ? AccessLevels.CurrentReadOrWrite : AccessLevels.None;
                        alarm.LowLimit.AccessLevel = AlarmStatus.Limits[2].HasValue ? AccessLevels.CurrentReadOrWrite : AccessLevels.None;
                        alarm.LowLowLimit.AccessLevel = AlarmStatus.Limits[3].HasValue ? AccessLevels.CurrentReadOrWrite : AccessLevels.None;
                        alarmConditionState = alarm;
                        break;
                    }
                case AlarmType.NonExclusiveDeviation:
                    {
                        var alarm = new NonExclusiveDeviationAlarmState(this);
                        alarm.HighHighLimit = new PropertyState<double>(alarm);
                        alarm.HighLimit = new PropertyState<double>(alarm);
                        alarm.LowLimit = new PropertyState<double>(alarm);
                        alarm.LowLowLimit = new PropertyState<double>(alarm);
                        alarm.HighHighState = new TwoStateVariableState(alarm);
                        alarm.HighState = new TwoStateVariableState(alarm);
                        alarm.LowState = new TwoStateVariableState(alarm);
                        alarm.LowLowState = new TwoStateVariableState(alarm);
                        // Unlike the level and exclusive deviation cases, a missing limit here
                        // falls back to CurrentWrite rather than None, and both rate-of-change
                        // cases below do the same.
                        alarm.HighHighLimit.AccessLevel = AlarmStatus.Limits[0].HasValue ? AccessLevels.CurrentReadOrWrite : AccessLevels.CurrentWrite;
                        alarm.HighLimit.AccessLevel = AlarmStatus.Limits[1].HasValue ? AccessLevels.CurrentReadOrWrite : AccessLevels.CurrentWrite;
                        alarm.LowLimit.AccessLevel = AlarmStatus.Limits[2].HasValue ? AccessLevels.CurrentReadOrWrite : AccessLevels.CurrentWrite;
                        alarm.LowLowLimit.AccessLevel = AlarmStatus.Limits[3].HasValue ? AccessLevels.CurrentReadOrWrite : AccessLevels.CurrentWrite;
                        alarmConditionState = alarm;
                        break;
                    }
                case AlarmType.ExclusiveRateOfChange:
                    {
                        var alarm = new ExclusiveRateOfChangeAlarmState(this);
                        alarm.HighHighLimit = new PropertyState<double>(alarm);
                        alarm.HighLimit = new PropertyState<double>(alarm);
                        alarm.LowLimit = new PropertyState<double>(alarm);
                        alarm.LowLowLimit = new PropertyState<double>(alarm);
                        alarm.HighHighLimit.AccessLevel = AlarmStatus.Limits[0].HasValue ? AccessLevels.CurrentReadOrWrite : AccessLevels.CurrentWrite;
                        alarm.HighLimit.AccessLevel = AlarmStatus.Limits[1].HasValue ? AccessLevels.CurrentReadOrWrite : AccessLevels.CurrentWrite;
                        alarm.LowLimit.AccessLevel = AlarmStatus.Limits[2].HasValue ? AccessLevels.CurrentReadOrWrite : AccessLevels.CurrentWrite;
                        alarm.LowLowLimit.AccessLevel = AlarmStatus.Limits[3].HasValue ? AccessLevels.CurrentReadOrWrite : AccessLevels.CurrentWrite;
                        alarmConditionState = alarm;
                        break;
                    }
                case AlarmType.NonExclusiveRateOfChange:
                    {
                        var alarm = new NonExclusiveRateOfChangeAlarmState(this);
                        alarm.HighHighLimit = new PropertyState<double>(alarm);
                        alarm.HighLimit = new PropertyState<double>(alarm);
                        alarm.LowLimit = new PropertyState<double>(alarm);
                        alarm.LowLowLimit = new PropertyState<double>(alarm);
                        alarm.HighHighState = new TwoStateVariableState(alarm);
                        alarm.HighState = new TwoStateVariableState(alarm);
                        alarm.LowState = new TwoStateVariableState(alarm);
                        alarm.LowLowState = new TwoStateVariableState(alarm);
                        alarm.HighHighLimit.AccessLevel = AlarmStatus.Limits[0].HasValue ? AccessLevels.CurrentReadOrWrite : AccessLevels.CurrentWrite;
                        alarm.HighLimit.AccessLevel = AlarmStatus.Limits[1].HasValue ? AccessLevels.CurrentReadOrWrite : AccessLevels.CurrentWrite;
                        alarm.LowLimit.AccessLevel = AlarmStatus.Limits[2].HasValue ? AccessLevels.CurrentReadOrWrite : AccessLevels.CurrentWrite;
                        alarm.LowLowLimit.AccessLevel = AlarmStatus.Limits[3].HasValue ? AccessLevels.CurrentReadOrWrite : AccessLevels.CurrentWrite;
                        alarmConditionState = alarm;
                        break;
                    }
                default:
                    {
                        // This base class carries no limits, so AlarmStatus.Limits is not read for
                        // these types.
                        alarmConditionState = new AlarmConditionState(this);
                        break;
                    }
            }

            // SymbolicName is set before Create, and it also serves as the ConditionName fallback
            // further down.
            alarmConditionState.SymbolicName = AlarmStatus.Name;

            #region others设定

            // ClientUserId is attached unconditionally, with no flag to leave it out.
            alarmConditionState.ClientUserId = new PropertyState<string>(alarmConditionState);

            #endregion

            #region Acked  Confirmed

            // AckedState is always attached. The flag only adds TransitionTime and
            // EffectiveDisplayName and runs Create, which gives the member its standard browse
            // name ahead of the alarm's own Create.
            alarmConditionState.AckedState = new TwoStateVariableState(alarmConditionState);
            if (AlarmStatus.CreateAlrMemberAckedState)
            {
                alarmConditionState.AckedState.TransitionTime = new PropertyState<DateTime>(alarmConditionState.AckedState);
                alarmConditionState.AckedState.EffectiveDisplayName = new PropertyState<LocalizedText>(alarmConditionState.AckedState);
                alarmConditionState.AckedState.Create(systemContext, null, new QualifiedName(Opc.Ua.BrowseNames.AckedState), null, false);
            }
            if (AlarmStatus.CreateAlrMemberConfirmedState)
            {
                // ConfirmedState depends on CreateAlrMemberConfirmedState, while the Confirm
                // method depends on the separate CreateAlrMemberConfirm, so a node can carry one
                // without the other.
                alarmConditionState.ConfirmedState = new TwoStateVariableState(alarmConditionState);
                alarmConditionState.ConfirmedState.TransitionTime = new PropertyState<DateTime>(alarmConditionState.ConfirmedState);
                alarmConditionState.ConfirmedState.EffectiveDisplayName = new PropertyState<LocalizedText>(alarmConditionState.ConfirmedState);
                alarmConditionState.ConfirmedState.Create(systemContext, null, new QualifiedName(Opc.Ua.BrowseNames.ConfirmedState), null, false);
            }

            #endregion

            #region Comment

            alarmConditionState.Comment = new ConditionVariableState<LocalizedText>(alarmConditionState);
            // Acknowledge and AddComment are always attached; all three methods use
            // AddCommentMethodState, which takes an EventId and a comment as arguments.
            alarmConditionState.Acknowledge = new AddCommentMethodState(alarmConditionState);
            if (AlarmStatus.CreateAlrMemberConfirm)
            {
                alarmConditionState.Confirm = new AddCommentMethodState(alarmConditionState);
            }
            alarmConditionState.AddComment = new AddCommentMethodState(alarmConditionState);

            #endregion

            // Suppression and shelving members are added only when branchId is null or
            // NodeId.Null, so branch copies of a condition never carry them.
            if (NodeId.IsNull(branchId))
            {
                #region SuppressedState

                if (AlarmStatus.CreateAlrMemberSuppressedState)
                {
                    alarmConditionState.SuppressedState = new TwoStateVariableState(alarmConditionState);
                    alarmConditionState.SuppressedState.TransitionTime = new PropertyState<DateTime>(alarmConditionState.SuppressedState);
                    alarmConditionState.SuppressedState.EffectiveDisplayName = new PropertyState<LocalizedText>(alarmConditionState.SuppressedState);
                    alarmConditionState.SuppressedState.Create(systemContext, null, new QualifiedName(Opc.Ua.BrowseNames.SuppressedState), null, false);
                }
                #endregion

                #region Shelving

                if (AlarmStatus.CreateAlrMemberShelvingState)
                {
                    // ShelvingState and its LastTransition are attached here; OnShelve and
                    // OnTimedUnshelve are still wired further down when this member is absent.
                    alarmConditionState.ShelvingState = new ShelvedStateMachineState(alarmConditionState);
                    alarmConditionState.ShelvingState.LastTransition = new FiniteTransitionVariableState(alarmConditionState.ShelvingState);
                    alarmConditionState.ShelvingState.LastTransition.TransitionTime = new PropertyState<DateTime>(alarmConditionState.ShelvingState);
                }
                #endregion
            }

            #region Enabled

            // EnabledState is always attached, and the flag only adds its TransitionTime and
            // EffectiveDisplayName and initializes it under its standard browse name.
            alarmConditionState.EnabledState = new TwoStateVariableState(alarmConditionState);
            if (AlarmStatus.CreateAlrMemberEnabledState)
            {
                alarmConditionState.EnabledState.TransitionTime = new PropertyState<DateTime>(alarmConditionState.EnabledState);
                alarmConditionState.EnabledState.EffectiveDisplayName = new PropertyState<LocalizedText>(alarmConditionState.EnabledState);
                alarmConditionState.EnabledState.Create(systemContext, null, new QualifiedName(Opc.Ua.BrowseNames.EnabledState), null, false);
            }

            #endregion

            #region ActiveState

            alarmConditionState.ActiveState = new TwoStateVariableState(alarmConditionState);
            if (AlarmStatus.CreateAlrMemberActiveState)
            {
                alarmConditionState.ActiveState.TransitionTime = new PropertyState<DateTime>(alarmConditionState.ActiveState);
                alarmConditionState.ActiveState.EffectiveDisplayName = new PropertyState<LocalizedText>(alarmConditionState.ActiveState);
                alarmConditionState.ActiveState.Create(systemContext, null, new QualifiedName(Opc.Ua.BrowseNames.ActiveState), null, false);
            }
            #endregion

            #region Quality
            // Quality is always attached, but it is set to Good and initialized under its standard
            // browse name only when the flag is on.
            alarmConditionState.Quality = new ConditionVariableState<Opc.Ua.StatusCode>(alarmConditionState);
            if (AlarmStatus.CreateAlrMemberQuality)
            {
                alarmConditionState.Quality.StatusCode = new Opc.Ua.StatusCode(Opc.Ua.StatusCodes.Good);
                alarmConditionState.Quality.Create(systemContext, null, new QualifiedName(Opc.Ua.BrowseNames.Quality), null, false);
            }
            #endregion

            #region LocalTime
            // LocalTime is assigned only when CreateAlrMemberLocalTime is set; its Value is written
            // further down only then.
            if (AlarmStatus.CreateAlrMemberLocalTime)
            {
                alarmConditionState.LocalTime = new PropertyState<TimeZoneDataType>(alarmConditionState);
            }
            #endregion

            // All optional members are attached before this call, so that Create, with
            // assignNodeIds true, gives them NodeIds together with the alarm; the browse name is
            // AlarmStatus.Name in this source's own namespace index.
            alarmConditionState.ReferenceTypeId = ReferenceTypeIds.HasComponent;
            alarmConditionState.Create(systemContext, null, new QualifiedName(AlarmStatus.Name, BrowseName.NamespaceIndex), null, true);

            if (NodeId.IsNull(branchId))
            {
                // Only main conditions become children of this source in the address space; a
                // branch node is built and cached but not attached here.
                AddChild(alarmConditionState);
            }

            // EventType reports the type definition of the class chosen by the switch; for an
            // ExclusiveLevel status, that is the id of ExclusiveLevelAlarmType.
            alarmConditionState.EventType.Value = alarmConditionState.TypeDefinitionId;
            // SourceNode and SourceName tie every condition built here to this source object.
            alarmConditionState.SourceNode.Value = NodeId;
            alarmConditionState.SourceName.Value = sourceName;
            // Without an explicit name, ConditionName falls back to SymbolicName, which is
            // AlarmStatus.Name.
            alarmConditionState.ConditionName.Value = conditionaName ?? alarmConditionState.SymbolicName;
            // Time and ReceiveTime share one UTC instant, read once and copied.
            alarmConditionState.Time.Value = System.DateTime.UtcNow;
            alarmConditionState.ReceiveTime.Value = alarmConditionState.Time.Value;
            alarmConditionState.LocalTime?.Value = Utils.GetTimeZoneInfo();
            // BranchId stays null for a main condition and holds the passed id for a branch.
            alarmConditionState.BranchId.Value = branchId;

            // Enable/disable and method calls on this node go to this source's handlers; each
            // handler is assigned whichever optional members exist.
            alarmConditionState.OnEnableDisable = EnableDisableAlarm;
            alarmConditionState.OnAcknowledge = AcknowledgeAlarm;
            alarmConditionState.OnAddComment = AddCommentAlarm;
            alarmConditionState.OnConfirm = ConfirmAlarm;
            alarmConditionState.OnShelve = ShelveAlarm;
            alarmConditionState.OnTimedUnshelve = UnshelveAlarm;

            // Handle keeps the input AlarmStatus on the node, so code holding only the node can
            // reach its description.
            alarmConditionState.Handle = AlarmStatus;

            // The entry is written with the indexer, so if another call stored a node for the same
            // nodeId while this one was being built, this node replaces it in the cache.
            lock (syncLock)
            {
                if (branchId is null)
                    mainConditions[AlarmStatus.nodeId] = alarmConditionState;
                else
                    branchConditions[AlarmStatus.nodeId] = alarmConditionState;
            }

            return alarmConditionState;
        }


    }
}
