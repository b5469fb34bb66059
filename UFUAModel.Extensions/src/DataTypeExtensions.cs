using System;

namespace UFUAModel.Extensions
{
    public static class DataTypeExtensions
    {
        /// <summary>The .NET type that holds values of the data type (string for text and for
        /// the types without a numeric form).</summary>
        public static Type ToNetType(this DataType dataType)
        {
            switch (dataType)
            {
                case DataType.Boolean: case DataType.Bit: return typeof(bool);
                case DataType.SByte: return typeof(sbyte);
                case DataType.Byte: return typeof(byte);
                case DataType.Int16: return typeof(short);
                case DataType.UInt16: return typeof(ushort);
                case DataType.Int32: case DataType.Counter: return typeof(int);
                case DataType.UInt32: return typeof(uint);
                case DataType.Int64: return typeof(long);
                case DataType.UInt64: return typeof(ulong);
                case DataType.Float: return typeof(float);
                case DataType.Double: return typeof(double);
                default: return typeof(string);
            }
        }

        /// <summary>True for the data types whose values have a length (text).</summary>
        public static bool IsVariableLenght(this DataType dataType)
        {
            return dataType.ToNetType() == typeof(string);
        }
    }
}
