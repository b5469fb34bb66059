using System;
using DriverBaseInterfaces;
using DriverCodeBase.Enumerators;
using Opc.Ua;

namespace DriverCodeBase
{
    /// <summary>
    /// A tag of a station: the server's definition (TagNode), where its value sits in the data of
    /// its job (byte and bit offset), and its last value.
    /// </summary>
    public class Tag
    {
        public Tag(TagDefinition tagNode)
            : this(tagNode, 0, 0)
        {
        }

        public Tag(TagDefinition tagNode, uint byteOffset, uint bitOffset)
        {
            TagNode = tagNode;
            ByteOffset = byteOffset;
            BitOffset = bitOffset;
            InUse = true;
            Value = new DataValue((StatusCode)StatusCodes.BadWaitingForInitialData);
        }

        public TagDefinition TagNode { get; private set; }

        public uint ByteOffset { get; set; }

        public uint BitOffset { get; set; }

        public Station Station { get; internal set; }

        public LinkType LinkType { get; set; }

        /// <summary>Whether the server uses the tag (InUseDynamics); tags not in use are not polled.</summary>
        public bool InUse { get; set; }

        /// <summary>The last value read (or the quality of the last failure).</summary>
        public DataValue Value { get; set; }

        /// <summary>Sampling interval in ms; 0 polls on every pass of the channel.</summary>
        public double SamplingInterval
        {
            get
            {
                if (TagNode.SamplingInterval > 0)
                    return TagNode.SamplingInterval;
                return TagNode.MonitoredItemParameter != null ? TagNode.MonitoredItemParameter.SamplingInterval : 0;
            }
        }

        /// <summary>The built-in type of the value (DataTypes.*); 0 when the node has none.</summary>
        public uint BuiltInType
        {
            get
            {
                NodeId type = TagNode.DataType;
                if (type == null || type.IdType != IdType.Numeric)
                    return 0;
                return Convert.ToUInt32(type.Identifier);
            }
        }

        /// <summary>Number of values: the array dimension, or 1 for a scalar.</summary>
        public uint ElementCount
        {
            get { return TagNode.ArrayDimension > 0 ? TagNode.ArrayDimension : 1; }
        }

        /// <summary>Bytes of one value; a Boolean takes one byte (one bit of it, at BitOffset).
        /// A string is one element of ArrayDimension characters.</summary>
        public uint ElementSize
        {
            get
            {
                switch (BuiltInType)
                {
                    case DataTypes.Int16:
                    case DataTypes.UInt16:
                        return 2;
                    case DataTypes.Int32:
                    case DataTypes.UInt32:
                    case DataTypes.Float:
                        return 4;
                    case DataTypes.Int64:
                    case DataTypes.UInt64:
                    case DataTypes.Double:
                        return 8;
                    case DataTypes.String:
                        return TagNode.ArrayDimension;
                    default:
                        return 1;
                }
            }
        }

        /// <summary>Bytes the tag takes in its job's data.</summary>
        public uint Size
        {
            get { return BuiltInType == DataTypes.String ? ElementSize : ElementSize * ElementCount; }
        }
    }
}
