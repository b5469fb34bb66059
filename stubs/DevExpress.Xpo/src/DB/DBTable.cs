// Stand-in for DevExpress XPO: the table and column descriptions that the class metadata hands to
// a data store, which creates or extends its tables from them (AutoCreateOption).
using System;
using System.Collections.Generic;

namespace DevExpress.Xpo.DB
{
    public class DBColumn
    {
        public DBColumn(string name, Type type, int size)
        {
            Name = name;
            Type = type;
            Size = size;
        }

        public string Name { get; }
        /// <summary>The CLR type of the stored value (enums, references and converters resolved).</summary>
        public Type Type { get; }
        /// <summary>String size; SizeAttribute.Unlimited (-1) for text.</summary>
        public int Size { get; }
        public bool IsKey { get; set; }
        public bool IsIdentity { get; set; }
        public bool IsIndexed { get; set; }
        public bool IsUnique { get; set; }
        /// <summary>A column type named by a DbTypeAttribute, used as given by SQL stores.</summary>
        public string DbTypeName { get; set; }
    }

    public class DBTable
    {
        public DBTable(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public List<DBColumn> Columns { get; } = new List<DBColumn>();
        public DBColumn PrimaryKey { get; set; }
    }
}
