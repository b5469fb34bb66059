using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using Opc.Ua;

namespace UFUAModel
{
    /// <summary>
    /// A tag of the project: a variable, method or object (an instance of a prototype) that the
    /// server exposes under its Tags folder, in a folder, or as a member of a prototype.
    /// </summary>
    public class UFUATag : UFUABaseObject
    {
        /// <summary>Keys of UserData: the id of the tag and the id of its parent.</summary>
        public const string USERDATA_IDENTIFIER = "Identifier";
        public const string USERDATA_PARENT_ID = "ParentId";

        private readonly UserDataDictionary userData = new UserDataDictionary();

        public UFUATag(Session session) : base(session) { }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            ModelType = UFUAModel.ModelType.Item;
            DataType = UFUAModel.DataType.Double;
            AccessLevel = AccessLevels.ReadWrite;
            SettingsTimeStamp = DateTime.UtcNow;
        }

        public string Description { get => GetPropertyValue<string>(nameof(Description)); set => SetPropertyValue(nameof(Description), value); }
        /// <summary>Folder path under the parent, '\'-separated; empty for a tag directly under it.</summary>
        public string FolderPath { get => GetPropertyValue<string>(nameof(FolderPath)); set => SetPropertyValue(nameof(FolderPath), value); }
        public string OriginalName { get => GetPropertyValue<string>(nameof(OriginalName)); set => SetPropertyValue(nameof(OriginalName), value); }
        public string OriginalFolderPath { get => GetPropertyValue<string>(nameof(OriginalFolderPath)); set => SetPropertyValue(nameof(OriginalFolderPath), value); }
        public ModelType? ModelType { get => GetPropertyValue<ModelType?>(nameof(ModelType)); set => SetPropertyValue(nameof(ModelType), value); }
        public DataType? DataType { get => GetPropertyValue<DataType?>(nameof(DataType)); set => SetPropertyValue(nameof(DataType), value); }
        /// <summary>0 for a scalar, else the length of a one-dimensional array.</summary>
        public uint ArrayDimension { get => GetPropertyValue<uint>(nameof(ArrayDimension)); set => SetPropertyValue(nameof(ArrayDimension), value); }
        public AccessLevels? AccessLevel { get => GetPropertyValue<AccessLevels?>(nameof(AccessLevel)); set => SetPropertyValue(nameof(AccessLevel), value); }
        public int UserAccessLevel { get => GetPropertyValue<int>(nameof(UserAccessLevel)); set => SetPropertyValue(nameof(UserAccessLevel), value); }
        public int UserReadAccessMask { get => GetPropertyValue<int>(nameof(UserReadAccessMask)); set => SetPropertyValue(nameof(UserReadAccessMask), value); }
        public int UserWriteAccessMask { get => GetPropertyValue<int>(nameof(UserWriteAccessMask)); set => SetPropertyValue(nameof(UserWriteAccessMask), value); }
        /// <summary>Value the variable starts with, as text.</summary>
        public string InitialValue { get => GetPropertyValue<string>(nameof(InitialValue)); set => SetPropertyValue(nameof(InitialValue), value); }
        public DateTime SettingsTimeStamp { get => GetPropertyValue<DateTime>(nameof(SettingsTimeStamp)); set => SetPropertyValue(nameof(SettingsTimeStamp), value); }
        public int OrderId { get => GetPropertyValue<int>(nameof(OrderId)); set => SetPropertyValue(nameof(OrderId), value); }
        /// <summary>Ordering group of a prototype member.</summary>
        public int Type { get => GetPropertyValue<int>(nameof(Type)); set => SetPropertyValue(nameof(Type), value); }

        /// <summary>Driver addresses of the tag, one per driver, separated by the server's dynamic
        /// settings separator, each starting with the driver's name in brackets.</summary>
        [Size(SizeAttribute.Unlimited)]
        public string DynamicSettings { get => GetPropertyValue<string>(nameof(DynamicSettings)); set => SetPropertyValue(nameof(DynamicSettings), value); }
        /// <summary>Name of the UFUAHistorianSettings that logs the tag; empty for none.</summary>
        public string HistorianSettings { get => GetPropertyValue<string>(nameof(HistorianSettings)); set => SetPropertyValue(nameof(HistorianSettings), value); }
        /// <summary>Name of the tag's UFUAEngineeringUnit; empty for none.</summary>
        public string UFUAEngineeringUnit { get => GetPropertyValue<string>(nameof(UFUAEngineeringUnit)); set => SetPropertyValue(nameof(UFUAEngineeringUnit), value); }

        public bool IsRetentive { get => GetPropertyValue<bool>(nameof(IsRetentive)); set => SetPropertyValue(nameof(IsRetentive), value); }
        public bool? AlwaysInUse { get => GetPropertyValue<bool?>(nameof(AlwaysInUse)); set => SetPropertyValue(nameof(AlwaysInUse), value); }
        public bool? UseShared { get => GetPropertyValue<bool?>(nameof(UseShared)); set => SetPropertyValue(nameof(UseShared), value); }
        public bool EnableStatistics { get => GetPropertyValue<bool>(nameof(EnableStatistics)); set => SetPropertyValue(nameof(EnableStatistics), value); }
        public bool? IsRedundancyEnabled { get => GetPropertyValue<bool?>(nameof(IsRedundancyEnabled)); set => SetPropertyValue(nameof(IsRedundancyEnabled), value); }
        public bool IsFolder { get => GetPropertyValue<bool>(nameof(IsFolder)); set => SetPropertyValue(nameof(IsFolder), value); }

        public bool AuditTraceEnabled { get => GetPropertyValue<bool>(nameof(AuditTraceEnabled)); set => SetPropertyValue(nameof(AuditTraceEnabled), value); }
        public bool EnterCommentOnAudit { get => GetPropertyValue<bool>(nameof(EnterCommentOnAudit)); set => SetPropertyValue(nameof(EnterCommentOnAudit), value); }
        public bool EnterPasswordOnAudit { get => GetPropertyValue<bool>(nameof(EnterPasswordOnAudit)); set => SetPropertyValue(nameof(EnterPasswordOnAudit), value); }
        public int MinAccessLevelRequiredOnAudit { get => GetPropertyValue<int>(nameof(MinAccessLevelRequiredOnAudit)); set => SetPropertyValue(nameof(MinAccessLevelRequiredOnAudit), value); }
        public TimeSpan MaxAuditAge { get => GetPropertyValue<TimeSpan>(nameof(MaxAuditAge)); set => SetPropertyValue(nameof(MaxAuditAge), value); }

        /// <summary>Prototype of an Object tag, by name.</summary>
        public string PrototypeName { get => GetPropertyValue<string>(nameof(PrototypeName)); set => SetPropertyValue(nameof(PrototypeName), value); }
        /// <summary>Type name the object's instances show to clients.</summary>
        public string PrototypeModel { get => GetPropertyValue<string>(nameof(PrototypeModel)); set => SetPropertyValue(nameof(PrototypeModel), value); }
        public bool IsSubPrototypeMember { get => GetPropertyValue<bool>(nameof(IsSubPrototypeMember)); set => SetPropertyValue(nameof(IsSubPrototypeMember), value); }
        /// <summary>Oid of the member that this sub-prototype member stands for.</summary>
        public Guid SubPrototypeMembersId { get => GetPropertyValue<Guid>(nameof(SubPrototypeMembersId)); set => SetPropertyValue(nameof(SubPrototypeMembersId), value); }

        /// <summary>Dynamic (browse-path) addressing of the tag through a driver.</summary>
        public TagDataArea TagDataArea { get => GetPropertyValue<TagDataArea>(nameof(TagDataArea)); set => SetPropertyValue(nameof(TagDataArea), value); }
        public string InputTagAddress { get => GetPropertyValue<string>(nameof(InputTagAddress)); set => SetPropertyValue(nameof(InputTagAddress), value); }
        public string OutputTagAddress { get => GetPropertyValue<string>(nameof(OutputTagAddress)); set => SetPropertyValue(nameof(OutputTagAddress), value); }
        public int InputTagPollingTime { get => GetPropertyValue<int>(nameof(InputTagPollingTime)); set => SetPropertyValue(nameof(InputTagPollingTime), value); }
        public int OutputTagPollingTime { get => GetPropertyValue<int>(nameof(OutputTagPollingTime)); set => SetPropertyValue(nameof(OutputTagPollingTime), value); }
        public int InputTagTrackingMode { get => GetPropertyValue<int>(nameof(InputTagTrackingMode)); set => SetPropertyValue(nameof(InputTagTrackingMode), value); }
        public int OutputTagTrackingMode { get => GetPropertyValue<int>(nameof(OutputTagTrackingMode)); set => SetPropertyValue(nameof(OutputTagTrackingMode), value); }
        public bool InputTagBrowsePathGenericAddressing { get => GetPropertyValue<bool>(nameof(InputTagBrowsePathGenericAddressing)); set => SetPropertyValue(nameof(InputTagBrowsePathGenericAddressing), value); }
        public bool OutputTagBrowsePathGenericAddressing { get => GetPropertyValue<bool>(nameof(OutputTagBrowsePathGenericAddressing)); set => SetPropertyValue(nameof(OutputTagBrowsePathGenericAddressing), value); }
        public bool AnalogCorrect { get => GetPropertyValue<bool>(nameof(AnalogCorrect)); set => SetPropertyValue(nameof(AnalogCorrect), value); }
        public double AnalogCorrectRangVariation { get => GetPropertyValue<double>(nameof(AnalogCorrectRangVariation)); set => SetPropertyValue(nameof(AnalogCorrectRangVariation), value); }
        public double AnalogCorrectPercentVariation { get => GetPropertyValue<double>(nameof(AnalogCorrectPercentVariation)); set => SetPropertyValue(nameof(AnalogCorrectPercentVariation), value); }
        public bool ForceImmediate { get => GetPropertyValue<bool>(nameof(ForceImmediate)); set => SetPropertyValue(nameof(ForceImmediate), value); }
        /// <summary>Node a dynamic tag's driver reads into or writes from, set when the tag is resolved.</summary>
        [NonPersistent]
        public NodeId InputTagDynamicNodeId { get; set; }
        [NonPersistent]
        public NodeId OutputTagDynamicNodeId { get; set; }

        /// <summary>Folder that holds the tag; null at the root or in a prototype.</summary>
        [Association("UFUAFolder-UFUATags")]
        public UFUAFolder Parent { get => GetPropertyValue<UFUAFolder>(nameof(Parent)); set => SetPropertyValue(nameof(Parent), value); }
        /// <summary>Prototype the tag is a member of; null for a tag of the project tree.</summary>
        [Association("UFUATagPrototype-Members")]
        public UFUATagPrototype PrototypeReference { get => GetPropertyValue<UFUATagPrototype>(nameof(PrototypeReference)); set => SetPropertyValue(nameof(PrototypeReference), value); }
        /// <summary>The prototype that holds the tag, as the address-space build names it.</summary>
        [NonPersistent]
        public UFUATagPrototype ReferenceParent => PrototypeReference;
        [NonPersistent]
        public bool IsPrototypeMember => PrototypeReference != null;

        /// <summary>Prototypes whose members stand for this object's sub-objects.</summary>
        [Association("UFUATag-SubPrototypeMembers"), Aggregated]
        public XPCollection<UFUATagPrototype> SubPrototypeMembers => GetCollection<UFUATagPrototype>(nameof(SubPrototypeMembers));
        [Association("UFUATag-ViewLinks")]
        public XPCollection<UFUATagView> ViewLinks => GetCollection<UFUATagView>(nameof(ViewLinks));
        /// <summary>The views the tag is organized under.</summary>
        [NonPersistent]
        public List<UFUAView> UFUAViews => ViewLinks.Select(l => l.View).Where(v => v != null).ToList();

        [NonPersistent]
        public UserDataDictionary UserData => userData;
        [NonPersistent]
        public TagAuxVars AuxVars => new TagAuxVars { IsActive = !string.IsNullOrEmpty(DynamicSettings) && IsRetentive };
        /// <summary>An object member: it has members of its own, those of its prototype.</summary>
        [NonPersistent]
        public bool HasSubTags => ContainsPrototype();
        /// <summary>The prototype an object tag is an instance of.</summary>
        [NonPersistent]
        public string TagType => PrototypeName;
        /// <summary>Where the tag is declared: its folder, else its prototype.</summary>
        [NonPersistent]
        public UFUABaseObject DeclarationParent => (UFUABaseObject)Parent ?? PrototypeReference;

        /// <summary>Data type node of the tag's data type (BaseDataType when unset).</summary>
        [NonPersistent]
        public NodeId DataTypeId
        {
            get
            {
                switch (DataType ?? UFUAModel.DataType.Undefined)
                {
                    case UFUAModel.DataType.Boolean: case UFUAModel.DataType.Bit: return DataTypeIds.Boolean;
                    case UFUAModel.DataType.SByte: return DataTypeIds.SByte;
                    case UFUAModel.DataType.Byte: return DataTypeIds.Byte;
                    case UFUAModel.DataType.Int16: return DataTypeIds.Int16;
                    case UFUAModel.DataType.UInt16: return DataTypeIds.UInt16;
                    case UFUAModel.DataType.Int32: return DataTypeIds.Int32;
                    case UFUAModel.DataType.UInt32: case UFUAModel.DataType.Counter: return DataTypeIds.UInt32;
                    case UFUAModel.DataType.Int64: return DataTypeIds.Int64;
                    case UFUAModel.DataType.UInt64: return DataTypeIds.UInt64;
                    case UFUAModel.DataType.Float: return DataTypeIds.Float;
                    case UFUAModel.DataType.Double: return DataTypeIds.Double;
                    case UFUAModel.DataType.String: case UFUAModel.DataType.CHAR: return DataTypeIds.String;
                    default: return DataTypeIds.BaseDataType;
                }
            }
        }

        /// <summary>The '\'-joined path of the tag: its folders, then its name.</summary>
        public string GetFullName()
        {
            string folders = Parent != null ? Parent.GetFullName() : PrototypeReference?.Name;
            if (!string.IsNullOrEmpty(FolderPath))
                folders = string.IsNullOrEmpty(folders) ? FolderPath : folders + "\\" + FolderPath;
            return string.IsNullOrEmpty(folders) ? Name : folders + "\\" + Name;
        }

        /// <summary>The name relative to the tag's prototype or folder root: folder path then name,
        /// joined with '\' (or '/' when asked).</summary>
        public string GetRelativeName(bool slashSeparated)
        {
            string name = string.IsNullOrEmpty(FolderPath) ? Name : FolderPath + "\\" + Name;
            return slashSeparated ? name.Replace('\\', '/') : name;
        }

        /// <summary>The string node id path of the tag under the Tags root: "ns=N;s=Tags/folder/name".</summary>
        public string GetRelativePath(ushort namespaceIndex, bool useNodeId)
        {
            var parts = new List<string>();
            for (UFUAFolder folder = Parent; folder != null; folder = folder.Parent)
                parts.Insert(0, folder.Name);
            if (!string.IsNullOrEmpty(FolderPath))
                parts.AddRange(FolderPath.Split('\\'));
            parts.Insert(0, UFUAServerInfo.UFUAServerInfo.GetTagRootName());
            parts.Add(useNodeId ? NodeId.ToString() : Name);
            return string.Format("ns={0};s={1}", namespaceIndex, string.Join("/", parts));
        }

        /// <summary>Node id of the tag's node in the server's namespace.</summary>
        public NodeId GetResolvedNodeId(ushort namespaceIndex)
        {
            return new NodeId(NodeId, namespaceIndex);
        }

        /// <summary>Symbol a driver knows the tag by: its path with '.' between the parts.</summary>
        public string GetTagSymbol()
        {
            return GetFullName().Replace('\\', '.');
        }

        /// <summary>Name the HMI shows: the full name with '_' between the parts, under an optional prefix.</summary>
        public string HMITagName(string prefix)
        {
            string name = GetFullName().Replace('\\', '_');
            return string.IsNullOrEmpty(prefix) ? name : prefix + "_" + name;
        }

        /// <summary>The tag's driver settings, one per driver.</summary>
        public List<string> GetDynamicSettings()
        {
            if (string.IsNullOrEmpty(DynamicSettings))
                return new List<string>();
            return DynamicSettings.Split(new[] { UFUAServerInfo.UFUAServerInfo.GetDynSettingsSeparator() }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
        }

        /// <summary>The dynamic address of the tag split at '/': first the driver in brackets,
        /// then the elements of its browse path.</summary>
        public List<string> GetElementBrowsePath()
        {
            string address = TagDataArea == TagDataArea.Input ? InputTagAddress : OutputTagAddress;
            return (address ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>True for an object tag: one built from a prototype.</summary>
        public bool ContainsPrototype()
        {
            return !string.IsNullOrEmpty(PrototypeName);
        }
    }

    /// <summary>Per-tag values that editors keep while they work on a tag; not stored.</summary>
    public class UserDataDictionary : Dictionary<string, object>
    {
        public object Get(string key)
        {
            object value;
            return TryGetValue(key, out value) ? value : null;
        }
    }

    /// <summary>Auxiliary variables of a tag: active for a retentive tag with driver settings.</summary>
    public class TagAuxVars
    {
        public bool IsActive { get; set; }
    }

    /// <summary>A folder of tags: under the Tags root, under another folder or in a prototype.</summary>
    public class UFUAFolder : UFUABaseObject
    {
        public UFUAFolder(Session session) : base(session) { }

        public string OriginalName { get => GetPropertyValue<string>(nameof(OriginalName)); set => SetPropertyValue(nameof(OriginalName), value); }
        public int OrderId { get => GetPropertyValue<int>(nameof(OrderId)); set => SetPropertyValue(nameof(OrderId), value); }
        public int Type { get => GetPropertyValue<int>(nameof(Type)); set => SetPropertyValue(nameof(Type), value); }

        /// <summary>Parent folder; null for a root folder or a folder of a prototype.</summary>
        [Association("UFUAFolder-UFUAFolders")]
        public UFUAFolder UFUAFolderAss { get => GetPropertyValue<UFUAFolder>(nameof(UFUAFolderAss)); set => SetPropertyValue(nameof(UFUAFolderAss), value); }
        [NonPersistent]
        public UFUAFolder Parent => UFUAFolderAss;
        /// <summary>Prototype the folder belongs to; null for a folder of the project tree.</summary>
        [Association("UFUATagPrototype-Folders")]
        public UFUATagPrototype UFUATagPrototype { get => GetPropertyValue<UFUATagPrototype>(nameof(UFUATagPrototype)); set => SetPropertyValue(nameof(UFUATagPrototype), value); }
        [NonPersistent]
        public UFUATagPrototype PrototypeReference => UFUATagPrototype ?? UFUAFolderAss?.PrototypeReference;

        [Association("UFUAFolder-UFUAFolders"), Aggregated]
        public XPCollection<UFUAFolder> UFUAFolders => GetCollection<UFUAFolder>(nameof(UFUAFolders));
        [Association("UFUAFolder-UFUATags"), Aggregated]
        public XPCollection<UFUATag> UFUATags => GetCollection<UFUATag>(nameof(UFUATags));

        public string GetFullName()
        {
            string parent = UFUAFolderAss != null ? UFUAFolderAss.GetFullName() : UFUATagPrototype?.Name;
            return string.IsNullOrEmpty(parent) ? Name : parent + "\\" + Name;
        }

        /// <summary>The path of the folder below its root folder or prototype.</summary>
        public string GetRelativeName(bool slashSeparated)
        {
            string name = UFUAFolderAss != null ? UFUAFolderAss.GetRelativeName(false) + "\\" + Name : Name;
            return slashSeparated ? name.Replace('\\', '/') : name;
        }
    }

    /// <summary>
    /// A prototype (object type): member tags and folders that each Object tag naming it gets.
    /// A prototype owned by a tag (UFUATagOwner) holds that object's sub-prototype members.
    /// </summary>
    public class UFUATagPrototype : UFUABaseObject
    {
        public UFUATagPrototype(Session session) : base(session) { }

        public string Description { get => GetPropertyValue<string>(nameof(Description)); set => SetPropertyValue(nameof(Description), value); }
        public bool IsProtorype { get => GetPropertyValue<bool>(nameof(IsProtorype)); set => SetPropertyValue(nameof(IsProtorype), value); }

        [Association("UFUATag-SubPrototypeMembers")]
        public UFUATag UFUATagOwner { get => GetPropertyValue<UFUATag>(nameof(UFUATagOwner)); set => SetPropertyValue(nameof(UFUATagOwner), value); }
        [Association("UFUATagPrototype-Members"), Aggregated]
        public XPCollection<UFUATag> Members => GetCollection<UFUATag>(nameof(Members));
        [Association("UFUATagPrototype-Folders"), Aggregated]
        public XPCollection<UFUAFolder> Folders => GetCollection<UFUAFolder>(nameof(Folders));

        /// <summary>Gives members that share an OrderId (or have none) the next free ones, in
        /// their current order, so the members' order is well defined.</summary>
        public void EnsureUniqueMembersOrderId()
        {
            var used = new HashSet<int>();
            int next = Members.Count == 0 ? 1 : Math.Max(1, Members.Max(m => m.OrderId) + 1);
            foreach (UFUATag member in Members.OrderBy(m => m.OrderId).ThenBy(m => m.Oid).ToList())
            {
                if (member.OrderId <= 0 || !used.Add(member.OrderId))
                {
                    member.OrderId = next++;
                    used.Add(member.OrderId);
                }
            }
        }

        /// <summary>The member tags: those directly in the prototype, and with recursive also
        /// those in its folders.</summary>
        public List<UFUATag> GetTagMembers(bool recursive)
        {
            var tags = Members.ToList();
            if (recursive)
            {
                var folders = new Stack<UFUAFolder>(Folders);
                while (folders.Count > 0)
                {
                    UFUAFolder folder = folders.Pop();
                    tags.AddRange(folder.UFUATags);
                    foreach (UFUAFolder sub in folder.UFUAFolders)
                        folders.Push(sub);
                }
            }
            return tags;
        }
    }

    /// <summary>A view of the address space: the tags that name it are also organized under it.</summary>
    public class UFUAView : UFUABaseObject
    {
        public UFUAView(Session session) : base(session) { }
    }

    /// <summary>Puts a tag in a view (a tag may be in several views, a view holds many tags).</summary>
    public class UFUATagView : XPObject
    {
        public UFUATagView(Session session) : base(session) { }

        [Association("UFUATag-ViewLinks")]
        public UFUATag Tag { get => GetPropertyValue<UFUATag>(nameof(Tag)); set => SetPropertyValue(nameof(Tag), value); }
        public UFUAView View { get => GetPropertyValue<UFUAView>(nameof(View)); set => SetPropertyValue(nameof(View), value); }
    }

    /// <summary>One state text of a discrete tag; the texts are ordered by Oid.</summary>
    public class UFUAEnumString : XPObject
    {
        public UFUAEnumString(Session session) : base(session) { }

        public string Data { get => GetPropertyValue<string>(nameof(Data)); set => SetPropertyValue(nameof(Data), value); }
        public UFUATag UFUATag { get => GetPropertyValue<UFUATag>(nameof(UFUATag)); set => SetPropertyValue(nameof(UFUATag), value); }
    }

    /// <summary>An engineering unit with its ranges, named by the analog tags that use it.</summary>
    public class UFUAEngineeringUnit : UFUABaseObject
    {
        public UFUAEngineeringUnit(Session session) : base(session) { }

        public string UnitName { get => GetPropertyValue<string>(nameof(UnitName)); set => SetPropertyValue(nameof(UnitName), value); }
        public double? EURangeLow { get => GetPropertyValue<double?>(nameof(EURangeLow)); set => SetPropertyValue(nameof(EURangeLow), value); }
        public double? EURangeHigh { get => GetPropertyValue<double?>(nameof(EURangeHigh)); set => SetPropertyValue(nameof(EURangeHigh), value); }
        public double? InstrumentRangeLow { get => GetPropertyValue<double?>(nameof(InstrumentRangeLow)); set => SetPropertyValue(nameof(InstrumentRangeLow), value); }
        public double? InstrumentRangeHigh { get => GetPropertyValue<double?>(nameof(InstrumentRangeHigh)); set => SetPropertyValue(nameof(InstrumentRangeHigh), value); }

        /// <summary>True when both instrument limits are set and low is below high.</summary>
        public bool IsValidInstrumentRange()
        {
            return InstrumentRangeLow.HasValue && InstrumentRangeHigh.HasValue && InstrumentRangeLow.Value < InstrumentRangeHigh.Value;
        }
    }
}
