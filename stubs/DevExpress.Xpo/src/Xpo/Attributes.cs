// Stand-in for DevExpress XPO: the mapping attributes that persistent classes carry. They are
// read by XPClassInfo/XPMemberInfo (Metadata/ClassInfo.cs) when a class is mapped to a table.
using System;

namespace DevExpress.Xpo
{
    /// <summary>Maps a class to a table or a member to a column (by name), or makes a non-public
    /// or read-only member persistent.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class PersistentAttribute : Attribute
    {
        public PersistentAttribute() { }
        public PersistentAttribute(string mapTo) { MapTo = mapTo; }
        public string MapTo { get; }
    }

    /// <summary>The class gets no table of its own (its members go to its descendants' table), or
    /// the member gets no column.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class NonPersistentAttribute : Attribute { }

    /// <summary>Column size of a string member; Unlimited gives a text column.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class SizeAttribute : Attribute
    {
        public const int DefaultStringMappingFieldSize = 100;
        public const int Unlimited = -1;
        public SizeAttribute(int size) { Size = size; }
        public int Size { get; }
    }

    /// <summary>The key member; AutoGenerate gives new objects an identity (int/long) or a new
    /// Guid.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class KeyAttribute : Attribute
    {
        public KeyAttribute() { }
        public KeyAttribute(bool autoGenerate) { AutoGenerate = autoGenerate; }
        public bool AutoGenerate { get; }
    }

    /// <summary>An index on the column (a unique one when Unique is set).</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class IndexedAttribute : Attribute
    {
        public IndexedAttribute() { }
        public bool Unique { get; set; }
    }

    /// <summary>Joins a reference member and a collection member of the same name into a
    /// one-to-many association.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AssociationAttribute : Attribute
    {
        public AssociationAttribute() { }
        public AssociationAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>The objects of an aggregated collection or reference are deleted with their
    /// owner.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AggregatedAttribute : Attribute { }

    /// <summary>The database column type to use for the member, as the database names it.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class DbTypeAttribute : Attribute
    {
        public DbTypeAttribute(string dbColumnTypeName) { DbColumnTypeName = dbColumnTypeName; }
        public string DbColumnTypeName { get; }
    }

    /// <summary>Stores the member through a Metadata.ValueConverter.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ValueConverterAttribute : Attribute
    {
        public ValueConverterAttribute(Type converterType) { ConverterType = converterType; }
        public Type ConverterType { get; }
    }

    public enum MapInheritanceType { OwnTable, ParentTable }

    /// <summary>Where a class's members are stored. This stand-in keeps every class of a
    /// hierarchy in its root class's table (with an ObjectType column), so both values give the
    /// same layout.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class MapInheritanceAttribute : Attribute
    {
        public MapInheritanceAttribute(MapInheritanceType mapType) { MapType = mapType; }
        public MapInheritanceType MapType { get; }
    }
}
