using System;
using Opc.Ua;

namespace DrariNex
{
    /// <summary>
    /// The retained state of one tag: its last value (restored at start) and, when statistics are
    /// enabled, the minimum, maximum, average and update count of its values and the time it has
    /// been on (non-zero).
    /// </summary>
    public class UFUATagLogEntity
    {
        public string NodeId;
        public string TagName;
        public DataValue Value;
        public BuiltInType builtinType;
        public uint arraySizeOneDimension;
        public bool enableStatistics;

        public double min;
        public double max;
        public long countUpdates;
        public double totAverage;
        public double lastDoubleValue;
        public TimeSpan totalTimeOn;
        public DateTime lastTotalTimeOn;

        /// <summary>Raised after the statistics changed.</summary>
        public event EventHandler StatisticUpdated;

        public double Min => min;
        public double Max => max;
        public double Average => totAverage;
        public long CountUpdates => countUpdates;
        /// <summary>True while the time on is counting: the last value was on (non-zero).</summary>
        public bool IsTotalTimeOnActive => lastDoubleValue != 0 && lastTotalTimeOn != DateTime.MinValue;
        /// <summary>The time on, including the time since the last value when that was on.</summary>
        public TimeSpan TotalTimeOn => IsTotalTimeOnActive ? totalTimeOn + (DateTime.UtcNow - lastTotalTimeOn) : totalTimeOn;

        /// <summary>Takes a new value into the statistics; values that are not numbers are left
        /// out.</summary>
        public void UpdateStatistics(DataValue value)
        {
            double x;
            try
            {
                x = Convert.ToDouble(value.Value);
            }
            catch (Exception)
            {
                return;
            }
            DateTime now = DateTime.UtcNow;
            min = countUpdates == 0 ? x : Math.Min(min, x);
            max = countUpdates == 0 ? x : Math.Max(max, x);
            countUpdates++;
            totAverage += (x - totAverage) / countUpdates;
            if (IsTotalTimeOnActive)
                totalTimeOn += now - lastTotalTimeOn;
            lastTotalTimeOn = now;
            lastDoubleValue = x;
            StatisticUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Starts the statistics again from the current value.</summary>
        public void ResetStatistics()
        {
            min = max = totAverage = 0;
            countUpdates = 0;
            totalTimeOn = TimeSpan.Zero;
            lastTotalTimeOn = DateTime.UtcNow;
            StatisticUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
