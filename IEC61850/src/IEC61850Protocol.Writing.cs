using System;
using System.Linq;
using System.Text;

namespace IEC61850
{
    /// <summary>The members the builders call to write lengths and values into a request.</summary>
    public partial class IEC61850Protocol
    {
        /// <summary>
        /// Writes a BER length at index and moves index past it, in as many octets as
        /// GetBerLengthOctetCount gives: one below 128, else 0x81 or 0x82 and the length.
        /// </summary>
        private void WriteBerLength(ref byte[] buffer, ref uint index, uint length)
        {
            byte[] octets = BerEncoderLength((int)length);
            Array.Copy(octets, 0, buffer, index, octets.Length);
            index += (uint)octets.Length;
        }

        /// <summary>The read service a job asks for: the type it was given (ReadValue for a tag).</summary>
        private RequestTypes GetRequestType(IEC61850CommJob job)
        {
            return job.RequestType;
        }

        /// <summary>
        /// Writes the data element of a write request: the MMS tag of the job's type, the length
        /// and the encoded value. False when the value cannot be encoded in dataLen bytes or does not fit.
        /// </summary>
        private bool AddWriteData(ref byte[] request, ref uint index, IEC61850CommJob job, uint dataLen)
        {
            byte[] data = EncodeWriteValue(job);
            byte tag;
            if (data == null || data.Length != dataLen || !WriteTags.TryGetValue(job.MMSDataType, out tag))
                return false;
            if (index + 1 + GetBerLengthOctetCount(dataLen) + dataLen > request.Length)
                return false;
            request[index++] = tag;
            WriteBerLength(ref request, ref index, dataLen);
            Array.Copy(data, 0, request, index, dataLen);
            index += dataLen;
            return true;
        }

        /// <summary>The MMS data tags of the types a value is written as (those ParseMMSData reads).</summary>
        private static readonly System.Collections.Generic.Dictionary<MMSDataTypes, byte> WriteTags = new System.Collections.Generic.Dictionary<MMSDataTypes, byte>
        {
            { MMSDataTypes.Boolean, 0x83 },
            { MMSDataTypes.Integer8Bits, 0x85 }, { MMSDataTypes.Integer16Bits, 0x85 }, { MMSDataTypes.Integer32Bits, 0x85 },
            { MMSDataTypes.UnsignedInteger8Bits, 0x86 }, { MMSDataTypes.UnsignedInteger16Bits, 0x86 }, { MMSDataTypes.UnsignedInteger32Bits, 0x86 },
            { MMSDataTypes.FloatingPoint32Bits, 0x87 }, { MMSDataTypes.FloatingPoint64Bits, 0x87 },
            { MMSDataTypes.OctetString, 0x89 }, { MMSDataTypes.VisibleString, 0x8A }, { MMSDataTypes.MMSString, 0x90 },
        };

        /// <summary>
        /// The content octets of the job's write value in its MMS type: a boolean as 0 or 1,
        /// integers as minimal big-endian two's complement (unsigned ones with a leading zero when
        /// the top bit is set), floats as the exponent width (8 or 11) and the big-endian IEEE
        /// value, strings as their bytes. Null for a value that does not convert or a type not written.
        /// </summary>
        internal byte[] EncodeWriteValue(IEC61850CommJob job)
        {
            object value = job.WriteValue;
            try
            {
                switch (job.MMSDataType)
                {
                    case MMSDataTypes.Boolean:
                        return new[] { Convert.ToBoolean(value) ? (byte)1 : (byte)0 };
                    case MMSDataTypes.Integer8Bits:
                    case MMSDataTypes.Integer16Bits:
                    case MMSDataTypes.Integer32Bits:
                        return AsnEncoderLong(Convert.ToInt32(value));
                    case MMSDataTypes.UnsignedInteger8Bits:
                    case MMSDataTypes.UnsignedInteger16Bits:
                    case MMSDataTypes.UnsignedInteger32Bits:
                        return UnsignedToMinimalBytes(Convert.ToUInt32(value));
                    case MMSDataTypes.FloatingPoint32Bits:
                        return new byte[] { 8 }.Concat(ReverseBytes(BitConverter.GetBytes(Convert.ToSingle(value)))).ToArray();
                    case MMSDataTypes.FloatingPoint64Bits:
                        return new byte[] { 11 }.Concat(ReverseBytes(BitConverter.GetBytes(Convert.ToDouble(value)))).ToArray();
                    case MMSDataTypes.OctetString:
                        return value as byte[];
                    case MMSDataTypes.VisibleString:
                    case MMSDataTypes.MMSString:
                        return Encoding.UTF8.GetBytes(Convert.ToString(value) ?? string.Empty);
                    default:
                        return null;
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return null;
            }
        }
    }
}
