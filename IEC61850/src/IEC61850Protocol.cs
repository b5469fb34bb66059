using System;
using System.Collections.Generic;

namespace IEC61850 {
    public partial class IEC61850Protocol {
        public const int INT_AnswerLen = 13;
        public const int PROTOCOL_ERROR = 1500;

        /// <summary>
        /// We should use this for COTP_MAX_TPDU_SIZE if no other value is known.
        /// It is the default value for larges TPDU and works with all server.
        /// If you are sure to connect to an IED that is capable to send larger TPDU you
        /// may increase this value.
        ///
        /// &lt;b&gt;Don't decrease the value to a lower value than 8192!&lt;/b&gt;&lt;/p&gt;
        /// </summary>
        public const ushort COTP_MAX_TPDU_SIZE = 8192;
        public const byte MAX_SELECTOR_BYTE_SIZE = 50;
        public const byte MAX_OID_BYTE_SIZE = 10;

        public const byte MAX_DATASET_NESTINGLEVEL = 32;
        public const byte MAX_STRING_LENGTH = 255;

        public byte[] PrepareRequest(IEC61850CommJob job, uint invokeID) {
            if (job == null) return null;
            if (!(job.Station is IEC61850Station)) return null;
            if (job.ReadRequest())
                return BuildReadRequest(job, invokeID);
            return BuildWriteRequest(job, invokeID);
        }

        public byte[] BuildWriteRequest(IEC61850CommJob job, uint invokeID) {
            byte[] res = null;
            if ((job.MMSDataType == MMSDataTypes.Structure) && (res == null)) return null;
            if ((job.MMSDataType == MMSDataTypes.Structure) || (res == null)) {
                res = BuildMMSWriteRequest(job, invokeID);
            }
            if (res == null) return null;
            // RequestType is set only once a request has actually been built.
            job.RequestType = RequestTypes.WriteValue;
            byte[] mmsData = AddSessionDataHeader(AddPresentationUserData(res));
            // The COTP header wraps the MMS data first, and the ISO header goes outermost.
            return AddISOHeader(AddCOTPHeader(mmsData));
        }

        public byte[] BuildMMSWriteRequest(IEC61850CommJob job, uint invokeID) {
            int dataLen = job.CalculateWriteDataMMSLength();
            if (dataLen == -1)
                return null;
            // A zero-length value is accepted only for string types, which lets an empty string be
            // written. A length of -1 means the job cannot be encoded.
            if ((dataLen == 0) && !IEC61850DynTagSettings.IsMMSDataStringType(job.MMSDataType))
                return null;
            byte[] request;
            uint length;
            uint index = 0;
            // Sizes are computed inside out, each wrapper being its content plus its length octets
            // plus one tag byte. Here the data element gets its own tag, so with dataLen 3 and a
            // one-octet length, tmpDatLen is 3 + 1 + 1 = 5.
            uint tmpDatLen = (uint)(dataLen + 1) + GetBerLengthOctetCount((uint)dataLen);
            uint dataListLen = tmpDatLen + 1 + GetBerLengthOctetCount(tmpDatLen);
            uint datItmIdLen = (uint)job.MMSDataItemId.Length;
            // Both names are VisibleStrings inside the domain-specific element. With a 5-character
            // device name, a 10-character item id and one-octet lengths, objNameLen is (10 + 1 +
            // 1) + (5 + 1 + 1) = 19.
            uint objNameLen = datItmIdLen + GetBerLengthOctetCount(datItmIdLen) + 1;
            uint domLen = (uint)job.LogicalDeviceName.Length;
            objNameLen += domLen + GetBerLengthOctetCount(domLen) + 1;
            uint nameLen = objNameLen + GetBerLengthOctetCount(objNameLen) + 1;
            uint varSpecLen = nameLen + GetBerLengthOctetCount(nameLen) + 1;
            uint varListLen = varSpecLen + GetBerLengthOctetCount(varSpecLen) + 1;
            uint writeReqLen = varListLen + GetBerLengthOctetCount(varListLen) + 1 + dataListLen;
            byte[] invIdBytes;
            uint invIdLen;
            int i;

            // The invoke id is encoded as a signed INTEGER, so values above int.MaxValue are
            // reinterpreted as negative.
            invIdBytes = AsnEncoderLong((int)invokeID);
            invIdLen = (uint)invIdBytes.Length;
            length = writeReqLen + GetBerLengthOctetCount(writeReqLen) + 1;
            length += invIdLen + GetBerLengthOctetCount(invIdLen) + 1;
            // The buffer is sized exactly from the computed lengths, so every tag and length
            // written below must match those sums or the index will run past the end.
            request = new byte[1 + length + GetBerLengthOctetCount(length)];
            index = 0;
            request[index++] = 0xa0; // Confirmed request
            WriteBerLength(ref request, ref index, length);
            request[index++] = 0x02; // Type (INTEGER)
            WriteBerLength(ref request, ref index, invIdLen);
            Array.Copy(invIdBytes, 0, request, index, invIdLen);
            index += invIdLen;
            request[index++] = 0xa5; // Write request
            WriteBerLength(ref request, ref index, writeReqLen);
            request[index++] = 0xa0; // List of variables
            WriteBerLength(ref request, ref index, varListLen);
            request[index++] = 0x30; // Type
            WriteBerLength(ref request, ref index, varSpecLen);
            request[index++] = 0xa0; // Variable name
            WriteBerLength(ref request, ref index, nameLen);
            request[index++] = 0xa1; // Domain specific
            WriteBerLength(ref request, ref index, objNameLen);
            request[index++] = 0x1a; // VisibleString
            WriteBerLength(ref request, ref index, domLen); // Length
            for (i = 0; i < (int)domLen; i++)
                request[index++] = (byte)job.LogicalDeviceName[i];
            request[index++] = 0x1a; // VisibleString
            WriteBerLength(ref request, ref index, datItmIdLen); // Length
            for (i = 0; i < (int)datItmIdLen; i++)
                request[index++] = (byte)job.MMSDataItemId[i];
            request[index++] = 0xa0; // List of data
            WriteBerLength(ref request, ref index, tmpDatLen);
            // If the value cannot be written, the partially filled buffer is discarded.
            if (AddWriteData(ref request, ref index, job, (uint)dataLen) == false) {
                return null;
            }
            return request;
        }
    }

}
