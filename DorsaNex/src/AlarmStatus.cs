using System;
using System.Collections.Generic;
using System.Linq;
using Opc.Ua;
using UFUAModel;
using DrariNex;

namespace DorsaNex
{
    /// <summary>
    /// The settings and runtime state of one alarm threshold: what the server (JalvoVo) configures
    /// from the project, what SourceState evaluates readings against, and what is stored in the
    /// alarm's persistence file. Branches are child statuses kept with this one (parentId set).
    /// </summary>
    public class AlarmStatus : ICloneable
    {
        /// <summary>State of an alarm that has never been raised: enabled, nothing to acknowledge or confirm.</summary>
        public const AlarmState InitialState = AlarmState.Enabled | AlarmState.Acknowledged | AlarmState.Confirmed;

        private List<AlarmStatus> branches = new List<AlarmStatus>();
        private AlarmStatus parent;

        // Identity and texts.
        public NodeId nodeId;
        public NodeId parentId;
        public string Name;
        public string Message;
        public string Expression;

        // Settings from the alarm definition and threshold.
        public AlarmType type;
        public TripCondition TripCondition;
        public double ActivationValue;
        public uint? ActivationValueQuality;
        public ExceptionDeviationFormat ExceptionDeviationFormat;
        public double?[] Limits = new double?[4];
        public uint?[] LimitsQuality = new uint?[4];
        public Range range;
        public Range instrumentRange;
        public EventSeverity Severity;
        public bool QualityGoodOnly;
        public bool BeepEnabled;
        public string SoundFile;
        public bool RepeatSoundContinuously;
        public bool UseTimeStamp;
        public bool SaveEventsLog;
        public bool SaveBranches;
        public bool SupportAck;
        public bool SupportReset;
        public double TimeUnit;
        public double DelayTimeOn;
        public double DelayTimeOff;
        public DataValue[] TagAliasLastValues;
        public DataValue[] TagAliasShowValues;
        public bool isTotalTimeOn;
        public UFUATagLogEntity StatisticsData;
        public bool CreateAlrMemberAckedState;
        public bool CreateAlrMemberConfirmedState;
        public bool CreateAlrMemberConfirm;
        public bool CreateAlrMemberSuppressedState;
        public bool CreateAlrMemberShelvingState;
        public bool CreateAlrMemberEnabledState;
        public bool CreateAlrMemberActiveState;
        public bool CreateAlrMemberQuality;
        public bool CreateAlrMemberLocalTime;

        // Runtime state (stored by SourceState.SaveAlarmStatus).
        public AlarmState state = InitialState;
        public AlarmState previousState = InitialState;
        public double lastValue;
        public uint lastQuality;
        public bool isOffline;
        public string Comment;
        public string UserName;
        public ulong Occurence;
        public ulong Sequence;
        public DateTime Time;
        public DateTime lastTimeUpdated;
        public DateTime lastTimeStateChanged;
        public DateTime EnableTime;
        public DateTime AcknowledgeTime;
        public DateTime ConfirmTime;
        public DateTime SuppressTime;
        public DateTime ActiveTime;
        public DateTime ShelvingTime;
        public byte[] serverEventId;

        // What a queued copy reports with its event (see CreateSnapshot).
        public bool StatusChanged;
        public bool NotifyEvent = true;
        public string EventComment;
        public string EventUserName;
        public TimeSpan Duration;

        public bool isEnabled
        {
            get { return (state & AlarmState.Enabled) != 0; }
        }

        /// <summary>
        /// The condition id of a threshold: one per tag, prototype instance, alarm definition and
        /// expression, the same on every start, so that the stored state finds its alarm again.
        /// </summary>
        public static NodeId ConstructNodeId(NodeId tagNodeId, NodeId reference, DorsaNexDefinition definition, ushort namespaceIndex, string expression)
        {
            return new NodeId(string.Join("/", tagNodeId.Identifier, NodeId.IsNull(reference) ? string.Empty : reference.Identifier, definition.NodeId, expression ?? string.Empty), namespaceIndex);
        }

        /// <summary>
        /// An alarm with nothing left to acknowledge or confirm, not deleted yet, and inactive
        /// (a branch keeps the active state it recorded, so that does not count for it).
        /// </summary>
        public static bool IsDeletable(AlarmStatus status)
        {
            AlarmState pending = NodeId.IsNull(status.parentId) ? AlarmState.Active : AlarmState.Undefined;
            return (status.state & (pending | AlarmState.Deleted)) == 0
                && (status.state & (AlarmState.Acknowledged | AlarmState.Confirmed)) == (AlarmState.Acknowledged | AlarmState.Confirmed);
        }

        /// <summary>Sets or clears the given flags; true when the state changed.</summary>
        public bool SetState(AlarmState flags, bool value)
        {
            AlarmState old = state;
            state = value ? state | flags : state & ~flags;
            return state != old;
        }

        public void SetDeleted(bool deleted)
        {
            SetState(AlarmState.Deleted, deleted);
        }

        // Written by the server's enable, activation and limit tags.
        public void SetEnabled(bool enabled)
        {
            if (SetState(AlarmState.Enabled, enabled))
                EnableTime = DateTime.UtcNow;
        }

        public void SetActivationValue(double value) { ActivationValue = value; }
        public void HighHigh(double value) { Limits[0] = value; }
        public void High(double value) { Limits[1] = value; }
        public void Low(double value) { Limits[2] = value; }
        public void LowLow(double value) { Limits[3] = value; }

        public object Clone()
        {
            AlarmStatus copy = (AlarmStatus)MemberwiseClone();
            copy.Limits = (double?[])Limits?.Clone();
            copy.LimitsQuality = (uint?[])LimitsQuality?.Clone();
            copy.branches = new List<AlarmStatus>();
            return copy;
        }

        /// <summary>
        /// A copy of the current state to queue for its condition: it gets a new event id, and
        /// reports an event when <paramref name="statusChanged"/> is set.
        /// </summary>
        public AlarmStatus CreateSnapshot(bool statusChanged)
        {
            if (statusChanged)
                Sequence++;
            AlarmStatus copy = (AlarmStatus)Clone();
            copy.serverEventId = null;
            copy.StatusChanged = statusChanged;
            copy.EventComment = null;
            copy.EventUserName = null;
            copy.Duration = TimeSpan.Zero;
            return copy;
        }

        /// <summary>The snapshot of an activation (counted as an occurrence) or a deactivation lasting <paramref name="duration"/>.</summary>
        public AlarmStatus CreateTransitionSnapshot(bool statusChanged, TimeSpan duration)
        {
            if ((state & AlarmState.Active) != 0)
                Occurence++;
            AlarmStatus copy = CreateSnapshot(statusChanged);
            copy.Duration = duration;
            return copy;
        }

        /// <summary>A new child status of this alarm, with its settings but no node id yet.</summary>
        public AlarmStatus GetChildState()
        {
            AlarmStatus child = (AlarmStatus)Clone();
            child.nodeId = null;
            child.parentId = nodeId;
            child.serverEventId = null;
            child.StatusChanged = false;
            child.parent = this;
            lock (branches)
                branches.Add(child);
            return child;
        }

        /// <summary>A branch keeping the current state as history, under a new node id.</summary>
        public AlarmStatus CreateBranch()
        {
            AlarmStatus branch = GetChildState();
            branch.nodeId = new NodeId(Guid.NewGuid(), nodeId.NamespaceIndex);
            return branch;
        }

        /// <summary>
        /// The oldest branches past <paramref name="maxBranches"/> (no limit when not positive),
        /// marked deleted and dropped, so that their conditions and stored rows go.
        /// </summary>
        public IList<AlarmStatus> GetBranchUpdates(int maxBranches)
        {
            List<AlarmStatus> updates = new List<AlarmStatus>();
            lock (branches)
            {
                while (maxBranches > 0 && branches.Count > maxBranches)
                {
                    AlarmStatus oldest = branches[0];
                    branches.RemoveAt(0);
                    oldest.SetState(AlarmState.Deleted, true);
                    updates.Add(oldest.CreateSnapshot(false));
                }
            }
            return updates;
        }

        /// <summary>Takes the texts the runtime alarm settings change.</summary>
        public void Update(AlarmStatus item)
        {
            Name = item.Name;
            Message = item.Message;
        }

        public void UpdateChilds(AlarmStatus item)
        {
            lock (branches)
            {
                foreach (AlarmStatus child in branches.Where(b => b.nodeId == item.nodeId))
                    child.Update(item);
            }
        }

        /// <summary>The status a condition method acts on: this one, or the branch with that id.</summary>
        private AlarmStatus FindTarget(NodeId branchId)
        {
            if (NodeId.IsNull(branchId) || branchId == nodeId)
                return this;
            lock (branches)
                return branches.FirstOrDefault(b => b.nodeId == branchId);
        }

        /// <summary>Drops a branch that is done with (deleted) from its alarm.</summary>
        private static void ReleaseTarget(AlarmStatus target)
        {
            if (target.parent != null && (target.state & AlarmState.Deleted) != 0)
                lock (target.parent.branches)
                    target.parent.branches.Remove(target);
        }

        /// <summary>After an operator action: the snapshot to queue, with the comment and user for the event log.</summary>
        private IList<AlarmStatus> ActionSnapshot(AlarmStatus target, LocalizedText comment, string user)
        {
            AlarmStatus copy = target.CreateSnapshot(true);
            copy.EventComment = comment?.Text;
            copy.EventUserName = user;
            ReleaseTarget(target);
            return new List<AlarmStatus> { copy };
        }

        private static void SetComment(AlarmStatus target, LocalizedText comment, string user)
        {
            target.Comment = comment?.Text;
            target.UserName = user;
            target.Time = DateTime.UtcNow;
        }

        /// <summary>Enables or disables the alarm (Enable/Disable method); empty when it already is.</summary>
        public IList<AlarmStatus> EnableDisable(bool enable)
        {
            return ChangeOwnState(AlarmState.Enabled, enable, ref EnableTime);
        }

        /// <summary>Sets or clears a flag of the alarm itself, stamping Time and <paramref name="stateTime"/>
        /// with now; empty when the flag already is so.</summary>
        private IList<AlarmStatus> ChangeOwnState(AlarmState flag, bool value, ref DateTime stateTime)
        {
            if (!SetState(flag, value))
                return new List<AlarmStatus>();
            stateTime = Time = DateTime.UtcNow;
            return new List<AlarmStatus> { CreateSnapshot(true) };
        }

        /// <summary>The enable tag's value.</summary>
        public IList<AlarmStatus> SetValue(bool enable)
        {
            return EnableDisable(enable);
        }

        /// <summary>Adds a comment (AddComment method); empty for an unknown branch.</summary>
        public IList<AlarmStatus> AddComment(NodeId branchId, LocalizedText comment, string user)
        {
            AlarmStatus target = FindTarget(branchId);
            if (target == null)
                return new List<AlarmStatus>();
            SetComment(target, comment, user);
            return ActionSnapshot(target, comment, user);
        }

        /// <summary>Acknowledges (Acknowledge method); empty when already acknowledged.</summary>
        public IList<AlarmStatus> Acknowledge(NodeId branchId, LocalizedText comment, string user)
        {
            return SetTargetState(branchId, AlarmState.Acknowledged, comment, user, target => target.AcknowledgeTime = target.Time);
        }

        /// <summary>Confirms, that is resets (Confirm method); empty when already confirmed.</summary>
        public IList<AlarmStatus> Confirm(NodeId branchId, LocalizedText comment, string user)
        {
            return SetTargetState(branchId, AlarmState.Confirmed, comment, user, target => target.ConfirmTime = target.Time);
        }

        /// <summary>
        /// Sets a flag of the alarm or one of its branches from an operator action, with its
        /// comment, user and time (<paramref name="stampTime"/> copies that time to the flag's
        /// own); a target left with nothing pending is marked deleted. Empty for an unknown branch
        /// or when the flag is already set.
        /// </summary>
        private IList<AlarmStatus> SetTargetState(NodeId branchId, AlarmState flag, LocalizedText comment, string user, Action<AlarmStatus> stampTime)
        {
            AlarmStatus target = FindTarget(branchId);
            if (target == null || !target.SetState(flag, true))
                return new List<AlarmStatus>();
            SetComment(target, comment, user);
            stampTime(target);
            if (IsDeletable(target))
                target.SetState(AlarmState.Deleted, true);
            return ActionSnapshot(target, comment, user);
        }

        /// <summary>Shelves or unshelves (Shelve methods); empty when it already is.</summary>
        public IList<AlarmStatus> Shelve(bool shelve)
        {
            return ChangeOwnState(AlarmState.Shelved, shelve, ref ShelvingTime);
        }

        /// <summary>Ends a timed shelving; empty when not shelved.</summary>
        public IList<AlarmStatus> TimedUnshelve()
        {
            return Shelve(false);
        }

        /// <summary>The dialog's answer for a retained alarm: a channel fault (offline) or a real alarm.</summary>
        public void SetOffline(bool offline)
        {
            isOffline = offline;
        }
    }
}
