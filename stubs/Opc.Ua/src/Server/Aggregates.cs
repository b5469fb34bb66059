// Stand-in for the OPC UA .NET stack (server side): the aggregate manager and its calculators.
// A calculator takes raw values in time order and gives one processed value per processing
// interval (average, time average, total, minimum, maximum, count, start, end, interpolative).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Opc.Ua.Server
{
    public interface IAggregateCalculator
    {
        NodeId AggregateId { get; }
        /// <summary>Adds a raw value; false when it lies outside the requested time range.</summary>
        bool QueueRawValue(DataValue value);
        /// <summary>The next finished interval's value; with returnPartial, also the intervals not yet closed. Null when none is left.</summary>
        DataValue GetProcessedValue(bool returnPartial);
        bool HasEndTimePassed(DateTime currentTime);
    }

    public class AggregateManager : IDisposable
    {
        private static readonly NodeId[] Supported =
        {
            ObjectIds.AggregateFunction_Average, ObjectIds.AggregateFunction_TimeAverage, ObjectIds.AggregateFunction_Total,
            ObjectIds.AggregateFunction_Minimum, ObjectIds.AggregateFunction_Maximum, ObjectIds.AggregateFunction_Count,
            ObjectIds.AggregateFunction_Start, ObjectIds.AggregateFunction_End, ObjectIds.AggregateFunction_Interpolative
        };

        public AggregateManager(IServerInternal server) { Server = server; }

        public IServerInternal Server { get; }
        public double MinimumProcessingInterval { get; set; } = 1000;

        public bool IsSupported(NodeId aggregateId) => !NodeId.IsNull(aggregateId) && Supported.Contains(aggregateId);

        /// <summary>The server's defaults: uncertain counts as bad, 100 % good/bad data, stepped extrapolation.</summary>
        public AggregateConfiguration GetDefaultConfiguration(NodeId variableId)
        {
            return new AggregateConfiguration
            {
                UseServerCapabilitiesDefaults = true,
                TreatUncertainAsBad = true,
                PercentDataBad = 100,
                PercentDataGood = 100,
                UseSlopedExtrapolation = false
            };
        }

        public IAggregateCalculator CreateCalculator(NodeId aggregateId, DateTime startTime, DateTime endTime, double processingInterval, bool stepped, AggregateConfiguration configuration)
        {
            if (!IsSupported(aggregateId))
                return null;
            return new AggregateCalculator(aggregateId, startTime, endTime, processingInterval, stepped, configuration ?? GetDefaultConfiguration(null));
        }

        public void Dispose() { }
    }

    internal sealed class AggregateCalculator : IAggregateCalculator
    {
        private readonly List<DataValue> values = new List<DataValue>();
        private readonly DateTime begin;
        private readonly DateTime end;
        private readonly bool reverse;
        private readonly TimeSpan interval;
        private readonly bool stepped;
        private readonly AggregateConfiguration configuration;
        private DateTime next;
        private DateTime latest = DateTime.MinValue;

        public AggregateCalculator(NodeId aggregateId, DateTime startTime, DateTime endTime, double processingInterval, bool stepped, AggregateConfiguration configuration)
        {
            AggregateId = aggregateId;
            reverse = endTime < startTime;
            begin = reverse ? endTime : startTime;
            end = reverse ? startTime : endTime;
            interval = processingInterval > 0 ? TimeSpan.FromMilliseconds(processingInterval) : end - begin;
            if (interval <= TimeSpan.Zero)
                interval = TimeSpan.FromMilliseconds(1);
            this.stepped = stepped;
            this.configuration = configuration;
            next = reverse ? end : begin;
        }

        public NodeId AggregateId { get; }

        public bool QueueRawValue(DataValue value)
        {
            if (value == null)
                return false;
            DateTime time = value.SourceTimestamp;
            values.Add(value);
            if (time > latest)
                latest = time;
            return time >= begin && time <= end;
        }

        public bool HasEndTimePassed(DateTime currentTime) => currentTime >= end;

        public DataValue GetProcessedValue(bool returnPartial)
        {
            if (!reverse)
            {
                if (next >= end)
                    return null;
                DateTime intervalEnd = next + interval > end ? end : next + interval;
                if (!returnPartial && latest < intervalEnd)
                    return null;
                DataValue result = Compute(next, intervalEnd);
                next = intervalEnd;
                return result;
            }
            // Backwards the intervals are given from the end down, once all values are in.
            if (!returnPartial || next <= begin)
                return null;
            DateTime intervalStart = next - interval < begin ? begin : next - interval;
            DataValue reversed = Compute(intervalStart, next);
            next = intervalStart;
            return reversed;
        }

        private bool IsUsable(DataValue value) => StatusCode.IsGood(value.StatusCode) || (!configuration.TreatUncertainAsBad && StatusCode.IsUncertain(value.StatusCode));

        private static double? ToDouble(object value)
        {
            try { return value == null || value is Array ? (double?)null : Convert.ToDouble(value); }
            catch (Exception) { return null; }
        }

        private DataValue Compute(DateTime start, DateTime stop)
        {
            List<DataValue> all = values.Where(v => v.SourceTimestamp >= start && v.SourceTimestamp < stop).OrderBy(v => v.SourceTimestamp).ToList();
            List<DataValue> usable = all.Where(IsUsable).ToList();
            List<double> numbers = usable.Select(v => ToDouble(v.Value)).Where(d => d.HasValue).Select(d => d.Value).ToList();
            var result = new DataValue { SourceTimestamp = start, ServerTimestamp = DateTime.UtcNow };
            if (AggregateId == ObjectIds.AggregateFunction_Count)
            {
                result.Value = usable.Count;
                return result;
            }
            if (AggregateId == ObjectIds.AggregateFunction_Interpolative)
            {
                DataValue before = values.Where(v => v.SourceTimestamp <= start && IsUsable(v)).OrderBy(v => v.SourceTimestamp).LastOrDefault();
                DataValue after = values.Where(v => v.SourceTimestamp > start && IsUsable(v)).OrderBy(v => v.SourceTimestamp).FirstOrDefault();
                if (before == null)
                    return NoData(result);
                double? b = ToDouble(before.Value), a = after == null ? null : ToDouble(after.Value);
                if (stepped || !b.HasValue || !a.HasValue || before.SourceTimestamp == start)
                    result.Value = before.Value;
                else
                {
                    double fraction = (start - before.SourceTimestamp).TotalMilliseconds / (after.SourceTimestamp - before.SourceTimestamp).TotalMilliseconds;
                    result.Value = b.Value + (a.Value - b.Value) * fraction;
                }
                return result;
            }
            if (usable.Count == 0)
                return NoData(result);
            if (AggregateId == ObjectIds.AggregateFunction_Start)
                return Copy(usable.First());
            if (AggregateId == ObjectIds.AggregateFunction_End)
                return Copy(usable.Last());
            if (numbers.Count == 0)
                return NoData(result);
            if (AggregateId == ObjectIds.AggregateFunction_Minimum)
                result.Value = numbers.Min();
            else if (AggregateId == ObjectIds.AggregateFunction_Maximum)
                result.Value = numbers.Max();
            else if (AggregateId == ObjectIds.AggregateFunction_Total)
                result.Value = numbers.Sum();
            else if (AggregateId == ObjectIds.AggregateFunction_TimeAverage)
                result.Value = TimeAverage(usable, start, stop);
            else
                result.Value = numbers.Average();
            if (all.Count > usable.Count && usable.Count * 100 < all.Count * configuration.PercentDataGood)
                result.StatusCode = StatusCodes.UncertainSubstituteValue;
            return result;
        }

        /// <summary>Each value holds until the next one (stepped).</summary>
        private static double TimeAverage(List<DataValue> usable, DateTime start, DateTime stop)
        {
            double weighted = 0, total = 0;
            for (int i = 0; i < usable.Count; i++)
            {
                double? value = ToDouble(usable[i].Value);
                if (!value.HasValue)
                    continue;
                DateTime from = usable[i].SourceTimestamp;
                DateTime to = i + 1 < usable.Count ? usable[i + 1].SourceTimestamp : stop;
                double span = Math.Max(0, (to - from).TotalMilliseconds);
                weighted += value.Value * span;
                total += span;
            }
            return total > 0 ? weighted / total : usable.Select(v => ToDouble(v.Value) ?? 0).Average();
        }

        private static DataValue NoData(DataValue result)
        {
            result.StatusCode = StatusCodes.BadNoData;
            return result;
        }

        private static DataValue Copy(DataValue value) => new DataValue(value) { ServerTimestamp = DateTime.UtcNow };
    }
}
