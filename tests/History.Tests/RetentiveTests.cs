using System;
using DrariNex;
using Opc.Ua;
using Xunit;

namespace History.Tests
{
    /// <summary>The retentive-tag store as the server uses it: AddLogEntity on each change of a
    /// retentive tag, Dispose at shutdown, GetDataValue when the next start builds the tag.</summary>
    public class RetentiveTests
    {
        public static TheoryData<BuiltInType, object> Values => new TheoryData<BuiltInType, object>
        {
            { BuiltInType.Double, 42.5 },
            { BuiltInType.Boolean, true },
            { BuiltInType.Int32, -7 },
            { BuiltInType.String, "batch 12" },
            { BuiltInType.Int32, new[] { 1, 2, 3 } },
        };

        [Theory]
        [MemberData(nameof(Values))]
        public void RetentiveTagKeepsItsLastValueAcrossARestart(BuiltInType type, object value)
        {
            using (var stores = new Stores())
            {
                string retentive = stores.File("Retentive.xml");
                uint arraySize = value is Array array ? (uint)array.Length : 0;
                var source = new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc);
                var store = new DrariNex.DrariNex(retentive);
                var tag = new UFUATagLogEntity { NodeId = "ns=2;s=Recipe.Step", TagName = "Recipe.Step", builtinType = type, arraySizeOneDimension = arraySize, enableStatistics = true };
                foreach (object v in new[] { value, value })
                {
                    tag.Value = new DataValue(new Variant(v), StatusCodes.Good, source, source);
                    tag.UpdateStatistics(tag.Value);
                    store.AddLogEntity(tag);
                }
                store.Dispose();

                var restarted = new DrariNex.DrariNex(retentive);
                var restored = new UFUATagLogEntity { NodeId = "ns=2;s=Recipe.Step", TagName = "Recipe.Step", Value = new DataValue(), builtinType = type, arraySizeOneDimension = arraySize };
                Assert.True(restarted.GetDataValue(restored));
                Assert.Equal(value, restored.Value.Value);
                Assert.Equal(source, restored.Value.SourceTimestamp);
                Assert.Equal(StatusCodes.Good, restored.Value.StatusCode.Code);
                Assert.Equal(tag.CountUpdates, restored.CountUpdates);
                restarted.Dispose();
            }
        }

        [Fact]
        public void TagWithoutStoredValueIsNotRestored()
        {
            using (var stores = new Stores())
            {
                var store = new DrariNex.DrariNex(stores.File("Retentive.xml"));
                Assert.False(store.GetDataValue(new UFUATagLogEntity { NodeId = "ns=2;s=New", TagName = "New", Value = new DataValue(), builtinType = BuiltInType.Double }));
                store.Dispose();
            }
        }
    }
}
