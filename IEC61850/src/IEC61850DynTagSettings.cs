using System;
using System.Linq;
using DriverCodeBase;
using DriverCodeBase.Enumerators;
using IEC61850.Properties;

namespace IEC61850
{
    /// <summary>
    /// The data attribute of a tag, from its dynamic settings, e.g.
    /// "iec61850:Station=IED1;LinkType=Input;LDN=IED1LD0;LNN=MMXU1;FC=MX;DII=TotW.mag.f;Type=FloatingPoint32Bits":
    /// logical device, logical node, functional constraint, data item (its parts separated by
    /// '.') and the MMS type of the value. The MMS variable read or written is LNN$FC$DII.
    /// </summary>
    public class IEC61850DynTagSettings : DynTagSettings
    {
        /// <summary>Functional constraints of IEC 61850-7-2; ST and MX are read only.</summary>
        private static readonly string[] FunctionalConstraints = { "ST", "MX", "SP", "SV", "CF", "DC", "SG", "SE", "SR", "OR", "BL", "EX", "CO", "US", "MS", "RP", "BR", "LG", "GO" };

        public string LogicalDeviceName { get; private set; }

        public string LogicalNodeName { get; private set; }

        public string FunctionalConstraint { get; private set; }

        public string DataItem { get; private set; }

        public MMSDataTypes MMSDataType { get; private set; }

        /// <summary>The MMS variable name of the attribute: LNN$FC$DII.</summary>
        public string MMSDataItemId
        {
            get { return LogicalNodeName + "$" + FunctionalConstraint + "$" + DataItem.Replace('.', '$'); }
        }

        /// <summary>Whether a value of the type may be empty (the string types).</summary>
        public static bool IsMMSDataStringType(MMSDataTypes type)
        {
            return type == MMSDataTypes.VisibleString || type == MMSDataTypes.MMSString || type == MMSDataTypes.OctetString;
        }

        public override bool TryParse(string dynamicSettings)
        {
            if (!base.TryParse(dynamicSettings))
                return false;
            string value;
            MMSDataTypes type;
            if (!Values.TryGetValue("Type", out value) || !Enum.TryParse(value, true, out type) || !Enum.IsDefined(typeof(MMSDataTypes), type))
                return false;
            MMSDataType = type;
            LogicalDeviceName = Values.TryGetValue("LDN", out value) ? value : string.Empty;
            LogicalNodeName = Values.TryGetValue("LNN", out value) ? value : string.Empty;
            FunctionalConstraint = Values.TryGetValue("FC", out value) ? value.ToUpperInvariant() : string.Empty;
            DataItem = Values.TryGetValue("DII", out value) ? value : string.Empty;
            return true;
        }

        /// <summary>The reason the parsed attribute of the tag cannot be linked as it is, or null.</summary>
        public string Validate(string tagName)
        {
            if (LogicalDeviceName.Length == 0)
                return Resources.IEC61850ErrorInvalidTaskEmptyLDN;
            if (LogicalNodeName.Length == 0)
                return Resources.IEC61850ErrorInvalidTaskEmptyLNN;
            if (DataItem.Length == 0)
                return Resources.IEC61850ErrorInvalidTaskEmptyDII;
            foreach (var part in new[] { Tuple.Create("LDN", LogicalDeviceName), Tuple.Create("LNN", LogicalNodeName), Tuple.Create("DII", DataItem) })
            {
                if (part.Item2.Contains('$'))
                    return string.Format(Resources.IEC61850ParamaterContainInvalidCharacter, part.Item1);
            }
            if (!FunctionalConstraints.Contains(FunctionalConstraint))
                return Resources.IEC61850ErrorInvalidFunctionalConstraint;
            bool writes = TagLinkType == LinkType.Output || TagLinkType == LinkType.ReadWrite;
            if (writes && (FunctionalConstraint == "ST" || FunctionalConstraint == "MX"))
                return string.Format(Resources.IEC61850FCInconsistentWithLinkType, FunctionalConstraint, tagName);
            if (MMSDataType == MMSDataTypes.Structure && TagLinkType != LinkType.Input)
                return string.Format(Resources.IEC61850StructureSupportOnlyInputLinkType, tagName, TagLinkType);
            return null;
        }
    }
}
