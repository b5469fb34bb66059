using DevExpress.Xpo;
using Opc.Ua;
using UFUAModel;

namespace DataLoggerModel
{
    /// <summary>A column of a data logger's table: the value of one tag (optionally through an
    /// expression), with the optional columns beside it.</summary>
    public class DataLoggerColumn : XPObject
    {
        private DataLoggerSettings dataLoggerReference;
        private int index;
        private string name, columnName, expression, tagName, engineeringUnit;
        private TagEntityReference columnTag;
        private BuiltInType dataType = BuiltInType.Double;
        private bool skipDataChange, addSourceTimeStampColumn, addServerTimeStampColumn, addStatusCodeColumn, addUserColumn, addStringValueColumn;

        public DataLoggerColumn(Session session) : base(session) { }

        [Association("DataLoggerColumns")]
        public DataLoggerSettings DataLoggerReference { get { return dataLoggerReference; } set { SetPropertyValue(nameof(DataLoggerReference), ref dataLoggerReference, value); } }

        public int Index { get { return index; } set { SetPropertyValue(nameof(Index), ref index, value); } }

        [Size(255)]
        public string Name { get { return name; } set { SetPropertyValue(nameof(Name), ref name, value); } }

        /// <summary>The name of the table column; the column's name when not set.</summary>
        [Size(255)]
        public string ColumnName { get { return string.IsNullOrEmpty(columnName) ? Name : columnName; } set { SetPropertyValue(nameof(ColumnName), ref columnName, value); } }

        /// <summary>The tag whose value the column holds.</summary>
        [ValueConverter(typeof(TagEntityReferenceConverter))]
        public TagEntityReference ColumnTag { get { return columnTag; } set { SetPropertyValue(nameof(ColumnTag), ref columnTag, value); } }

        /// <summary>The tag ColumnTag names, as the server binds it from its project; null when
        /// the project has no such tag.</summary>
        [NonPersistent]
        public UFUATag UFUATagReference { get; set; }

        /// <summary>A column records only with a tag and a name.</summary>
        [NonPersistent]
        public bool IsValid => ColumnTag != null && !ColumnTag.IsEmpty() && !string.IsNullOrEmpty(ColumnName);

        [Size(255)]
        public string TagName { get { return tagName; } set { SetPropertyValue(nameof(TagName), ref tagName, value); } }

        [Size(255)]
        public string EngineeringUnit { get { return engineeringUnit; } set { SetPropertyValue(nameof(EngineeringUnit), ref engineeringUnit, value); } }

        /// <summary>Takes the column's name (when it has none) and value type from its tag.</summary>
        public void ApplyColumnName(UFUATag tag)
        {
            if (string.IsNullOrEmpty(columnName) && string.IsNullOrEmpty(name))
                ColumnName = tag.Name;
            TagName = tag.Name;
            DataType = TypeInfo.GetBuiltInType(tag.DataTypeId);
        }

        /// <summary>The type of the values the column holds.</summary>
        public BuiltInType DataType { get { return dataType; } set { SetPropertyValue(nameof(DataType), ref dataType, value); } }

        [Size(SizeAttribute.Unlimited)]
        public string Expression { get { return expression; } set { SetPropertyValue(nameof(Expression), ref expression, value); } }

        /// <summary>A change of this column alone records no row.</summary>
        public bool SkipDataChange { get { return skipDataChange; } set { SetPropertyValue(nameof(SkipDataChange), ref skipDataChange, value); } }
        public bool AddSourceTimeStampColumn { get { return addSourceTimeStampColumn; } set { SetPropertyValue(nameof(AddSourceTimeStampColumn), ref addSourceTimeStampColumn, value); } }
        public bool AddServerTimeStampColumn { get { return addServerTimeStampColumn; } set { SetPropertyValue(nameof(AddServerTimeStampColumn), ref addServerTimeStampColumn, value); } }
        public bool AddStatusCodeColumn { get { return addStatusCodeColumn; } set { SetPropertyValue(nameof(AddStatusCodeColumn), ref addStatusCodeColumn, value); } }
        public bool AddUserColumn { get { return addUserColumn; } set { SetPropertyValue(nameof(AddUserColumn), ref addUserColumn, value); } }
        public bool AddStringValueColumn { get { return addStringValueColumn; } set { SetPropertyValue(nameof(AddStringValueColumn), ref addStringValueColumn, value); } }
    }
}
