using System;
using System.Collections.Generic;
using Opc.Ua;

namespace OPCUAViewModel
{
    /// <summary>
    /// One shared description per built-in data type, so the data type of an item and that of a
    /// .NET type compare as the same object.
    /// </summary>
    public static class DataTypeManager
    {
        private static readonly Dictionary<BuiltInType, DataTypeViewModel> DataTypes = new Dictionary<BuiltInType, DataTypeViewModel>();

        public static DataTypeViewModel DetectDataType(Type type)
        {
            return Get(TypeInfo.GetBuiltInType(type));
        }

        public static DataTypeViewModel GetDataType(NodeId dataTypeId)
        {
            return Get(TypeInfo.GetBuiltInType(dataTypeId));
        }

        private static DataTypeViewModel Get(BuiltInType builtInType)
        {
            lock (DataTypes)
            {
                if (!DataTypes.TryGetValue(builtInType, out DataTypeViewModel dataType))
                    DataTypes.Add(builtInType, dataType = new DataTypeViewModel(builtInType));
                return dataType;
            }
        }
    }

    public class DataTypeViewModel
    {
        internal DataTypeViewModel(BuiltInType builtInType)
        {
            BuiltInType = builtInType;
        }

        public BuiltInType BuiltInType { get; }

        public string BrowseName => BuiltInType.ToString();
    }
}
