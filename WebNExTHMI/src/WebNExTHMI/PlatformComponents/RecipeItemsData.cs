/*
 * Holds a named recipe and its items, each item keeping its value as text along with metadata for
 * editing it. Setting DataType on an item recomputes its four type flags, so the flags match the
 * type only when it is assigned through that property.
 */
using System.Collections.Generic;

namespace WebNExTHMI.PlatformComponents
{
    public class RecipeItemsData
    {
        public string recipeName;
        public List<RecipeItem> items;
    }

    public class RecipeItem
    {
        public int OID;
        public string GroupName;
        public string Name;
        public string Value;
        public string Description;
        private UFUAModel.DataType dataType;
        public UFUAModel.DataType DataType { get => dataType; 
            set
            {
                dataType = value;
                IsString = (dataType == UFUAModel.DataType.STRING);
                // OBJECT counts as unsigned alongside the unsigned integer types, even though
                // IsScalar below excludes it.
                IsUnsigned = dataType == UFUAModel.DataType.OBJECT || dataType == UFUAModel.DataType.UINT16 || dataType == UFUAModel.DataType.UINT32 || dataType == UFUAModel.DataType.UINT64 || dataType == UFUAModel.DataType.UINTEGER;
                IsDecimal = dataType == UFUAModel.DataType.FLOAT || dataType == UFUAModel.DataType.DOUBLE;
                // Every type except OBJECT and STRING counts as scalar, including FLOAT, DOUBLE
                // and the unsigned kinds.
                IsScalar = dataType != UFUAModel.DataType.OBJECT && dataType != UFUAModel.DataType.STRING;
            }
        }

        public bool IsString;
        public bool IsUnsigned;
        public bool IsDecimal;
        public bool IsScalar;

        //for metadata
        public bool AllowNull;
        public string DefaultValue;
        public RecipeItemControlType EditControlType;
        public string UnitName;
        public double MinValue;
        public double MaxValue;
    }
}
