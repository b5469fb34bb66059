// Stand-in for DevExpress XPO: the class metadata (dictionary, class and member infos, value
// converters). A persistent class is mapped from its attributes and members by reflection; every
// class of one hierarchy is stored in its root class's table, with an ObjectType column that
// names the class of each row.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using DevExpress.Xpo.DB;

namespace DevExpress.Xpo.Metadata
{
    /// <summary>Converts a member's value to and from the value stored in its column.</summary>
    public abstract class ValueConverter
    {
        public abstract Type StorageType { get; }
        public abstract object ConvertToStorageType(object value);
        public abstract object ConvertFromStorageType(object value);
    }

    public abstract class XPDictionary
    {
        private readonly Dictionary<Type, XPClassInfo> classes = new Dictionary<Type, XPClassInfo>();
        private readonly Dictionary<string, Type> typesByName = new Dictionary<string, Type>();

        public ICollection<XPClassInfo> Classes
        {
            get { lock (classes) return classes.Values.ToList(); }
        }

        public XPClassInfo GetClassInfo(Type classType)
        {
            lock (classes)
            {
                XPClassInfo info;
                if (!classes.TryGetValue(classType, out info))
                {
                    info = new XPClassInfo(this, classType);
                    classes[classType] = info;
                    typesByName[classType.FullName] = classType;
                    info.Build();
                }
                return info;
            }
        }

        /// <summary>Registers the persistent classes of the assemblies and returns their tables.</summary>
        public DBTable[] GetDataStoreSchema(params Assembly[] assemblies)
        {
            return GetDataStoreSchema(assemblies.SelectMany(a => a.GetTypes()).Where(XPClassInfo.IsPersistentType).ToArray());
        }

        /// <summary>Registers the given persistent classes and returns their tables.</summary>
        public DBTable[] GetDataStoreSchema(params Type[] types)
        {
            return types.Select(GetClassInfo).Where(c => c.IsPersistent).Select(c => c.Table).Distinct().ToArray();
        }

        /// <summary>The class named in a row's ObjectType column.</summary>
        internal Type ResolveType(string fullName)
        {
            lock (classes)
            {
                Type type;
                if (typesByName.TryGetValue(fullName, out type))
                    return type;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(fullName, false);
                if (type != null)
                    return type;
            }
            return null;
        }
    }

    public class ReflectionDictionary : XPDictionary
    {
    }

    public class XPClassInfo
    {
        public const string ObjectTypeColumn = "ObjectType";

        private readonly List<XPMemberInfo> members = new List<XPMemberInfo>();
        private List<XPMemberInfo> persistentProperties;

        internal XPClassInfo(XPDictionary dictionary, Type classType)
        {
            Dictionary = dictionary;
            ClassType = classType;
        }

        public XPDictionary Dictionary { get; }
        public Type ClassType { get; }
        public string FullName => ClassType.FullName;
        /// <summary>The nearest persistent ancestor, or null for a root class.</summary>
        public XPClassInfo BaseClass { get; private set; }
        /// <summary>The class whose table holds this class's rows.</summary>
        public XPClassInfo Root { get; private set; }
        public bool IsPersistent { get; private set; }
        public string TableName { get; private set; }
        public XPMemberInfo KeyProperty { get; private set; }
        public DBTable Table { get; private set; }
        /// <summary>Members stored in columns (key, values and references).</summary>
        public IList<XPMemberInfo> PersistentProperties => persistentProperties;
        /// <summary>Every mapped member, association collections included.</summary>
        public IList<XPMemberInfo> Members => members;

        public XPMemberInfo FindMember(string name)
        {
            return members.Find(m => m.Name == name);
        }

        public XPMemberInfo GetMember(string name)
        {
            XPMemberInfo member = FindMember(name);
            if (member == null)
                throw new ArgumentException(string.Format("The class {0} has no persistent member {1}.", FullName, name));
            return member;
        }

        internal static bool IsFrameworkType(Type type)
        {
            return type == typeof(PersistentBase) || type == typeof(XPBaseObject) || type == typeof(XPLiteObject) || type == typeof(XPObject);
        }

        internal static bool IsPersistentType(Type type)
        {
            return typeof(PersistentBase).IsAssignableFrom(type) && !type.IsGenericTypeDefinition && !IsFrameworkType(type)
                && !type.IsDefined(typeof(NonPersistentAttribute), false);
        }

        internal void Build()
        {
            IsPersistent = IsPersistentType(ClassType);
            for (Type t = ClassType.BaseType; t != null && BaseClass == null; t = t.BaseType)
            {
                if (IsPersistentType(t))
                    BaseClass = Dictionary.GetClassInfo(t);
            }
            Root = BaseClass != null ? BaseClass.Root : this;
            if (Root == this)
            {
                var table = ClassType.GetCustomAttribute<PersistentAttribute>(false);
                TableName = table != null && !string.IsNullOrEmpty(table.MapTo) ? table.MapTo : ClassType.Name;
            }
            else
                TableName = Root.TableName;

            var seen = new HashSet<string>();
            for (Type t = ClassType; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(PersistentBase) || t == typeof(XPBaseObject) || t == typeof(XPLiteObject))
                    continue;
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                foreach (PropertyInfo property in t.GetProperties(flags))
                {
                    if (property.GetIndexParameters().Length > 0 || !seen.Add(property.Name))
                        continue;
                    if (property.IsDefined(typeof(NonPersistentAttribute), true))
                        continue;
                    bool explicitPersistent = property.IsDefined(typeof(PersistentAttribute), true);
                    bool isCollection = property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(XPCollection<>);
                    if (isCollection)
                    {
                        if (property.IsDefined(typeof(AssociationAttribute), true))
                            members.Add(new XPMemberInfo(this, property, property.PropertyType));
                        continue;
                    }
                    bool publicReadWrite = property.GetGetMethod() != null && property.GetSetMethod() != null;
                    if (publicReadWrite || (explicitPersistent && property.CanWrite))
                        members.Add(new XPMemberInfo(this, property, property.PropertyType));
                }
                foreach (FieldInfo field in t.GetFields(flags))
                {
                    if (field.IsDefined(typeof(PersistentAttribute), false) && seen.Add(field.Name))
                        members.Add(new XPMemberInfo(this, field, field.FieldType));
                }
            }
            // Members are only added above, so the stored ones are picked out once.
            persistentProperties = members.Where(m => m.IsPersistent).ToList();
            if (!IsPersistent)
                return;
            KeyProperty = members.Find(m => m.IsKey);
            if (KeyProperty == null)
                throw new InvalidOperationException(string.Format("The persistent class {0} has no key member.", FullName));

            Table = new DBTable(TableName);
            foreach (XPMemberInfo member in persistentProperties)
            {
                DBColumn column = member.CreateColumn();
                Table.Columns.Add(column);
                if (member.IsKey)
                    Table.PrimaryKey = column;
            }
            Table.Columns.Add(new DBColumn(ObjectTypeColumn, typeof(string), 255));
        }

        internal object CreateObject(Session session)
        {
            return Activator.CreateInstance(ClassType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new object[] { session }, CultureInfo.InvariantCulture);
        }

        /// <summary>The object's key as its column stores it.</summary>
        internal object StoredKeyOf(object theObject) => KeyProperty.ToStorage(KeyProperty.GetValue(theObject));

        /// <summary>The object's key as the root class's key type, as a session's object map holds it.</summary>
        internal object RootKeyOf(object theObject) => XPMemberInfo.ChangeType(KeyProperty.GetValue(theObject), Root.KeyProperty.MemberType);

        public override string ToString() => FullName;
    }

    public class XPMemberInfo
    {
        private readonly PropertyInfo property;
        private readonly FieldInfo field;
        private readonly int size;
        private readonly string dbTypeName;
        private readonly bool indexed, unique;

        internal XPMemberInfo(XPClassInfo owner, MemberInfo member, Type memberType)
        {
            Owner = owner;
            Name = member.Name;
            MemberType = memberType;
            property = member as PropertyInfo;
            field = member as FieldInfo;

            var persistent = member.GetCustomAttribute<PersistentAttribute>(true);
            MappingField = persistent != null && !string.IsNullOrEmpty(persistent.MapTo) ? persistent.MapTo : Name;
            var key = member.GetCustomAttribute<KeyAttribute>(true);
            IsKey = key != null;
            IsAutoGenerate = key != null && key.AutoGenerate;
            var association = member.GetCustomAttribute<AssociationAttribute>(true);
            AssociationName = association?.Name;
            IsAggregated = member.IsDefined(typeof(AggregatedAttribute), true);
            var sizeAttribute = member.GetCustomAttribute<SizeAttribute>(true);
            var index = member.GetCustomAttribute<IndexedAttribute>(true);
            indexed = index != null;
            unique = index != null && index.Unique;
            dbTypeName = member.GetCustomAttribute<DbTypeAttribute>(true)?.DbColumnTypeName;
            var converter = member.GetCustomAttribute<ValueConverterAttribute>(true);
            if (converter != null)
                Converter = (ValueConverter)Activator.CreateInstance(converter.ConverterType);

            if (memberType.IsGenericType && memberType.GetGenericTypeDefinition() == typeof(XPCollection<>))
            {
                IsAssociationList = true;
                CollectionElementType = memberType.GetGenericArguments()[0];
                return;
            }
            IsPersistent = true;
            if (Converter == null && typeof(PersistentBase).IsAssignableFrom(memberType))
                IsReference = true;
            else
            {
                Type stored = Converter != null ? Converter.StorageType : StorageTypeOf(memberType);
                if (!IsSimpleType(stored))
                    throw new InvalidOperationException(string.Format("The member {0}.{1} of type {2} cannot be stored; mark it NonPersistent or give it a ValueConverter.",
                        owner.FullName, Name, memberType));
            }
            size = sizeAttribute != null ? sizeAttribute.Size
                : Converter != null ? SizeAttribute.Unlimited : SizeAttribute.DefaultStringMappingFieldSize;
        }

        public XPClassInfo Owner { get; }
        public string Name { get; }
        public Type MemberType { get; }
        public string MappingField { get; }
        public bool IsKey { get; }
        public bool IsAutoGenerate { get; }
        public bool IsPersistent { get; }
        public bool IsAggregated { get; }
        public string AssociationName { get; }
        public bool IsAssociationList { get; }
        public Type CollectionElementType { get; }
        public ValueConverter Converter { get; }
        /// <summary>True for a member that holds another persistent object (stored as its key).</summary>
        public bool IsReference { get; }
        public XPClassInfo ReferenceType => IsReference ? Owner.Dictionary.GetClassInfo(MemberType) : null;

        public object GetValue(object theObject)
        {
            return property != null ? property.GetValue(theObject, null) : field.GetValue(theObject);
        }

        public void SetValue(object theObject, object value)
        {
            if (property != null)
                property.SetValue(theObject, value, null);
            else
                field.SetValue(theObject, value);
        }

        /// <summary>The reference member of the collection's element class that this
        /// association collection is made of.</summary>
        internal XPMemberInfo GetAssociatedReference()
        {
            XPClassInfo element = Owner.Dictionary.GetClassInfo(CollectionElementType);
            XPMemberInfo reference = element.Members.FirstOrDefault(m => m.IsReference && m.AssociationName == AssociationName
                && m.MemberType.IsAssignableFrom(Owner.ClassType));
            if (reference == null)
                throw new NotSupportedException(string.Format("The association {0} of {1}.{2} has no reference member on the other end.",
                    AssociationName, Owner.FullName, Name));
            return reference;
        }

        internal DBColumn CreateColumn()
        {
            Type type;
            if (IsReference)
                type = ReferenceType.KeyProperty.StorageType;
            else
                type = StorageType;
            return new DBColumn(MappingField, type, size)
            {
                IsKey = IsKey,
                IsIdentity = IsKey && IsAutoGenerate && (type == typeof(int) || type == typeof(long)),
                IsIndexed = indexed,
                IsUnique = unique,
                DbTypeName = dbTypeName
            };
        }

        internal Type StorageType => Converter != null ? Converter.StorageType : StorageTypeOf(MemberType);

        /// <summary>The value to store for the member's current value.</summary>
        internal object ToStorage(object value)
        {
            if (Converter != null)
                return Converter.ConvertToStorageType(value);
            if (value == null)
                return null;
            if (IsReference)
            {
                var referenced = (PersistentBase)value;
                return referenced.ClassInfo.KeyProperty.GetValue(referenced);
            }
            if (value is Enum)
                return Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), CultureInfo.InvariantCulture);
            return value;
        }

        /// <summary>The member value for a stored value; references are looked up in the session.</summary>
        internal object FromStorage(object stored, Session session)
        {
            if (stored is DBNull)
                stored = null;
            if (Converter != null)
                return Converter.ConvertFromStorageType(ChangeType(stored, Converter.StorageType));
            if (IsReference)
            {
                if (stored == null)
                    return null;
                XPClassInfo target = ReferenceType;
                return session.GetObjectByKey(target, ChangeType(stored, target.KeyProperty.MemberType));
            }
            return ChangeType(stored, MemberType);
        }

        internal static object ChangeType(object value, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (target.IsInstanceOfType(value))
                return value;
            if (target.IsEnum)
                return Enum.ToObject(target, Convert.ChangeType(value, Enum.GetUnderlyingType(target), CultureInfo.InvariantCulture));
            if (target == typeof(Guid))
                return value is byte[] bytes ? new Guid(bytes) : new Guid(value.ToString());
            if (target == typeof(TimeSpan))
                return value is string text ? TimeSpan.Parse(text, CultureInfo.InvariantCulture) : TimeSpan.FromSeconds(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            if (target == typeof(bool) && value is string flag)
                return flag == "1" || bool.Parse(flag);
            if (target == typeof(char) && value is string s)
                return s.Length > 0 ? s[0] : '\0';
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        private static Type StorageTypeOf(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsEnum ? Enum.GetUnderlyingType(type) : type;
        }

        private static bool IsSimpleType(Type type)
        {
            return type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                || type == typeof(Guid) || type == typeof(TimeSpan) || type == typeof(byte[]);
        }

        public override string ToString() => Owner.FullName + "." + Name;
    }
}
