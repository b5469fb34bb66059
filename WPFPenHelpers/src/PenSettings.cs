using System;
using System.Collections.Generic;

namespace WPFPenHelpers
{
    /// <summary>One recorded value of a pen: its time and value (null for a missing one).</summary>
    public class MyDataValue
    {
        public DateTime SourceTimeStamp { get; set; }
        public double? dValue { get; set; }
        /// <summary>True for a value that stands for a group of values (an average).</summary>
        public bool bCompressed { get; set; }

        public MyDataValue()
        {
        }

        public MyDataValue(DateTime sourceTimeStamp, double? value)
        {
            SourceTimeStamp = sourceTimeStamp;
            dValue = value;
        }

        /// <summary>The value divided by a count (the mean of a summed group), at the same time.</summary>
        public static MyDataValue operator /(MyDataValue value, int count)
        {
            return new MyDataValue(value.SourceTimeStamp, value.dValue / count) { bCompressed = value.bCompressed };
        }
    }

    /// <summary>The values of a pen as they are drawn.</summary>
    public class AggregatedValues
    {
        public List<MyDataValue> Values { get; set; } = new List<MyDataValue>();
    }

    /// <summary>
    /// How one pen (series) is read: the node and the history it comes from, which aggregates are
    /// drawn, and, once read, how many points came and how they were thinned.
    /// </summary>
    public class SerieSettings
    {
        public string NodeID { get; set; }
        public string HistoricalName { get; set; }
        public string DataLogName { get; set; }
        /// <summary>The pen reads a data logger's table (not the historian).</summary>
        public bool DLRSorce { get; set; }
        public bool UseRecordTime { get; set; }
        public bool UseTableAggregation { get; set; }
        public bool MinAggregation { get; set; }
        public bool MaxAggregation { get; set; }
        public bool AvgAggregation { get; set; }
        public int numPoints;
        public int numAggregatedPoints;
        public int numCompressPoint;
        public int numCompressRation;
        public int compressionFactor;
    }

    /// <summary>The time window of a trend and its pens by name.</summary>
    public class SettingsStorage
    {
        public DateTime DateTimeStart { get; set; }
        public DateTime DateTimeEnd { get; set; }
        public Dictionary<string, SerieSettings> mapSeries { get; set; } = new Dictionary<string, SerieSettings>();
    }
}
