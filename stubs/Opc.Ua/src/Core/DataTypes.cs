// Stand-in for the OPC UA .NET stack: the small structures and enumerations of namespace 0 that
// this tree builds or compares (method arguments, ranges, engineering units, server states...).
using System;
using System.Collections.Generic;

namespace Opc.Ua
{
    /// <summary>Describes one input or output argument of a method.</summary>
    public class Argument
    {
        public string Name { get; set; }
        public NodeId DataType { get; set; }
        public int ValueRank { get; set; } = ValueRanks.Scalar;
        public UInt32Collection ArrayDimensions { get; set; }
        public LocalizedText Description { get; set; }
    }

    public class Range
    {
        public Range() { }
        public Range(double high, double low)
        {
            High = high;
            Low = low;
        }

        public double Low { get; set; }
        public double High { get; set; }
    }

    /// <summary>The engineering unit of a value.</summary>
    public class EUInformation
    {
        public string NamespaceUri { get; set; }
        public int UnitId { get; set; }
        public LocalizedText DisplayName { get; set; }
        public LocalizedText Description { get; set; }
    }

    /// <summary>
    /// An index range ("2", "1:3", or one such part per dimension joined by commas) into an array
    /// value; Empty selects the whole value.
    /// </summary>
    public struct NumericRange
    {
        public NumericRange(int begin, int end)
        {
            Begin = begin;
            End = end;
            Dimensions = begin < 0 ? 0 : 1;
        }

        private NumericRange(int begin, int end, int dimensions) : this(begin, end) { Dimensions = dimensions; }

        public static readonly NumericRange Empty = new NumericRange(-1, -1);

        public int Begin { get; }
        /// <summary>The last index, or -1 when the range is a single index.</summary>
        public int End { get; }
        public int Dimensions { get; }
        public int Count => Begin < 0 ? 0 : End < 0 ? 1 : End - Begin + 1;

        /// <summary>Parses the range text; only the first dimension keeps its bounds.</summary>
        public static NumericRange Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
                return Empty;
            string[] dimensions = text.Split(',');
            string[] bounds = dimensions[0].Split(':');
            int begin, end = -1;
            if (bounds.Length > 2 || !int.TryParse(bounds[0], out begin) || begin < 0
                || (bounds.Length == 2 && (!int.TryParse(bounds[1], out end) || end <= begin)))
                throw new ServiceResultException(StatusCodes.BadIndexRangeInvalid, "Invalid index range: " + text);
            return new NumericRange(begin, end, dimensions.Length);
        }

        /// <summary>Writes the elements of a one-dimensional source array over the range of the destination array.</summary>
        public ServiceResult UpdateRange(ref object dst, object src)
        {
            Array target = dst as Array;
            Array source = src as Array;
            if (Dimensions != 1 || target == null || source == null || target.Rank != 1 || source.Rank != 1)
                return StatusCodes.BadIndexRangeInvalid;
            if (source.Length != Count || Begin + Count > target.Length)
                return StatusCodes.BadIndexRangeNoData;
            if (target.GetType().GetElementType() != source.GetType().GetElementType())
                return StatusCodes.BadTypeMismatch;
            Array.Copy(source, 0, target, Begin, Count);
            return ServiceResult.Good;
        }

        public override bool Equals(object obj) => obj is NumericRange other && other.Begin == Begin && other.End == End && other.Dimensions == Dimensions;
        public override int GetHashCode() => (Begin * 397) ^ End;
        public static bool operator ==(NumericRange a, NumericRange b) => a.Equals(b);
        public static bool operator !=(NumericRange a, NumericRange b) => !a.Equals(b);
        public override string ToString() => Begin < 0 ? string.Empty : End < 0 ? Begin.ToString() : Begin + ":" + End;
    }

    /// <summary>A read-only view of a list.</summary>
    public class ReadOnlyList<T> : System.Collections.ObjectModel.ReadOnlyCollection<T>
    {
        public ReadOnlyList(IList<T> list) : base(list ?? new T[0]) { }
    }

    public class UInt32Collection : List<uint>
    {
        public UInt32Collection() { }
        public UInt32Collection(IEnumerable<uint> collection) : base(collection) { }
    }

    public enum ServerState
    {
        Running = 0,
        Failed = 1,
        NoConfiguration = 2,
        Suspended = 3,
        Shutdown = 4,
        Test = 5,
        CommunicationFault = 6,
        Unknown = 7
    }

    public enum RedundancySupport
    {
        None = 0,
        Cold = 1,
        Warm = 2,
        Hot = 3,
        Transparent = 4,
        HotAndMirrored = 5
    }

    public enum EventSeverity
    {
        Max = 1000,
        High = 800,
        MediumHigh = 700,
        Medium = 500,
        MediumLow = 300,
        Low = 100,
        Min = 1
    }

    public enum ExceptionDeviationFormat
    {
        AbsoluteValue = 0,
        PercentOfValue = 1,
        PercentOfRange = 2,
        PercentOfEURange = 3,
        Unknown = 4
    }

    public enum TimestampsToReturn
    {
        Source = 0,
        Server = 1,
        Both = 2,
        Neither = 3
    }

    [System.Flags]
    public enum AttributeWriteMask : uint
    {
        None = 0
    }
}
