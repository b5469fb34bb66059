using System;
using System.Collections.Generic;
using System.Linq;
using UFUAModel;

namespace BACnet
{
    /// <summary>
    /// The numbers of BACnet (ASHRAE 135) that the codec and the driver use, and what the driver
    /// knows of the standard objects' properties: their application type and whether they may be
    /// written.
    /// </summary>
    public static class BACnetEnums
    {
        /// <summary>APDU type, in the upper nibble of the APDU's first octet.</summary>
        public enum BACnetPDU : byte
        {
            CONFIRMED_REQUEST = 0x00,
            UNCONFIRMED_REQUEST = 0x10,
            SIMPLE_ACK = 0x20,
            COMPLEX_ACK = 0x30,
            SEGMENT_ACK = 0x40,
            ERROR = 0x50,
            REJECT = 0x60,
            ABORT = 0x70
        }

        public enum ConfirmedService : byte
        {
            SUBSCRIBE_COV = 5,
            READ_PROPERTY = 12,
            READ_PROPERTY_MULTIPLE = 14,
            WRITE_PROPERTY = 15
        }

        public enum UnconfirmedService : byte
        {
            I_AM = 0,
            I_HAVE = 1,
            COV_NOTIFICATION = 2,
            WHO_HAS = 7,
            WHO_IS = 8
        }

        /// <summary>BVLC function codes of BACnet/IP (Annex J).</summary>
        public enum BVLC_Functions : byte
        {
            BVLC_Result = 0x00,
            WriteBDT = 0x01,
            ReadBDT = 0x02,
            ReadBDTAck = 0x03,
            ForwardedNPDU = 0x04,
            RegisterForeignDevice = 0x05,
            ReadFDT = 0x06,
            ReadFDTAck = 0x07,
            DeleteFDTEntry = 0x08,
            DistBcastToNet = 0x09,
            UnicastNPDU = 0x0A,
            OriginalBroadcastNPDU = 0x0B
        }

        /// <summary>The same BVLC functions, as a service choice (APDU.BvlcFunctionServiceChoice).</summary>
        public enum BACnet_BVLC_FUNCTION : byte
        {
            BVLC_RESULT = 0x00,
            BVLC_REGISTER_FOREIGN_DEVICE = 0x05,
            BVLC_DISTRIBUTE_BROADCAST_TO_NETWORK = 0x09,
            BVLC_ORIGINAL_UNICAST_NPDU = 0x0A,
            BVLC_ORIGINAL_BROADCAST_NPDU = 0x0B
        }

        public enum BVLC_Result : ushort
        {
            Successful = 0x0000,
            WriteBDTNAK = 0x0010,
            ReadBDTNAK = 0x0020,
            RegisterForeignDeviceNAK = 0x0030,
            ReadFDTNAK = 0x0040,
            DeleteFDTEntryNAK = 0x0050,
            DistributeBroadcastNAK = 0x0060
        }

        public enum NetworkPriority : byte
        {
            NORMAL = 0,
            URGENT = 1,
            CRITICAL_EQUIPMENT = 2,
            LIFE_SAFETY = 3
        }

        /// <summary>Object types (10 bits of an object identifier); OBJECT_NULL marks no object.</summary>
        public enum ObjectTypes : uint
        {
            OBJECT_ANALOG_INPUT = 0,
            OBJECT_ANALOG_OUTPUT = 1,
            OBJECT_ANALOG_VALUE = 2,
            OBJECT_BINARY_INPUT = 3,
            OBJECT_BINARY_OUTPUT = 4,
            OBJECT_BINARY_VALUE = 5,
            OBJECT_DEVICE = 8,
            OBJECT_MULTI_STATE_INPUT = 13,
            OBJECT_MULTI_STATE_OUTPUT = 14,
            OBJECT_MULTI_STATE_VALUE = 19,
            OBJECT_NULL = 1023
        }

        public enum PropertyIdentifier : uint
        {
            DESCRIPTION = 28,
            OBJECT_IDENTIFIER = 75,
            OBJECT_NAME = 77,
            OBJECT_TYPE = 79,
            OUT_OF_SERVICE = 81,
            PRESENT_VALUE = 85,
            PRIORITY_ARRAY = 87,
            RELINQUISH_DEFAULT = 104,
            STATUS_FLAGS = 111,
            UNITS = 117
        }

        /// <summary>Application tag numbers: the type of a value.</summary>
        public enum BACnetApplicationTag : byte
        {
            NULL = 0,
            BOOLEAN = 1,
            UNSIGNED_INT = 2,
            SIGNED_INT = 3,
            REAL = 4,
            DOUBLE = 5,
            OCTET_STRING = 6,
            CHARACTER_STRING = 7,
            BIT_STRING = 8,
            ENUMERATED = 9,
            DATE = 10,
            TIME = 11,
            OBJECT_IDENTIFIER = 12
        }

        /// <summary>Error codes of an Error PDU that the driver tells apart.</summary>
        public enum ErrorCode : uint
        {
            INVALID_DATA_TYPE = 9,
            UNKNOWN_OBJECT = 31,
            UNKNOWN_PROPERTY = 32,
            VALUE_OUT_OF_RANGE = 37,
            WRITE_ACCESS_DENIED = 40
        }

        /// <summary>The tag data type a value of each application type becomes.</summary>
        public static readonly Dictionary<BACnetApplicationTag, DataType> ApplicationTagDataType = new Dictionary<BACnetApplicationTag, DataType>
        {
            { BACnetApplicationTag.NULL, DataType.Undefined },
            { BACnetApplicationTag.BOOLEAN, DataType.Boolean },
            { BACnetApplicationTag.UNSIGNED_INT, DataType.UInt32 },
            { BACnetApplicationTag.SIGNED_INT, DataType.Int32 },
            { BACnetApplicationTag.REAL, DataType.Float },
            { BACnetApplicationTag.DOUBLE, DataType.Double },
            { BACnetApplicationTag.OCTET_STRING, DataType.String },
            { BACnetApplicationTag.CHARACTER_STRING, DataType.String },
            { BACnetApplicationTag.BIT_STRING, DataType.Boolean },
            { BACnetApplicationTag.ENUMERATED, DataType.UInt32 },
            { BACnetApplicationTag.DATE, DataType.UInt32 },
            { BACnetApplicationTag.TIME, DataType.UInt32 },
            { BACnetApplicationTag.OBJECT_IDENTIFIER, DataType.UInt32 }
        };

        /// <summary>Application type of each known property, by object type name.</summary>
        public static readonly Dictionary<string, Dictionary<PropertyIdentifier, BACnetApplicationTag>> ObjectPropertyTypeDictionary = new Dictionary<string, Dictionary<PropertyIdentifier, BACnetApplicationTag>>();

        /// <summary>Whether each known property may be written, by object type name.</summary>
        public static readonly Dictionary<string, Dictionary<PropertyIdentifier, bool>> ObjectPropertyWritableDictionary = new Dictionary<string, Dictionary<PropertyIdentifier, bool>>();

        /// <summary>
        /// Every object has its identifier, name, type, description, status flags and out-of-service
        /// flag (the last two writable). The present value of an analog object is REAL, of a binary
        /// one ENUMERATED, of a multi-state one UNSIGNED; outputs and values are commandable: their
        /// present value and relinquish default may be written, and they have a priority array.
        /// </summary>
        static BACnetEnums()
        {
            foreach (ObjectTypes type in Enum.GetValues(typeof(ObjectTypes)).Cast<ObjectTypes>().Where(t => t != ObjectTypes.OBJECT_NULL))
            {
                string name = type.ToString();
                var types = new Dictionary<PropertyIdentifier, BACnetApplicationTag>
                {
                    { PropertyIdentifier.OBJECT_IDENTIFIER, BACnetApplicationTag.OBJECT_IDENTIFIER },
                    { PropertyIdentifier.OBJECT_NAME, BACnetApplicationTag.CHARACTER_STRING },
                    { PropertyIdentifier.OBJECT_TYPE, BACnetApplicationTag.ENUMERATED },
                    { PropertyIdentifier.DESCRIPTION, BACnetApplicationTag.CHARACTER_STRING },
                    { PropertyIdentifier.STATUS_FLAGS, BACnetApplicationTag.BIT_STRING },
                    { PropertyIdentifier.OUT_OF_SERVICE, BACnetApplicationTag.BOOLEAN }
                };
                var writable = types.Keys.ToDictionary(p => p, p => p == PropertyIdentifier.DESCRIPTION || p == PropertyIdentifier.OUT_OF_SERVICE);
                if (type != ObjectTypes.OBJECT_DEVICE)
                {
                    BACnetApplicationTag value = name.Contains("ANALOG") ? BACnetApplicationTag.REAL : name.Contains("BINARY") ? BACnetApplicationTag.ENUMERATED : BACnetApplicationTag.UNSIGNED_INT;
                    bool commandable = !name.EndsWith("_INPUT");
                    types[PropertyIdentifier.PRESENT_VALUE] = value;
                    writable[PropertyIdentifier.PRESENT_VALUE] = commandable;
                    if (commandable)
                    {
                        types[PropertyIdentifier.PRIORITY_ARRAY] = value;
                        writable[PropertyIdentifier.PRIORITY_ARRAY] = false;
                        types[PropertyIdentifier.RELINQUISH_DEFAULT] = value;
                        writable[PropertyIdentifier.RELINQUISH_DEFAULT] = true;
                    }
                    if (value == BACnetApplicationTag.REAL)
                    {
                        types[PropertyIdentifier.UNITS] = BACnetApplicationTag.ENUMERATED;
                        writable[PropertyIdentifier.UNITS] = false;
                    }
                }
                ObjectPropertyTypeDictionary[name] = types;
                ObjectPropertyWritableDictionary[name] = writable;
            }
        }
    }
}
