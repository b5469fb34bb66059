/*
 * Evaluates one reading against one alarm's settings and turns the result into alarm events. Under
 * syncLock it cancels the node's rate-of-change timer, picks an effective quality, converts the
 * value to a double, sets the limit flags and Active flag by alarm type, and collects branches and
 * snapshots in a list shared with an AlarmUpdateContext. Rate-of-change windows and on/off delays
 * run on one-shot timers kept per nodeId in rateOfChangeTimers and pendingTimers, whose callbacks
 * go through the same context. Collected events are appended to pendingAlarms and handed to
 * workerPool before the lock is released.
 */
using Opc.Ua;
using System;
using System.Collections.Generic;
using System.Threading;
using UFUAModel;

namespace DorsaNex
{
    public partial class SourceState : BaseObjectState
    {
        /// <summary>
        /// Returns true only when events were queued. It returns false early when the alarm is not
        /// Enabled, when a delay timer is pending or is cancelled for this node, or when nothing
        /// changed. The settings object is changed in place (state, lastValue, timestamps), so
        /// callers see its updated state after the call.
        /// </summary>
        public bool UpdateAlarmStatus(AlarmStatus settings, DataValue value)
        {
            // The context bundles this source, the alarm, the reading and the event list so the
            // timer callbacks and the queued worker below can act on them later; alarms and
            // context.alarms are the same list, so anything added below is visible through the
            // context.
            AlarmUpdateContext context = new AlarmUpdateContext();
            context.owner = this;
            context.alarm = settings;
            context.value = value;
            List<AlarmStatus> alarms = new List<AlarmStatus>();
            context.alarms = alarms;

            // One lock covers the alarm settings, both timer dictionaries and pendingAlarms, so
            // readings on this source are evaluated one at a time.
            lock (syncLock)
            {
                // A pending rate-of-change timer for this node is dropped because the new reading
                // supersedes it; rateTimerCancelled later decides whether the window baseline is
                // reset and whether a new timer is armed while inactive.
                bool rateTimerCancelled = false;
                // This runs before the Enabled check, so disabling an alarm also stops its
                // rate-of-change timer on the next reading.
                if (rateOfChangeTimers.ContainsKey(settings.nodeId))
                {
                    rateTimerCancelled = true;
                    rateOfChangeTimers[settings.nodeId].Dispose();
                    rateOfChangeTimers.Remove(settings.nodeId);
                }

                if ((settings.state & AlarmState.Enabled) == 0)
                {
                    return false;
                }

                // The first not-good code wins, checked in order: the reading, the activation
                // value's quality, then limit qualities 0 to 3; zero, the OPC UA Good code,
                // remains when all are good or absent. Example: a good reading with limit 1
                // quality bad and limit 2 uncertain yields the limit 1 code.
                uint quality = 0u;
                if (StatusCode.IsNotGood(value.StatusCode))
                {
                    quality = value.StatusCode.Code;
                }
                else if (settings.ActivationValueQuality.HasValue && StatusCode.IsNotGood(settings.ActivationValueQuality.Value))
                {
                    quality = settings.ActivationValueQuality.Value;
                }
                else if (settings.LimitsQuality[0].HasValue && StatusCode.IsNotGood(settings.LimitsQuality[0].Value))
                {
                    quality = settings.LimitsQuality[0].Value;
                }
                else if (settings.LimitsQuality[1].HasValue && StatusCode.IsNotGood(settings.LimitsQuality[1].Value))
                {
                    quality = settings.LimitsQuality[1].Value;
                }
                else if (settings.LimitsQuality[2].HasValue && StatusCode.IsNotGood(settings.LimitsQuality[2].Value))
                {
                    quality = settings.LimitsQuality[2].Value;
                }
                else if (settings.LimitsQuality[3].HasValue && StatusCode.IsNotGood(settings.LimitsQuality[3].Value))
                {
                    quality = settings.LimitsQuality[3].Value;
                }

                // A quality change is recorded silently while the alarm is still in its initial
                // state or deleted; otherwise it produces an event even when the value itself is
                // not evaluated.
                if (settings.lastQuality != quality)
                {
                    if (settings.state == AlarmStatus.InitialState || (settings.state & AlarmState.Deleted) != 0)
                    {
                        settings.lastQuality = quality;
                    }
                    else
                    {
                        // The branch is marked active and confirmed but unacknowledged, and the
                        // branch updates added after it are capped by m_maxAlarmBranches.
                        if (settings.SaveBranches)
                        {
                            AlarmStatus branch = settings.CreateBranch();
                            branch.Time = DateTime.UtcNow;
                            branch.Comment = string.Format(Properties.Resources.AlarmChangedQuality, branch.nodeId);
                            branch.SetState(AlarmState.Acknowledged, false);
                            branch.SetState(AlarmState.Confirmed | AlarmState.Active, true);
                            alarms.Add(branch);
                            alarms.AddRange(settings.GetBranchUpdates(m_maxAlarmBranches));
                        }
                        settings.lastQuality = quality;
                        // Both timestamps get the same instant through the chained assignment, and
                        // the snapshot carries the new quality.
                        settings.lastTimeUpdated = settings.Time = DateTime.UtcNow;
                        alarms.Add(settings.CreateSnapshot(false));
                    }
                }

                // Only non-null scalars are evaluated; strings qualify only when isTotalTimeOn,
                // and anything else skips straight to queueing whatever quality events were
                // collected.
                bool evaluate = value.Value != null && value.WrappedValue.TypeInfo.ValueRank == ValueRanks.Scalar;
                if (evaluate)
                {
                    BuiltInType builtInType = value.WrappedValue.TypeInfo.BuiltInType;
                    evaluate = (settings.isTotalTimeOn && builtInType == BuiltInType.String)
                        || TypeInfo.IsNumericType(builtInType)
                        || builtInType == BuiltInType.Boolean;
                }

                if (evaluate)
                {
                    double numericValue = 0d;
                    if (settings.isTotalTimeOn)
                    {
                        TimeSpan totalTime;
                        // The string is read as a TimeSpan and measured in seconds, e.g.
                        // "01:30:00" gives 5400; text that does not parse leaves the value at 0.
                        if (TimeSpan.TryParse(value.Value as string, out totalTime))
                        {
                            numericValue = totalTime.TotalSeconds;
                        }
                    }
                    else
                    {
                        // Numeric types convert directly and Boolean becomes 1 or 0, so a Trip on
                        // a Boolean compares against an ActivationValue of 1 or 0.
                        numericValue = Convert.ToDouble(value.Value);
                    }

                    // With QualityGoodOnly set, a not-good effective quality skips all limit
                    // evaluation, so the alarm keeps its current state and only quality events can
                    // be queued.
                    if (!settings.QualityGoodOnly || StatusCode.IsGood(quality))
                    {
                        bool limitChanged = false;
                        // active starts from the current Active flag; a case below that assigns
                        // nothing, such as an unmatched rate-of-change reading, keeps it.
                        bool active = (settings.state & AlarmState.Active) != 0;
                        bool handled = true;
                        UFUAModel.AlarmType type = settings.type;

                        // SetState results are OR-ed into limitChanged, so a change to any of the
                        // four limit flags counts as a limit change.
                        switch (type)
                        {
                            case UFUAModel.AlarmType.ExclusiveLevel:
                            case UFUAModel.AlarmType.NonExclusiveLevel:
                                // Index 0 maps to HighHigh, 1 to High, 2 to Low and 3 to LowLow,
                                // tested from the extremes inward: 0 and 1 with '>', then 3 before
                                // 2 with '<'. Example with limits 90, 80, 20, 10: 95 sets
                                // HighHigh, 85 High, 5 LowLow, 15 Low and 50 clears all. Exclusive
                                // types set only the more severe flag; non-exclusive ones also set
                                // High with HighHigh and Low with LowLow.
                                if (settings.Limits[0].HasValue && numericValue > settings.Limits[0].Value)
                                {
                                    active = true;
                                    limitChanged |= settings.SetState(AlarmState.HighHigh, true);
                                    limitChanged |= settings.SetState(AlarmState.High, type != UFUAModel.AlarmType.ExclusiveLevel);
                                    limitChanged |= settings.SetState(AlarmState.Low, false);
                                    limitChanged |= settings.SetState(AlarmState.LowLow, false);
                                }
                                else if (settings.Limits[1].HasValue && numericValue > settings.Limits[1].Value)
                                {
                                    active = true;
                                    limitChanged |= settings.SetState(AlarmState.HighHigh, false);
                                    limitChanged |= settings.SetState(AlarmState.High, true);
                                    limitChanged |= settings.SetState(AlarmState.Low, false);
                                    limitChanged |= settings.SetState(AlarmState.LowLow, false);
                                }
                                else if (settings.Limits[3].HasValue && numericValue < settings.Limits[3].Value)
                                {
                                    active = true;
                                    limitChanged |= settings.SetState(AlarmState.HighHigh, false);
                                    limitChanged |= settings.SetState(AlarmState.High, false);
                                    limitChanged |= settings.SetState(AlarmState.Low, type != UFUAModel.AlarmType.ExclusiveLevel);
                                    limitChanged |= settings.SetState(AlarmState.LowLow, true);
                                }
                                else if (settings.Limits[2].HasValue && numericValue < settings.Limits[2].Value)
                                {
                                    active = true;
                                    limitChanged |= settings.SetState(AlarmState.HighHigh, false);
                                    limitChanged |= settings.SetState(AlarmState.High, false);
                                    limitChanged |= settings.SetState(AlarmState.Low, true);
                                    limitChanged |= settings.SetState(AlarmState.LowLow, false);
                                }
                                else
                                {
                                    active = false;
                                    limitChanged |= settings.SetState(AlarmState.HighHigh, false);
                                    limitChanged |= settings.SetState(AlarmState.High, false);
                                    limitChanged |= settings.SetState(AlarmState.Low, false);
                                    limitChanged |= settings.SetState(AlarmState.LowLow, false);
                                }
                                break;

                            case UFUAModel.AlarmType.ExclusiveDeviation:
                            case UFUAModel.AlarmType.NonExclusiveDeviation:
                                // Deviation uses the same order and flags, but each test passes
                                // the reading, lastValue and the limit to IsDeviationExceeded
                                // instead of comparing the reading to the limit; for these types
                                // lastValue is updated below whenever the reading changes.
                                if (settings.Limits[0].HasValue && IsDeviationExceeded(settings, numericValue, settings.lastValue, settings.Limits[0].Value))
                                {
                                    active = true;
                                    limitChanged |= settings.SetState(AlarmState.HighHigh, true);
                                    limitChanged |= settings.SetState(AlarmState.High, type != UFUAModel.AlarmType.ExclusiveDeviation);
                                    limitChanged |= settings.SetState(AlarmState.Low, false);
                                    limitChanged |= settings.SetState(AlarmState.LowLow, false);
                                }
                                else if (settings.Limits[1].HasValue && IsDeviationExceeded(settings, numericValue, settings.lastValue, settings.Limits[1].Value))
                                {
                                    active = true;
                                    limitChanged |= settings.SetState(AlarmState.HighHigh, false);
                                    limitChanged |= settings.SetState(AlarmState.High, true);
                                    limitChanged |= settings.SetState(AlarmState.Low, false);
                                    limitChanged |= settings.SetState(AlarmState.LowLow, false);
                                }
                                else if (settings.Limits[3].HasValue && IsDeviationExceeded(settings, numericValue, settings.lastValue, settings.Limits[3].Value))
                                {
                                    active = true;
                                    limitChanged |= settings.SetState(AlarmState.HighHigh, false);
                                    limitChanged |= settings.SetState(AlarmState.High, false);
                                    limitChanged |= settings.SetState(AlarmState.Low, type != UFUAModel.AlarmType.ExclusiveDeviation);
                                    limitChanged |= settings.SetState(AlarmState.LowLow, true);
                                }
                                else if (settings.Limits[2].HasValue && IsDeviationExceeded(settings, numericValue, settings.lastValue, settings.Limits[2].Value))
                                {
                                    active = true;
                                    limitChanged |= settings.SetState(AlarmState.HighHigh, false);
                                    limitChanged |= settings.SetState(AlarmState.High, false);
                                    limitChanged |= settings.SetState(AlarmState.Low, true);
                                    limitChanged |= settings.SetState(AlarmState.LowLow, false);
                                }
                                else
                                {
                                    active = false;
                                    limitChanged |= settings.SetState(AlarmState.HighHigh, false);
                                    limitChanged |= settings.SetState(AlarmState.High, false);
                                    limitChanged |= settings.SetState(AlarmState.Low, false);
                                    limitChanged |= settings.SetState(AlarmState.LowLow, false);
                                }
                                break;

                            case UFUAModel.AlarmType.ExclusiveRateOfChange:
                            case UFUAModel.AlarmType.NonExclusiveRateOfChange:
                                // Rate-of-change tests the same way, but here lastValue is the
                                // window baseline, which only the timing step below moves rather
                                // than every reading.
                                if (settings.Limits[0].HasValue && IsDeviationExceeded(settings, numericValue, settings.lastValue, settings.Limits[0].Value))
                                {
                                    active = true;
                                    limitChanged |= settings.SetState(AlarmState.HighHigh, true);
                                    limitChanged |= settings.SetState(AlarmState.High, type != UFUAModel.AlarmType.ExclusiveRateOfChange);
                                    limitChanged |= settings.SetState(AlarmState.Low, false);
                                    limitChanged |= settings.SetState(AlarmState.LowLow, false);
                                }
                                else if (settings.Limits[1].HasValue && IsDeviationExceeded(settings, numericValue, settings.lastValue, settings.Limits[1].Value))
                                {
                                    active = true;
                                    limitChanged |= settings.SetState(AlarmState.HighHigh, false);
                                    limitChanged |= settings.SetState(AlarmState.High, true);
                                    limitChanged |= settings.SetState(AlarmState.Low, false);
                                    limitChanged |= settings.SetState(AlarmState.LowLow, false);
                                }
                                else if (settings.Limits[3].HasValue && IsDeviationExceeded(settings, numericValue, settings.lastValue, settings.Limits[3].Value))
                                {
                                    active = true;
                                    limitChanged |= settings.SetState(AlarmState.HighHigh, false);
                                    limitChanged |= settings.SetState(AlarmState.High, false);
                                    limitChanged |= settings.SetState(AlarmState.Low, type != UFUAModel.AlarmType.ExclusiveRateOfChange);
                                    limitChanged |= settings.SetState(AlarmState.LowLow, true);
                                }
                                else if (settings.Limits[2].HasValue && IsDeviationExceeded(settings, numericValue, settings.lastValue, settings.Limits[2].Value))
                                {
                                    active = true;
                                    limitChanged |= settings.SetState(AlarmState.HighHigh, false);
                                    limitChanged |= settings.SetState(AlarmState.High, false);
                                    limitChanged |= settings.SetState(AlarmState.Low, true);
                                    limitChanged |= settings.SetState(AlarmState.LowLow, false);
                                }
                                else if ((settings.state & AlarmState.Acknowledged) != 0)
                                {
                                    // Without a limit hit the alarm clears only once acknowledged;
                                    // an unacknowledged one keeps its Active flag and limit flags
                                    // unchanged.
                                    active = false;
                                    limitChanged |= settings.SetState(AlarmState.HighHigh, false);
                                    limitChanged |= settings.SetState(AlarmState.High, false);
                                    limitChanged |= settings.SetState(AlarmState.Low, false);
                                    limitChanged |= settings.SetState(AlarmState.LowLow, false);
                                }
                                break;

                            case UFUAModel.AlarmType.Trip:
                                // Trip ignores the limits and compares the reading with
                                // ActivationValue; Equals and any unlisted condition use exact
                                // equality. Example: GreaterThan with ActivationValue 50 activates
                                // at 50.1 but not at 50.
                                switch (settings.TripCondition)
                                {
                                    case TripCondition.LessThanOrEqual:
                                        active = numericValue <= settings.ActivationValue;
                                        break;
                                    case TripCondition.LessThan:
                                        active = numericValue < settings.ActivationValue;
                                        break;
                                    case TripCondition.NotEqual:
                                        active = !(numericValue == settings.ActivationValue);
                                        break;
                                    case TripCondition.GreaterThan:
                                        active = numericValue > settings.ActivationValue;
                                        break;
                                    case TripCondition.GreaterThanOrEqual:
                                        active = numericValue >= settings.ActivationValue;
                                        break;
                                    case TripCondition.Equals:
                                    default:
                                        active = numericValue == settings.ActivationValue;
                                        break;
                                }
                                break;

                            // Other alarm types skip the state update below; with limitChanged
                            // still false they also skip the delay handling and fall through to
                            // the change check.
                            default:
                                handled = false;
                                break;
                        }

                        if (handled)
                        {
                            bool isRateOfChange = type == UFUAModel.AlarmType.ExclusiveRateOfChange || type == UFUAModel.AlarmType.NonExclusiveRateOfChange;

                            // A branch is emitted when an active alarm is about to clear; it is
                            // created before Active is cleared below.
                            if (settings.SaveBranches && !active && (settings.state & AlarmState.Active) != 0)
                            {
                                AlarmStatus branch = settings.CreateBranch();
                                branch.Time = DateTime.UtcNow;
                                branch.Comment = string.Format(Properties.Resources.AlarmChangedStatus, branch.nodeId);
                                branch.SetState(AlarmState.Acknowledged, false);
                                branch.SetState(AlarmState.Confirmed | AlarmState.Active, true);
                                alarms.Add(branch);
                                alarms.AddRange(settings.GetBranchUpdates(m_maxAlarmBranches));
                            }
                            else if (settings.SaveBranches && limitChanged && (settings.state & AlarmState.Active) != 0)
                            {
                                // While the alarm stays active, a change of limit level gets a
                                // branch holding previousState, the state left by the previous
                                // evaluation, so the branch shows the level before this reading.
                                AlarmStatus branch = settings.CreateBranch();
                                branch.state = settings.previousState;
                                branch.Time = DateTime.UtcNow;
                                branch.Comment = string.Format(Properties.Resources.AlarmChangedState, branch.nodeId);
                                branch.SetState(AlarmState.Acknowledged, false);
                                branch.SetState(AlarmState.Confirmed | AlarmState.Active, true);
                                alarms.Add(branch);
                                alarms.AddRange(settings.GetBranchUpdates(m_maxAlarmBranches));
                            }

                            // Non rate-of-change types store each new reading with its time;
                            // rate-of-change types keep lastValue as the window baseline.
                            if (!isRateOfChange && settings.lastValue != numericValue)
                            {
                                settings.lastValue = numericValue;
                                settings.lastTimeUpdated = DateTime.UtcNow;
                            }

                            // This block runs only when SetState reports an Active transition.
                            // Trip types have no limit flags, so limitChanged is forced true to
                            // let the delay step below see the transition.
                            if (settings.SetState(AlarmState.Active, active))
                            {
                                if (type == UFUAModel.AlarmType.Trip)
                                {
                                    limitChanged = true;
                                }
                                settings.Time = DateTime.UtcNow;
                                settings.TagAliasShowValues = settings.TagAliasLastValues;
                                // UseTimeStamp takes the reading's source timestamp instead of the
                                // evaluation time. duration is zero on activation and the active
                                // span on clearing: active at t and clear 45 s later gives 45 s.
                                DateTime activeTime = settings.UseTimeStamp ? value.SourceTimestamp : settings.Time;
                                TimeSpan duration = active ? TimeSpan.Zero : activeTime - settings.ActiveTime;
                                settings.ActiveTime = activeTime;
                                // A new activation undeletes the alarm; without SupportAck it
                                // starts acknowledged, and it starts confirmed unless SupportReset
                                // is set without SupportAck.
                                if (active)
                                {
                                    settings.SetState(AlarmState.Deleted, false);
                                    settings.SetState(AlarmState.Acknowledged, !settings.SupportAck);
                                    settings.SetState(AlarmState.Confirmed, settings.SupportAck || !settings.SupportReset);
                                }
                                else if (AlarmStatus.IsDeletable(settings))
                                {
                                    settings.SetState(AlarmState.Deleted, true);
                                }
                                alarms.Add(settings.CreateTransitionSnapshot(true, duration));
                            }
                            else if (limitChanged)
                            {
                                // A limit level change while Active stays the same re-arms the
                                // acknowledgement and confirmation flags the same way a new
                                // activation does.
                                settings.Time = DateTime.UtcNow;
                                settings.SetState(AlarmState.Deleted, false);
                                settings.SetState(AlarmState.Acknowledged, !settings.SupportAck);
                                settings.SetState(AlarmState.Confirmed, settings.SupportAck || !settings.SupportReset);
                                alarms.Add(settings.CreateSnapshot(true));
                            }
                            else if (!active && AlarmStatus.IsDeletable(settings))
                            {
                                // An inactive alarm that IsDeletable accepts is marked Deleted and
                                // reported with a snapshot.
                                settings.SetState(AlarmState.Deleted, true);
                                alarms.Add(settings.CreateSnapshot(false));
                            }

                            // Rate-of-change readings are sampled in windows of TimeUnit
                            // milliseconds measured from lastTimeStateChanged. A limit change or
                            // an elapsed window starts a new window; otherwise a deferred callback
                            // is scheduled for the rest of the current one.
                            if (isRateOfChange)
                            {
                                if (limitChanged || settings.lastTimeStateChanged + TimeSpan.FromMilliseconds(settings.TimeUnit) <= DateTime.UtcNow)
                                {
                                    settings.lastTimeStateChanged = DateTime.UtcNow;
                                    // The baseline moves to this reading when the level changed or
                                    // when this reading cancelled a timer, so the next window
                                    // measures change from here.
                                    if (limitChanged || rateTimerCancelled)
                                    {
                                        settings.lastValue = numericValue;
                                        settings.lastTimeUpdated = DateTime.UtcNow;
                                    }
                                    // The new window's timer is armed while active or when no
                                    // earlier timer was pending. Since lastTimeStateChanged was
                                    // just set to now, dueTime is about TimeUnit; a period of -1
                                    // ms makes each Timer fire once.
                                    if (active || !rateTimerCancelled)
                                    {
                                        TimeSpan dueTime = TimeSpan.FromMilliseconds(settings.TimeUnit) - (DateTime.UtcNow - settings.lastTimeStateChanged);
                                        rateOfChangeTimers[settings.nodeId] = new Timer(new TimerCallback(context.ApplyUpdate), settings, dueTime > TimeSpan.Zero ? dueTime : TimeSpan.Zero, TimeSpan.FromMilliseconds(-1d));
                                    }
                                }
                                else if (settings.TimeUnit > 0d)
                                {
                                    // Within an unfinished window the remainder is scheduled:
                                    // TimeUnit 1000 with the window opened 300 ms ago gives a 700
                                    // ms due time, and a negative remainder is clamped to zero.
                                    TimeSpan dueTime = TimeSpan.FromMilliseconds(settings.TimeUnit) - (DateTime.UtcNow - settings.lastTimeStateChanged);
                                    rateOfChangeTimers[settings.nodeId] = new Timer(new TimerCallback(context.ApplyUpdateDeferred), settings, dueTime > TimeSpan.Zero ? dueTime : TimeSpan.Zero, TimeSpan.FromMilliseconds(-1d));
                                }
                            }
                        }

                        // Limit changes restart lastTimeStateChanged, which also opens a new
                        // rate-of-change window. If a delay timer is already pending, this second
                        // change cancels it and returns false, so a flip back within the delay
                        // produces no event from this call.
                        if (!HasNoAlarmType(settings) && limitChanged)
                        {
                            settings.lastTimeStateChanged = DateTime.UtcNow;
                            if (pendingTimers.ContainsKey(settings.nodeId))
                            {
                                pendingTimers[settings.nodeId].Dispose();
                                pendingTimers.Remove(settings.nodeId);
                                return false;
                            }

                            // Since lastTimeStateChanged was just set, the delay is close to
                            // DelayTimeOn for activation or DelayTimeOff for clearing; DelayTimeOn
                            // 2000 arms ApplyDelayedState about 2000 ms later. When the matching
                            // delay is zero, delay stays zero and no timer is armed.
                            if (settings.DelayTimeOn > 0d || settings.DelayTimeOff > 0d)
                            {
                                TimeSpan delay = TimeSpan.Zero;
                                if (active && settings.DelayTimeOn > 0d)
                                {
                                    delay = TimeSpan.FromMilliseconds(settings.DelayTimeOn) - (DateTime.UtcNow - settings.lastTimeStateChanged);
                                }
                                else if (!active && settings.DelayTimeOff > 0d)
                                {
                                    delay = TimeSpan.FromMilliseconds(settings.DelayTimeOff) - (DateTime.UtcNow - settings.lastTimeStateChanged);
                                }

                                if (delay != TimeSpan.Zero)
                                {
                                    pendingTimers[settings.nodeId] = new Timer(new TimerCallback(context.ApplyDelayedState), settings, delay > TimeSpan.Zero ? delay : TimeSpan.Zero, TimeSpan.FromMilliseconds(-1d));
                                }
                            }
                        }

                        // Total-time alarms also update their tracking on every evaluated reading.
                        if (settings.isTotalTimeOn)
                        {
                            UpdateAlarmTracking(settings);
                        }

                        // While a delay timer is pending for this node, the events collected here
                        // are not queued and false is returned.
                        if (pendingTimers.ContainsKey(settings.nodeId))
                        {
                            return false;
                        }

                        // previousState takes this reading's final state after the check, and it
                        // is what a later limit-change branch copies.
                        bool stateChanged = HasStateChanged(settings);
                        settings.previousState = settings.state;
                        if (!stateChanged && alarms.Count == 0)
                        {
                            return false;
                        }
                    }
                }

                // Queueing happens before the evaluation lock is released, so a later reading of
                // the same alarm cannot queue its events ahead of these. Readings that were not
                // evaluated reach this point with any quality events they produced.
                if (alarms.Count > 0)
                {
                    // One worker item is queued per call that collected events.
                    pendingAlarms.AddRange(alarms);
                    workerPool.QueueWorkItem(new Amib.Threading.Action(context.ProcessQueuedAlarms));
                }
            }
            // Every early return above returns false, so reaching here with events means they were
            // queued.
            return alarms.Count > 0;
        }
    }
}
