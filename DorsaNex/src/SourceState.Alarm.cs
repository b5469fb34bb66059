/*
 * Decides whether a deviation or rate-of-change alarm should be checked against a deadband,
 * performs that check for the alarm's deviation format, and reports whether the alarm's state
 * flags differ from their previous values. IsDeviationExceeded calls RequiresDeadband first, so a
 * missing range turns the check off instead of being dereferenced.
 */
using Opc.Ua;
using Utilities.Maths;
using UFUAModel;
using log4net;

namespace DorsaNex
{
    public partial class SourceState : BaseObjectState
    {
        /// <summary>
        /// Returns false for every alarm type other than the four deviation and rate-of-change
        /// types, whatever the format.
        /// </summary>
        private bool RequiresDeadband(AlarmStatus alarm)
        {
            if (alarm.type != AlarmType.ExclusiveDeviation
                && alarm.type != AlarmType.NonExclusiveDeviation
                && alarm.type != AlarmType.ExclusiveRateOfChange
                && alarm.type != AlarmType.NonExclusiveRateOfChange)
                return false;
            // The two percent-of-range formats need a range object to compute a span; other
            // formats, such as AbsoluteValue or PercentOfValue, fall through to true.
            if (alarm.ExceptionDeviationFormat == ExceptionDeviationFormat.PercentOfRange)
            {
                if (alarm.instrumentRange != null)
                    return true;
                else
                    return false;
            }
            if (alarm.ExceptionDeviationFormat == ExceptionDeviationFormat.PercentOfEURange)
                return (alarm.range != null);
            return true;
        }
        /// <summary>
        /// Builds a Deadband from the previous and current value and the deadband setting, then
        /// asks it whether the change exceeds the deadband, passing a reference quantity chosen by
        /// the alarm's format.
        /// </summary>
        private bool IsDeviationExceeded(AlarmStatus alarm, double dataValue, double lastDataValue, double deadbandValue)
        {
            bool isExceeded = false;
            Deadband _deadband;
            if (RequiresDeadband(alarm))
            {
                switch (alarm.ExceptionDeviationFormat)
                {
                    // AbsoluteValue is the only format that calls IsExceeded with no reference
                    // quantity.
                    case ExceptionDeviationFormat.AbsoluteValue:
                        _deadband = new Deadband(lastDataValue, dataValue, deadbandValue);
                        _deadband.TreatEqualLikeFalse = true;
                        isExceeded = _deadband.IsExceeded();
                        break;
                    case ExceptionDeviationFormat.PercentOfRange:
                        _deadband = new Deadband(lastDataValue, dataValue, deadbandValue);
                        _deadband.TreatEqualLikeFalse = true;
                        // The span of the instrument range is the reference; for Low 0 and High
                        // 200, 200 is passed.
                        isExceeded = _deadband.IsExceeded(alarm.instrumentRange.High - alarm.instrumentRange.Low);
                        break;

                    case ExceptionDeviationFormat.PercentOfValue:
                        _deadband = new Deadband(lastDataValue, dataValue, deadbandValue);
                        _deadband.TreatEqualLikeFalse = true;
                        // The previous value itself is the reference for a percentage of value.
                        isExceeded = _deadband.IsExceeded(lastDataValue);
                        break;
                    case ExceptionDeviationFormat.PercentOfEURange:
                        _deadband = new Deadband(lastDataValue, dataValue, deadbandValue);
                        _deadband.TreatEqualLikeFalse = true;
                        // alarm.range is not null here because RequiresDeadband checked it for this
                        // format.
                        isExceeded = _deadband.IsExceeded(alarm.range.High - alarm.range.Low);
                        break;
                }
            }
            // Stays false when no deadband is required or the format matches none of the four
            // cases.
            return isExceeded;
        }
        /// <summary>
        /// Compares only the Active, Acknowledged, Confirmed, Suppressed and Shelved bits, so other
        /// bits in state do not count. For example, state Active|Acknowledged against previous
        /// Active returns true at the Acknowledged test.
        /// </summary>
        private bool HasStateChanged(AlarmStatus alarm)
        {
            if ((alarm.state & AlarmState.Active) != (alarm.previousState & AlarmState.Active))
                return true;
            if ((alarm.state & AlarmState.Acknowledged) != (alarm.previousState & AlarmState.Acknowledged))
                return true;
            if ((alarm.state & AlarmState.Confirmed) != (alarm.previousState & AlarmState.Confirmed))
                return true;
            if ((alarm.state & AlarmState.Suppressed) != (alarm.previousState & AlarmState.Suppressed))
                return true;
            if ((alarm.state & AlarmState.Shelved) != (alarm.previousState & AlarmState.Shelved))
                return true;
            return false;
        }
    }
}
