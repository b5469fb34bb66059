// Stand-in for the OPC UA .NET stack: Utils, the stack's trace output and value helpers
// (hex text, deep copy, equality, local time zone), as this tree calls them.
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace Opc.Ua
{
    public static partial class Utils
    {
        public const string UriSchemeOpcTcp = "opc.tcp";

        public static class TraceMasks
        {
            public const int None = 0x0;
            public const int Error = 0x1;
            public const int Information = 0x2;
            public const int StackTrace = 0x4;
            public const int Service = 0x8;
            public const int ServiceDetail = 0x10;
            public const int Operation = 0x20;
            public const int OperationDetail = 0x40;
            public const int StartStop = 0x80;
            public const int ExternalSystem = 0x100;
            public const int Security = 0x200;
            public const int All = 0x3FF;
        }

        /// <summary>Trace output is written to System.Diagnostics.Trace with its mask.</summary>
        public static void Trace(string message) => Trace(TraceMasks.Information, "{0}", message);
        public static void Trace(string format, params object[] args) => Trace(TraceMasks.Information, format, args);

        public static void Trace(Exception e, string format, params object[] args)
        {
            Trace(TraceMasks.Error, "{0} {1}", Format(format, args), e);
        }

        public static void Trace(int traceMask, string format, params object[] args)
        {
            System.Diagnostics.Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1:X}] {2}", DateTime.Now, traceMask, Format(format, args)));
        }

        /// <summary>Formats with the invariant culture; a format without arguments stays as it is.</summary>
        public static string Format(string text, params object[] args)
        {
            return args == null || args.Length == 0 ? text : string.Format(CultureInfo.InvariantCulture, text, args);
        }

        public static string ToHexString(byte[] buffer)
        {
            if (buffer == null || buffer.Length == 0)
                return string.Empty;
            var builder = new StringBuilder(buffer.Length * 2);
            foreach (byte b in buffer)
                builder.Append(b.ToString("X2", CultureInfo.InvariantCulture));
            return builder.ToString();
        }

        /// <summary>A deep copy of arrays, data values and cloneable objects; other values are returned as they are.</summary>
        public static object Clone(object value)
        {
            switch (value)
            {
                case null: return null;
                case Array array:
                    Array copy = (Array)array.Clone();
                    if (array.Rank == 1 && !array.GetType().GetElementType().IsValueType)
                    {
                        for (int i = 0; i < array.Length; i++)
                            copy.SetValue(Clone(array.GetValue(i)), i);
                    }
                    return copy;
                case DataValue dataValue: return new DataValue(dataValue);
                case Variant variant: return new Variant(Clone(variant.Value), variant.TypeInfo);
                case ICloneable cloneable when !(value is string): return cloneable.Clone();
            }
            return value;
        }

        /// <summary>Compares values, arrays and lists element by element.</summary>
        public static bool IsEqual(object value1, object value2)
        {
            if (ReferenceEquals(value1, value2))
                return true;
            if (value1 == null || value2 == null)
                return false;
            if (value1 is IList list1 && !(value1 is string) && value2 is IList list2)
            {
                if (list1.Count != list2.Count)
                    return false;
                for (int i = 0; i < list1.Count; i++)
                {
                    if (!IsEqual(list1[i], list2[i]))
                        return false;
                }
                return true;
            }
            return value1.Equals(value2);
        }

        /// <summary>The local time zone's offset from UTC in minutes, and whether daylight saving is in it.</summary>
        public static TimeZoneDataType GetTimeZoneInfo()
        {
            return new TimeZoneDataType
            {
                Offset = (short)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes,
                DaylightSavingInOffset = TimeZoneInfo.Local.IsDaylightSavingTime(DateTime.Now)
            };
        }
    }

    public class TimeZoneDataType
    {
        public short Offset { get; set; }
        public bool DaylightSavingInOffset { get; set; }
    }
}
