using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using OPCUAViewModel;
using UFInterfaces;
using UFRecipeSettings.Documents;
using UFUAModel;
using ViewModelLib;

namespace UFRecipeSettings.UFRecipeModel
{
    /// <summary>
    /// How a data value reaches the field: through a tag, or through the address of a recipe
    /// method (a value of neither kind stays in the database only).
    /// </summary>
    public enum DataValueTypeEnum
    {
        None,
        Tag,
        Address
    }

    /// <summary>
    /// The recipe of a .UFRecipe document: its database (one table for its own values, one per
    /// group; one row per stored recipe), its command tags (index, list, state; load, save,
    /// delete, write, read) and the method address it is read and written through. It is the
    /// owner that marks the tags it uses as in use.
    /// </summary>
    [DataContract(Name = "UFRecipeEntity", Namespace = "http://recipes.example")]
    public class UFRecipeEntity : IEntityReference
    {
        [DataMember] public Guid NodeId { get; set; }
        [DataMember] public string RecipeName { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string DataProvider { get; set; }
        [DataMember] public string ConnectionString { get; set; }
        /// <summary>The longest recipe name (and text value) stored.</summary>
        [DataMember] public int MaxLength { get; set; }
        [DataMember] public bool SkipCheckColumnsType { get; set; }
        [DataMember] public string StartingAddress { get; set; }
        [DataMember] public LinkType LinkType { get; set; }
        [DataMember] public List<UFDataValueEntity> DataValues { get; set; } = new List<UFDataValueEntity>();
        [DataMember] public List<UFGroupEntity> Groups { get; set; } = new List<UFGroupEntity>();
        [DataMember] public OPCUAEntityReference TagRecipeIndex { get; set; }
        [DataMember] public OPCUAEntityReference TagRecipeList { get; set; }
        [DataMember] public OPCUAEntityReference TagRecipeState { get; set; }
        [DataMember] public OPCUAEntityReference TagRecipeLoad { get; set; }
        [DataMember] public OPCUAEntityReference TagRecipeSave { get; set; }
        [DataMember] public OPCUAEntityReference TagRecipeDelete { get; set; }
        [DataMember] public OPCUAEntityReference TagRecipeWrite { get; set; }
        [DataMember] public OPCUAEntityReference TagRecipeRead { get; set; }

        public UFRecipeDocument Document { get; set; }

        public string Name => RecipeName;

        public bool IsReadable() => (LinkType & LinkType.OnlyRead) != 0;

        public bool IsWritable() => (LinkType & LinkType.OnlyWrite) != 0;

        /// <summary>The recipe's own values, then those of each group, each knowing its recipe
        /// and group.</summary>
        public List<UFDataValueEntity> GetFlatDataValuesCollection()
        {
            var values = new List<UFDataValueEntity>();
            DataValues.ForEach(v => { v.UFRecipeAss = this; v.UFGroupAss = null; values.Add(v); });
            foreach (UFGroupEntity group in Groups)
            {
                group.UFRecipeAss = this;
                group.DataValues.ForEach(v => { v.UFRecipeAss = this; v.UFGroupAss = group; values.Add(v); });
            }
            return values;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            DataValues = DataValues ?? new List<UFDataValueEntity>();
            Groups = Groups ?? new List<UFGroupEntity>();
            GetFlatDataValuesCollection();
        }

        public ImageSource CollapsedImageSource => null;
        public ImageSource ExpandedImageSource => null;
        public ContextMenu contextMenu => null;
        public object Tooltip => RecipeName;
        public object ContainedObject => this;
        public object EntityParent => Document;
        public string TypeDefinitionString => null;
    }

    /// <summary>A group of a recipe's values, stored in a table of its own and read or written
    /// as one block at its method address.</summary>
    [DataContract(Name = "UFGroupEntity", Namespace = "http://recipes.example")]
    public class UFGroupEntity
    {
        [DataMember] public Guid NodeId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string StartingAddress { get; set; }
        [DataMember] public LinkType LinkType { get; set; }
        [DataMember] public List<UFDataValueEntity> DataValues { get; set; } = new List<UFDataValueEntity>();

        public UFRecipeEntity UFRecipeAss { get; set; }

        public bool IsReadable() => (LinkType & LinkType.OnlyRead) != 0;

        public bool IsWritable() => (LinkType & LinkType.OnlyWrite) != 0;

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            DataValues = DataValues ?? new List<UFDataValueEntity>();
        }
    }

    /// <summary>
    /// One value of a recipe: a column of its table (Name, DataType, DefaultValue, AllowNull),
    /// the tag that shows it (TagDataValue), the field tag it is written to and read from
    /// (TagIODataValue), or its place at a method address (StartingAddress, OID order).
    /// </summary>
    [DataContract(Name = "UFDataValueEntity", Namespace = "http://recipes.example")]
    public class UFDataValueEntity
    {
        private object value;

        [DataMember] public Guid NodeId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public DataType DataType { get; set; }
        [DataMember] public string DefaultValue { get; set; }
        [DataMember] public bool AllowNull { get; set; }
        [DataMember] public int OID { get; set; }
        [DataMember] public int DecimalDigits { get; set; }
        [DataMember] public string UnitName { get; set; }
        [DataMember] public bool UseInCommunication { get; set; }
        [DataMember] public string StartingAddress { get; set; }
        [DataMember] public LinkType LinkType { get; set; }
        [DataMember] public DataValueTypeEnum TagType { get; set; }
        [DataMember] public OPCUAEntityReference TagDataValue { get; set; }
        [DataMember] public OPCUAEntityReference TagIODataValue { get; set; }

        public UFRecipeEntity UFRecipeAss { get; set; }

        public UFGroupEntity UFGroupAss { get; set; }

        public string DataValueName => Name;

        /// <summary>The value its tag holds, as last applied.</summary>
        public object Value => value;

        public void SetValue(object newValue)
        {
            value = newValue;
        }

        public bool IsReadable() => UseInCommunication && (LinkType & LinkType.OnlyRead) != 0;

        public bool IsWritable() => UseInCommunication && (LinkType & LinkType.OnlyWrite) != 0;

        public bool IsTagIOReferenceValid() => TagIODataValue != null;
    }
}
