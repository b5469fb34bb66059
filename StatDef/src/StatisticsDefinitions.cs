using System.Collections.Generic;

namespace StatDef
{
    /// <summary>A statistic kept for a tag (None: no statistic).</summary>
    public enum StatProps
    {
        None = 0,
        Min,
        Max,
        Average,
        CountUpdates,
        TotalTimeOn,
    }

    public static class StatisticsDefinitions
    {
        /// <summary>Browse name of the property that shows each statistic under its tag.</summary>
        public static readonly Dictionary<StatProps, string> statParams = new Dictionary<StatProps, string>
        {
            { StatProps.Min, "Min" },
            { StatProps.Max, "Max" },
            { StatProps.Average, "Average" },
            { StatProps.CountUpdates, "CountUpdates" },
            { StatProps.TotalTimeOn, "TotalTimeOn" },
        };
    }
}
