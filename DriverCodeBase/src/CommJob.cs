using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DriverCodeBase.Enumerators;
using Opc.Ua;

namespace DriverCodeBase
{
    /// <summary>
    /// One request a channel sends to a station: the tags it serves (each at its byte/bit offset
    /// in the job's data), its link type and, for a write, the value to send. A driver's job class
    /// adds its protocol fields (area, start address, ...). Values are little-endian in the data.
    /// </summary>
    public class CommJob
    {
        public CommJob(Station station)
        {
            Station = station;
            TagsList = new List<Tag>();
        }

        public CommJob(Station station, Tag tag)
            : this(station)
        {
            TagsList.Add(tag);
            Type = tag.LinkType;
        }

        public Station Station { get; private set; }

        public List<Tag> TagsList { get; private set; }

        public LinkType Type { get; set; }

        /// <summary>Set on a write job (CommunicationDriver.OnWriteTag), with the value to write.</summary>
        public bool IsWrite { get; set; }

        public object WriteValue { get; set; }

        /// <summary>When the channel last ran the job (UTC).</summary>
        public DateTime LastExecution { get; set; }

        /// <summary>Bytes of data the job covers: up to the end of its last tag.</summary>
        public virtual uint TotalJobSize
        {
            get { return TagsList.Count == 0 ? 0 : TagsList.Max(t => t.ByteOffset + t.Size); }
        }

        /// <summary>Polling interval: the fastest of its tags; 0 polls on every pass.</summary>
        public double SamplingInterval
        {
            get { return TagsList.Count == 0 ? 0 : TagsList.Min(t => t.SamplingInterval); }
        }

        /// <summary>Whether the channel polls the job: it reads and some tag of it is in use.</summary>
        public virtual bool IsPolled
        {
            get { return Type != LinkType.Output && Type != LinkType.TimeSync && TagsList.Any(t => t.InUse); }
        }

        /// <summary>
        /// Takes the values of the job's tags from data received from the device and adds to tags
        /// those whose value or quality changed. A tag whose bytes are not all in data is skipped.
        /// </summary>
        public virtual void SetJobData(byte[] data, ref List<Tag> tags)
        {
            DateTime now = DateTime.UtcNow;
            foreach (Tag tag in TagsList)
                SetTagData(tag, data, now, tags);
        }

        /// <summary>
        /// Takes one tag's value from data (at its offset, as SetJobData does for each tag of a job)
        /// with the time now, and adds the tag to changed when its value or quality changed. A tag
        /// whose bytes are not all in data is skipped.
        /// </summary>
        public static void SetTagData(Tag tag, byte[] data, DateTime now, List<Tag> changed)
        {
            object value;
            if (!TryDecode(tag, data, out value))
                return;
            DataValue old = tag.Value;
            if (old != null && StatusCode.IsGood(old.StatusCode) && Utils.IsEqual(old.Value, value))
                return;
            tag.Value = new DataValue(new Variant(value), StatusCodes.Good, now, now);
            changed.Add(tag);
        }

        /// <summary>
        /// The data to send for a write job: a buffer of TotalJobSize bytes holding WriteValue at
        /// the place of the job's first tag (the written one), as byte[].
        /// </summary>
        public virtual void GetJobData(ref object data)
        {
            byte[] buffer = new byte[TotalJobSize];
            if (TagsList.Count > 0)
                Encode(TagsList[0], WriteValue, buffer);
            data = buffer;
        }

        /// <summary>
        /// A value as the data of a job of the one tag (what SetJobData takes): a string as its
        /// ASCII characters, at least ElementSize bytes long; any other type as GetJobData encodes
        /// it, at the tag's place in ByteOffset + Size bytes.
        /// </summary>
        public static byte[] ToJobData(Tag tag, object value)
        {
            if (tag.BuiltInType == DataTypes.String)
            {
                byte[] text = Encoding.ASCII.GetBytes(Convert.ToString(value));
                Array.Resize(ref text, Math.Max(text.Length, (int)tag.ElementSize));
                return text;
            }
            byte[] buffer = new byte[tag.ByteOffset + tag.Size];
            Encode(tag, value, buffer);
            return buffer;
        }

        private static bool TryDecode(Tag tag, byte[] data, out object value)
        {
            value = null;
            uint type = tag.BuiltInType;
            int offset = (int)tag.ByteOffset;
            if (type == DataTypes.String)
            {
                int length = tag.ElementSize > 0 ? (int)tag.ElementSize : data.Length - offset;
                if (offset + length > data.Length || length < 0)
                    return false;
                value = Encoding.ASCII.GetString(data, offset, length).TrimEnd('\0');
                return true;
            }
            if (offset + tag.Size > data.Length)
                return false;
            if (tag.TagNode.ArrayDimension == 0)
            {
                value = DecodeElement(tag, data, offset);
                return true;
            }
            Array array = Array.CreateInstance(DecodeElement(tag, data, offset).GetType(), (int)tag.ElementCount);
            for (int i = 0; i < array.Length; i++)
                array.SetValue(DecodeElement(tag, data, offset + i * (int)tag.ElementSize), i);
            value = array;
            return true;
        }

        private static object DecodeElement(Tag tag, byte[] data, int offset)
        {
            switch (tag.BuiltInType)
            {
                case DataTypes.Boolean: return ((data[offset] >> (int)tag.BitOffset) & 1) != 0;
                case DataTypes.SByte: return (sbyte)data[offset];
                case DataTypes.Int16: return BitConverter.ToInt16(data, offset);
                case DataTypes.UInt16: return BitConverter.ToUInt16(data, offset);
                case DataTypes.Int32: return BitConverter.ToInt32(data, offset);
                case DataTypes.UInt32: return BitConverter.ToUInt32(data, offset);
                case DataTypes.Int64: return BitConverter.ToInt64(data, offset);
                case DataTypes.UInt64: return BitConverter.ToUInt64(data, offset);
                case DataTypes.Float: return BitConverter.ToSingle(data, offset);
                case DataTypes.Double: return BitConverter.ToDouble(data, offset);
                default: return data[offset];
            }
        }

        private static void Encode(Tag tag, object value, byte[] buffer)
        {
            int offset = (int)tag.ByteOffset;
            if (tag.BuiltInType == DataTypes.String)
            {
                byte[] text = Encoding.ASCII.GetBytes(Convert.ToString(value) ?? string.Empty);
                Array.Copy(text, 0, buffer, offset, Math.Min(text.Length, buffer.Length - offset));
                return;
            }
            Array values = value as Array;
            int count = values != null ? Math.Min(values.Length, (int)tag.ElementCount) : 1;
            for (int i = 0; i < count; i++)
                EncodeElement(tag, values != null ? values.GetValue(i) : value, buffer, offset + i * (int)tag.ElementSize);
        }

        private static void EncodeElement(Tag tag, object value, byte[] buffer, int offset)
        {
            byte[] bytes;
            switch (tag.BuiltInType)
            {
                case DataTypes.Boolean:
                    byte mask = (byte)(1 << (int)tag.BitOffset);
                    buffer[offset] = Convert.ToBoolean(value) ? (byte)(buffer[offset] | mask) : (byte)(buffer[offset] & ~mask);
                    return;
                case DataTypes.SByte: bytes = new[] { (byte)Convert.ToSByte(value) }; break;
                case DataTypes.Int16: bytes = BitConverter.GetBytes(Convert.ToInt16(value)); break;
                case DataTypes.UInt16: bytes = BitConverter.GetBytes(Convert.ToUInt16(value)); break;
                case DataTypes.Int32: bytes = BitConverter.GetBytes(Convert.ToInt32(value)); break;
                case DataTypes.UInt32: bytes = BitConverter.GetBytes(Convert.ToUInt32(value)); break;
                case DataTypes.Int64: bytes = BitConverter.GetBytes(Convert.ToInt64(value)); break;
                case DataTypes.UInt64: bytes = BitConverter.GetBytes(Convert.ToUInt64(value)); break;
                case DataTypes.Float: bytes = BitConverter.GetBytes(Convert.ToSingle(value)); break;
                case DataTypes.Double: bytes = BitConverter.GetBytes(Convert.ToDouble(value)); break;
                default: bytes = new[] { Convert.ToByte(value) }; break;
            }
            Array.Copy(bytes, 0, buffer, offset, bytes.Length);
        }
    }
}
