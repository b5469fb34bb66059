using System;
using System.Collections.Generic;
using DriverCodeBase;
using static BACnet.BACnetEnums;

namespace BACnet
{
    /// <summary>
    /// A property of an object of a device, from the tag's dynamic settings, e.g.
    /// "bacnet:Station=AHU1;LinkType=ReadWrite;Object=ANALOG_VALUE;Instance=1;Property=PRESENT_VALUE",
    /// with an optional array Index. IsValid is false when the object, instance or property is
    /// not one the driver knows.
    /// </summary>
    public class BACnetCommJob : CommJob
    {
        public BACnetCommJob(Station station, Tag tag) : base(station, tag)
        {
            var settings = new DynTagSettings();
            settings.TryParse(tag.TagNode.DynamicSettings);
            string objectName, instanceText, propertyName, indexText;
            ObjectTypes objectType;
            uint instance;
            PropertyIdentifier property;
            ushort index = 0;
            if (!(settings.Values.TryGetValue("Object", out objectName) && Enum.TryParse("OBJECT_" + objectName, true, out objectType)
                && settings.Values.TryGetValue("Instance", out instanceText) && uint.TryParse(instanceText, out instance) && instance <= 0x3FFFFF
                && settings.Values.TryGetValue("Property", out propertyName) && Enum.TryParse(propertyName, true, out property)
                && (!settings.Values.TryGetValue("Index", out indexText) || ushort.TryParse(indexText, out index))))
                return;
            IsValid = true;
            ObjectId = new BACnetObjectIdentifier(objectType, instance);
            Property = property;
            ArrayIndex = settings.Values.ContainsKey("Index") ? index : (ushort?)null;
        }

        public bool IsValid { get; private set; }

        public BACnetObjectIdentifier ObjectId { get; private set; }

        public PropertyIdentifier Property { get; private set; }

        public ushort? ArrayIndex { get; private set; }

        /// <summary>Elements of the tag: its array dimension (0 for a single value).</summary>
        public uint ElementNumber
        {
            get { return TagsList[0].TagNode.ArrayDimension; }
        }

        /// <summary>The property's application type, when the driver knows it.</summary>
        public BACnetApplicationTag? PropertyType
        {
            get
            {
                Dictionary<PropertyIdentifier, BACnetApplicationTag> types;
                BACnetApplicationTag type;
                if (IsValid && ObjectPropertyTypeDictionary.TryGetValue(ObjectId.ObjectType.ToString(), out types) && types.TryGetValue(Property, out type))
                    return type;
                return null;
            }
        }

        /// <summary>Whether the property's values are bits (a Boolean or a bit string).</summary>
        public bool isProtocolBool()
        {
            return PropertyType == BACnetApplicationTag.BOOLEAN || PropertyType == BACnetApplicationTag.BIT_STRING;
        }
    }
}
