using System;
using Opc.Ua;
using Opc.Ua.Helpers;
using Xunit;

namespace OpcUaHelpers.Tests
{
    public class ChangeTypeHelperTests
    {
        [Theory]
        // text and numbers to typed scalars; "true"/"false" count as 1/0
        [InlineData("42", BuiltInType.Int32, 42)]
        [InlineData("TRUE", BuiltInType.Byte, (byte)1)]
        [InlineData("false", BuiltInType.Boolean, false)]
        [InlineData(1, BuiltInType.Boolean, true)]
        [InlineData("7", BuiltInType.Double, 7d)]
        [InlineData(3, BuiltInType.Float, 3f)]
        // signed types keep the low hex digits of an out-of-range value
        [InlineData("200", BuiltInType.SByte, (sbyte)-56)]
        [InlineData("-200", BuiltInType.SByte, (sbyte)56)]
        [InlineData("40000", BuiltInType.Int16, (short)-25536)]
        [InlineData("4294967295", BuiltInType.Int32, -1)]
        // unsigned types wrap a negative value by MaxValue + 1
        [InlineData("-1", BuiltInType.Byte, (byte)255)]
        [InlineData("-2", BuiltInType.UInt16, (ushort)65534)]
        [InlineData("-1", BuiltInType.UInt32, uint.MaxValue)]
        [InlineData("-1", BuiltInType.UInt64, ulong.MaxValue)]
        // 64-bit types clamp
        [InlineData("99999999999999999999", BuiltInType.Int64, long.MaxValue)]
        [InlineData("-99999999999999999999", BuiltInType.Int64, long.MinValue)]
        [InlineData("99999999999999999999", BuiltInType.UInt64, ulong.MaxValue)]
        // a String target gives text
        [InlineData(5, BuiltInType.String, "5")]
        [InlineData("abc", BuiltInType.String, "abc")]
        public void ConvertsScalars(object value, BuiltInType type, object expected)
        {
            object result = ChangeTypeHelper.ChangeType(value, type);

            Assert.Equal(expected, result);
            Assert.IsType(expected.GetType(), result);
            Assert.Equal(expected, ChangeTypeHelper.CastArrayElement(value, BuiltInType.Null, type));
        }

        [Fact]
        public void LeavesUnhandledTypesUnchanged()
        {
            Assert.Equal("2024-01-01", ChangeTypeHelper.ChangeType("2024-01-01", BuiltInType.DateTime));
        }

        [Fact]
        public void TextThatIsNoNumberThrows()
        {
            Assert.Throws<FormatException>(() => ChangeTypeHelper.ChangeType("abc", BuiltInType.Int32));
        }

        [Theory]
        [InlineData(new object[] { 1, "2", 300 }, BuiltInType.Int16, 4, new object[] { (short)1, (short)2, (short)300, (short)0 })]
        [InlineData("{1,-1,true}", BuiltInType.Byte, 3, new object[] { (byte)1, (byte)255, (byte)1 })]
        [InlineData("{1,2,3}", BuiltInType.Int32, 2, new object[] { 1, 2 })]
        [InlineData("0AFF10", BuiltInType.Byte, 3, new object[] { (byte)0x0A, (byte)0xFF, (byte)0x10 })]
        [InlineData(new object[] { 1, 2.5 }, BuiltInType.String, 2, new object[] { "1", "2.5" })]
        public void BuildsFixedSizeArrays(object value, BuiltInType type, uint size, object[] expected)
        {
            Array result = (Array)ChangeTypeHelper.ChangeType(value, type, size);

            Assert.Equal(expected[0].GetType(), result.GetType().GetElementType());
            Assert.Equal(expected, (object[])ToObjects(result));
        }

        [Theory]
        [InlineData(5)]
        [InlineData("0A")]
        [InlineData("1,2")]
        public void RefusesAnArraySizeForOtherInput(object value)
        {
            Assert.Throws<InvalidCastException>(() => ChangeTypeHelper.ChangeType(value, BuiltInType.Byte, 2));
        }

        private static object[] ToObjects(Array array)
        {
            var objects = new object[array.Length];
            array.CopyTo(objects, 0);
            return objects;
        }
    }
}
