/*
 * Copies an alarm status snapshot onto an OPC UA alarm condition node, and builds dialog condition
 * nodes under this source. ApplyAlarmStatus first re-keys the condition in activeConditions under
 * syncLock. It removes the entry stored under the old EventId hex string, settles the event id,
 * and adds the condition back under the new id. It then maps the AlarmState flags, times, message,
 * comment, severity, quality and limits onto the condition. For the main branch only, it reports
 * the change through OnAlarmStateChanged. CreateDialog builds a DialogConditionState child, wires
 * RespondToDialog as its response handler, activates it and returns it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime;
using Opc.Ua;

namespace DorsaNex
{
    /// <summary>
    /// 报警源节点
    /// </summary>
    public partial class SourceState : BaseObjectState
    {
        /// <summary>
        /// 设置各种状态
        /// </summary>
        private void ApplyAlarmStatus(AlarmConditionState condition, AlarmStatus state)
        {
            // Monitor.Enter with a ref flag lets the finally block call Exit only when the lock
            // was actually acquired.
            bool lockTaken = false;

            // 移除旧的活动条件
            if (condition.EventId.Value != null)
            {
                try
                {
                    // The removal happens before the EventId changes because the dictionary key is
                    // the hex form of the current id; once the id is replaced, the old entry could
                    // no longer be found.
                    Monitor.Enter(syncLock, ref lockTaken);
                    // 删除
                    activeConditions.Remove(Utils.ToHexString(condition.EventId.Value));
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(syncLock);
                    }
                }
            }

            // 事件ID
            if (state.serverEventId == null)
            {
                // No id is stored in the status yet, so a fresh 16-byte Guid becomes the event id.
                condition.EventId.Value = Guid.NewGuid().ToByteArray();
            }
            else
            {
                condition.EventId.Value = state.serverEventId;
            }

            // Writing the id back into the status means later calls with the same status reuse
            // this id instead of generating a new one.
            state.serverEventId = condition.EventId.Value;
            condition.Time.Value = DateTime.UtcNow;
            // Time is set to now only so ReceiveTime receives the current clock; Time itself is
            // overwritten with state.Time a few lines later.
            condition.ReceiveTime.Value = condition.Time.Value;

            // The flag is reset because the same variable guards the second lock block.
            lockTaken = false;
            try
            {
                Monitor.Enter(syncLock, ref lockTaken);
                // 增加
                activeConditions[Utils.ToHexString(condition.EventId.Value)] = condition;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(syncLock);
                }
            }

            // Retain starts as true and is cleared further down only when the Deleted flag is
            // present.
            condition.Retain.Value = true;
            condition.Time.Value = state.Time;

            // Each two-state value is driven by testing one AlarmState bit; for example, a status
            // containing Active but not Acknowledged yields an active, unacknowledged condition.
            condition.SetEnableState(systemContext, (state.state & AlarmState.Enabled) != 0);
            condition.SetConfirmedState(systemContext, (state.state & AlarmState.Confirmed) != 0);
            condition.SetAcknowledgedState(systemContext, (state.state & AlarmState.Acknowledged) != 0);
            condition.SetActiveState(systemContext, (state.state & AlarmState.Active) != 0);
            condition.SetSuppressedState(systemContext, (state.state & AlarmState.Suppressed) != 0);

            // Suppression and shelving transition times are copied only for the main branch,
            // meaning the BranchId is missing, has no value, or is a null NodeId.
            if (condition.BranchId == null || condition.BranchId.Value == null || NodeId.IsNull(condition.BranchId.Value))
            {
                // 抑制时间
                if (condition.SuppressedState != null)
                {
                    condition.SuppressedState.TransitionTime.Value = state.SuppressTime;
                }

                // 搁置时间
                if (condition.ShelvingState != null)
                {
                    condition.ShelvingState.LastTransition.TransitionTime.Value = state.ShelvingTime;
                }
            }

            condition.Message.Value = new LocalizedText(state.Message, string.Empty, state.Message, state.TagAliasShowValues);
            condition.SetComment(systemContext, state.Comment, state.UserName);
            condition.SetSeverity(systemContext, state.Severity);

            // The quality timestamp moves only when the quality value actually differs, so
            // repeated calls with an unchanged quality leave the timestamp where it was.
            if (condition.Quality.Value != state.lastQuality)
            {
                condition.Quality.Value = state.lastQuality;
                condition.Quality.Timestamp = DateTime.UtcNow;
            }

            // 处理报告状态变更
            if (condition.EnabledState != null && condition.EnabledState.TransitionTime != null)
            {
                condition.EnabledState.TransitionTime.Value = state.EnableTime;
            }

            // 处理报告状态变更
            if (condition.AckedState != null && condition.AckedState.TransitionTime != null)
            {
                condition.AckedState.TransitionTime.Value = state.AcknowledgeTime;
            }

            // 处理报告状态变更
            if (condition.ConfirmedState != null && condition.ConfirmedState.TransitionTime != null)
            {
                condition.ConfirmedState.TransitionTime.Value = state.ConfirmTime;
            }

            // 处理报告状态变更
            if (condition.ActiveState != null && condition.ActiveState.TransitionTime != null)
            {
                condition.ActiveState.TransitionTime.Value = state.ActiveTime;
            }

            // 判断是否删除
            if ((state.state & AlarmState.Deleted) != 0)
            {
                // 删除
                condition.Retain.Value = false;
            }

            NonExclusiveLimitAlarmState nonexclusiveAlarm = condition as NonExclusiveLimitAlarmState;
            if (nonexclusiveAlarm != null)
            {
                // Limits is read at indices 0 to 3 as HighHigh, High, Low and LowLow, so it must
                // hold at least four entries; a null entry leaves that limit's previous value
                // untouched.
                for (int ii = 0; ii < 4; ii++)
                {
                    if (state.Limits[ii] == null) continue;
                    switch (ii)
                    {
                        case 0: nonexclusiveAlarm.HighHighLimit.Value = state.Limits[ii].Value; break;
                        case 1: nonexclusiveAlarm.HighLimit.Value = state.Limits[ii].Value; break;
                        case 2: nonexclusiveAlarm.LowLimit.Value = state.Limits[ii].Value; break;
                        case 3: nonexclusiveAlarm.LowLowLimit.Value = state.Limits[ii].Value; break;
                    }
                }

                // Non-exclusive alarms can show several limits at once, so the flags are OR-ed
                // together; a status with both HighHigh and High gives HighHigh|High.
                LimitAlarmStates limitStates = LimitAlarmStates.Inactive;

                // 高高限
                if ((state.state & AlarmState.HighHigh) != 0)
                {
                    limitStates |= LimitAlarmStates.HighHigh;
                }

                if ((state.state & AlarmState.High) != 0)
                {
                    limitStates |= LimitAlarmStates.High;
                }

                if ((state.state & AlarmState.Low) != 0)
                {
                    limitStates |= LimitAlarmStates.Low;
                }

                // 低低限
                if ((state.state & AlarmState.LowLow) != 0)
                {
                    limitStates |= LimitAlarmStates.LowLow;
                }

                nonexclusiveAlarm.SetLimitState(systemContext, limitStates);
            }

            // 判断是否是限值
            ExclusiveLimitAlarmState limitAlaram = condition as ExclusiveLimitAlarmState;
            if (limitAlaram != null)
            {
                // This is the same index-to-limit mapping as in the non-exclusive branch.
                for (int ii = 0; ii < 4; ii++)
                {
                    if (state.Limits[ii] == null) continue;
                    switch (ii)
                    {
                        case 0: limitAlaram.HighHighLimit.Value = state.Limits[ii].Value; break;
                        case 1: limitAlaram.HighLimit.Value = state.Limits[ii].Value; break;
                        case 2: limitAlaram.LowLimit.Value = state.Limits[ii].Value; break;
                        case 3: limitAlaram.LowLowLimit.Value = state.Limits[ii].Value; break;
                    }
                }

                // Exclusive alarms carry a single limit state, chosen by priority HighHigh, then
                // High, then LowLow, then Low; a status with both High and Low gives High, and one
                // with none of them stays Inactive.
                LimitAlarmStates valueStates = LimitAlarmStates.Inactive;

                // 高高限
                if ((state.state & AlarmState.HighHigh) != 0)
                {
                    valueStates = LimitAlarmStates.HighHigh;
                }
                else if ((state.state & AlarmState.High) != 0)
                {
                    valueStates = LimitAlarmStates.High;
                }
                // 低低限
                else if ((state.state & AlarmState.LowLow) != 0)
                {
                    valueStates = LimitAlarmStates.LowLow;
                }
                else if ((state.state & AlarmState.Low) != 0)
                {
                    valueStates = LimitAlarmStates.Low;
                }

                limitAlaram.SetLimitState(systemContext, valueStates);
            }

            if (condition.BranchId == null || condition.BranchId.Value == null || NodeId.IsNull(condition.BranchId.Value))
            {
                // The third argument is true when the severity is 0. Branch conditions are not
                // reported here.
                OnAlarmStateChanged(state.nodeId, state.state, state.Severity == 0, state.BeepEnabled, state.SupportAck, state.SupportReset);
            }
        }


        /// <summary>
        /// 创建对话框
        /// </summary>
        private DialogConditionState CreateDialog(string name)
        {
            // The dialog is created as a child of this source node, and its condition data points
            // back to this node as the event source.
            DialogConditionState dialog = new DialogConditionState(this);

            dialog.SymbolicName = name;

            // 创建子节点
            dialog.EnabledState = new TwoStateVariableState(dialog);
            // EnabledState and its TransitionTime and EffectiveDisplayName properties are built
            // and created before the dialog's own Create call, and LocalTime is allocated the same
            // way, so these children already exist when the dialog is created.
            dialog.EnabledState.TransitionTime = new PropertyState<DateTime>(dialog.EnabledState);
            dialog.EnabledState.EffectiveDisplayName = new PropertyState<LocalizedText>(dialog.EnabledState);
            dialog.EnabledState.Create(systemContext, null, Opc.Ua.BrowseNames.EnabledState, null, false);

            dialog.LocalTime = new PropertyState<TimeZoneDataType>(dialog);

            // 更新类型
            dialog.ReferenceTypeId = ReferenceTypeIds.HasComponent;

            // The browse name uses the dialog's name in this source node's namespace; AddChild
            // then attaches the dialog under this node.
            dialog.Create(systemContext, null, new QualifiedName(name, BrowseName.NamespaceIndex), null, true);
            AddChild(dialog);

            // Each dialog gets its own Guid event id; unlike ApplyAlarmStatus, the id is not
            // registered in activeConditions.
            dialog.EventId.Value = Guid.NewGuid().ToByteArray();
            dialog.EventType.Value = dialog.TypeDefinitionId;
            dialog.SourceNode.Value = this.NodeId;
            dialog.SourceName.Value = sourceName;
            dialog.ConditionName.Value = dialog.SymbolicName;

            // 更新事件数据
            dialog.Time.Value = DateTime.UtcNow;
            dialog.ReceiveTime.Value = dialog.Time.Value;
            dialog.LocalTime.Value = Utils.GetTimeZoneInfo();

            // 设置报警消息
            dialog.Message.Value = new LocalizedText(Properties.Resources.DialogMessageActivated, string.Empty, Properties.Resources.DialogMessageActivated);

            dialog.Retain.Value = true;

            // 启用
            dialog.SetEnableState(systemContext, true);

            // 设置报警等级
            dialog.SetSeverity(systemContext, EventSeverity.Low);

            // 设置提示和响应选项
            dialog.Prompt.Value = Properties.Resources.DialogPromptMessage;
            dialog.ResponseOptionSet.Value = localizedLabels;
            // The response values are indexes into localizedLabels: the default and cancel
            // responses both point to entry 2, and OK points to entry 0.
            dialog.DefaultResponse.Value = 2;
            dialog.CancelResponse.Value = 2;
            dialog.OkResponse.Value = 0;

            // 回调
            dialog.OnRespond = new DialogResponseEventHandler(RespondToDialog);

            // 默认启动报告状态更新
            dialog.AutoReportStateChanges = true;

            // 启动对话框条件.
            dialog.Activate(systemContext);

            // Retain is true while Activate runs and is set to false only afterwards, so the
            // dialog is returned with Retain cleared.
            dialog.Retain.Value = false;
            return dialog;
        }
    }
}
