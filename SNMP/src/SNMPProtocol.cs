using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace SNMP
{
    /// <summary>One variable of a message: its OID, its ASN.1 type tag and its value.</summary>
    public class SNMPVarBind
    {
        public uint[] Oid;
        public byte Type;
        public object Value;
    }

    /// <summary>An SNMP v1/v2c message as read from a datagram.</summary>
    public class SNMPMessage
    {
        public int Version;
        public string Community;
        public byte PduType;
        public int RequestId;
        public int ErrorStatus;
        public int ErrorIndex;
        public List<SNMPVarBind> VarBinds = new List<SNMPVarBind>();
    }

    /// <summary>
    /// The BER coding of SNMP v1/v2c messages: SEQUENCE { version, community, PDU }, the PDU
    /// holding request id, error status, error index and the variable bindings (a v1 trap holds
    /// enterprise, agent address, generic and specific trap and time stamp instead of the first
    /// three).
    /// </summary>
    public class SNMPProtocol
    {
        public const byte GetRequest = 0xA0;
        public const byte GetResponse = 0xA2;
        public const byte SetRequest = 0xA3;
        public const byte TrapV1 = 0xA4;

        /// <summary>
        /// Reads the BER length at buf[index]: lenOfLen gets the number of its octets (1 for a
        /// short form, 1 + n for a long one) and the length is returned. An indefinite or
        /// truncated length returns 0 and leaves lenOfLen 0.
        /// </summary>
        public static int ASN1DecodifyLength(byte[] buf, int length, int index, ref int lenOfLen)
        {
            lenOfLen = 0;
            if (index >= length)
                return 0;
            if (buf[index] < 0x80)
            {
                lenOfLen = 1;
                return buf[index];
            }
            int count = buf[index] & 0x7F;
            if (count == 0 || count > 3 || index + count >= length)
                return 0;
            int value = 0;
            for (int i = 1; i <= count; i++)
                value = value << 8 | buf[index + i];
            lenOfLen = 1 + count;
            return value;
        }

        /// <summary>A request (or a response) with one variable binding; value is null for a Get.</summary>
        public static byte[] Encode(SNMPVERSION version, string community, byte pduType, int requestId, uint[] oid, byte valueType, byte[] value)
        {
            byte[] binding = Tlv(0x30, Tlv(0x06, EncodeOid(oid)), Tlv(valueType, value ?? new byte[0]));
            byte[] pdu = Tlv(pduType, Tlv(0x02, EncodeInteger(requestId)), Tlv(0x02, new byte[] { 0 }), Tlv(0x02, new byte[] { 0 }), Tlv(0x30, binding));
            return Tlv(0x30, Tlv(0x02, EncodeInteger((int)version)), Tlv(0x04, Encoding.ASCII.GetBytes(community ?? string.Empty)), pdu);
        }

        public static byte[] Tlv(byte tag, params byte[][] parts)
        {
            byte[] content = parts.SelectMany(p => p).ToArray();
            int n = content.Length;
            byte[] length = n < 0x80 ? new[] { (byte)n } : n <= 0xFF ? new byte[] { 0x81, (byte)n } : new byte[] { 0x82, (byte)(n >> 8), (byte)n };
            return new[] { tag }.Concat(length).Concat(content).ToArray();
        }

        /// <summary>The shortest two's complement big-endian form of value.</summary>
        public static byte[] EncodeInteger(long value)
        {
            var bytes = new List<byte>(Enumerable.Reverse(BitConverter.GetBytes(value)));
            while (bytes.Count > 1 && (bytes[0] == 0 && bytes[1] < 0x80 || bytes[0] == 0xFF && bytes[1] >= 0x80))
                bytes.RemoveAt(0);
            return bytes.ToArray();
        }

        public static byte[] EncodeOid(uint[] oid)
        {
            var bytes = new List<byte> { (byte)(oid[0] * 40 + oid[1]) };
            foreach (uint part in oid.Skip(2))
            {
                var groups = new List<byte> { (byte)(part & 0x7F) };
                for (uint rest = part >> 7; rest > 0; rest >>= 7)
                    groups.Insert(0, (byte)(rest & 0x7F | 0x80));
                bytes.AddRange(groups);
            }
            return bytes.ToArray();
        }

        /// <summary>The ASN.1 type tag of an SNMPDATATYPE.</summary>
        public static byte TypeTag(SNMPDATATYPE type)
        {
            switch (type)
            {
                case SNMPDATATYPE.OctetString: return 0x04;
                case SNMPDATATYPE.IpAddress: return 0x40;
                case SNMPDATATYPE.Counter32: return 0x41;
                case SNMPDATATYPE.Unsigned32:
                case SNMPDATATYPE.Gauge32: return 0x42;
                case SNMPDATATYPE.TimeTicks: return 0x43;
                default: return 0x02;
            }
        }

        /// <summary>The content of a value written as type (its tag is TypeTag(type)).</summary>
        public static byte[] EncodeValue(SNMPDATATYPE type, object value)
        {
            switch (TypeTag(type))
            {
                case 0x04: return Encoding.ASCII.GetBytes(Convert.ToString(value) ?? string.Empty);
                case 0x40: return IPAddress.Parse(Convert.ToString(value)).GetAddressBytes();
                case 0x02: return EncodeInteger(Convert.ToInt32(value));
                default: return EncodeInteger(Convert.ToUInt32(value));
            }
        }

        /// <summary>Reads a message; false when it is no well-formed SNMP message.</summary>
        public static bool Decode(byte[] buf, out SNMPMessage message)
        {
            message = new SNMPMessage();
            int index = 0, start, length;
            byte tag;
            if (!Read(buf, ref index, buf.Length, out tag, out start, out length) || tag != 0x30)
                return false;
            index = start;
            int end = start + length;
            if (!Read(buf, ref index, end, out tag, out start, out length) || tag != 0x02)
                return false;
            message.Version = (int)ToSigned(buf, start, length);
            if (!Read(buf, ref index, end, out tag, out start, out length) || tag != 0x04)
                return false;
            message.Community = Encoding.ASCII.GetString(buf, start, length);
            if (!Read(buf, ref index, end, out tag, out start, out length) || (tag & 0xE0) != 0xA0)
                return false;
            message.PduType = tag;
            index = start;
            end = start + length;
            var header = new List<long>();
            for (int i = 0; i < (message.PduType == TrapV1 ? 5 : 3); i++)
            {
                if (!Read(buf, ref index, end, out tag, out start, out length))
                    return false;
                header.Add(tag == 0x02 ? ToSigned(buf, start, length) : 0);
            }
            if (message.PduType != TrapV1)
            {
                message.RequestId = (int)header[0];
                message.ErrorStatus = (int)header[1];
                message.ErrorIndex = (int)header[2];
            }
            if (!Read(buf, ref index, end, out tag, out start, out length) || tag != 0x30)
                return false;
            index = start;
            end = start + length;
            while (index < end)
            {
                if (!Read(buf, ref index, end, out tag, out start, out length) || tag != 0x30)
                    return false;
                int bindingEnd = start + length, inner = start;
                var binding = new SNMPVarBind();
                if (!Read(buf, ref inner, bindingEnd, out tag, out start, out length) || tag != 0x06 || length == 0)
                    return false;
                binding.Oid = DecodeOid(buf, start, length);
                if (!Read(buf, ref inner, bindingEnd, out tag, out start, out length))
                    return false;
                binding.Type = tag;
                binding.Value = DecodeValue(tag, buf, start, length);
                message.VarBinds.Add(binding);
            }
            return true;
        }

        private static bool Read(byte[] buf, ref int index, int end, out byte tag, out int start, out int length)
        {
            tag = 0;
            start = 0;
            length = 0;
            if (index >= end)
                return false;
            tag = buf[index];
            int lenOfLen = 0;
            length = ASN1DecodifyLength(buf, end, index + 1, ref lenOfLen);
            start = index + 1 + lenOfLen;
            if (lenOfLen == 0 || start + length > end)
                return false;
            index = start + length;
            return true;
        }

        private static long ToSigned(byte[] buf, int start, int length)
        {
            long value = length > 0 && buf[start] >= 0x80 ? -1 : 0;
            for (int i = 0; i < length; i++)
                value = value << 8 | buf[start + i];
            return value;
        }

        private static uint[] DecodeOid(byte[] buf, int start, int length)
        {
            var parts = new List<uint> { (uint)Math.Min(buf[start] / 40, 2), 0 };
            parts[1] = buf[start] - parts[0] * 40;
            uint part = 0;
            for (int i = start + 1; i < start + length; i++)
            {
                part = part << 7 | (uint)(buf[i] & 0x7F);
                if (buf[i] < 0x80)
                {
                    parts.Add(part);
                    part = 0;
                }
            }
            return parts.ToArray();
        }

        /// <summary>
        /// Integer: long; Counter32, Gauge32, TimeTicks, Counter64: ulong; OctetString: ASCII text;
        /// IpAddress and OID: dotted text; Null, noSuchObject, noSuchInstance, endOfMibView: null.
        /// </summary>
        private static object DecodeValue(byte tag, byte[] buf, int start, int length)
        {
            switch (tag)
            {
                case 0x02:
                    return ToSigned(buf, start, length);
                case 0x41:
                case 0x42:
                case 0x43:
                case 0x46:
                    ulong value = 0;
                    for (int i = 0; i < length; i++)
                        value = value << 8 | buf[start + i];
                    return value;
                case 0x04:
                    return Encoding.ASCII.GetString(buf, start, length);
                case 0x40:
                    return string.Join(".", buf.Skip(start).Take(length));
                case 0x06:
                    return string.Join(".", DecodeOid(buf, start, length));
                default:
                    return null;
            }
        }
    }
}
