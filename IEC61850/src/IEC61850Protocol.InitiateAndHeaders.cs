/*
 * Builds the bytes of an MMS Initiate request and wraps payloads in COTP and TPKT headers, with
 * helpers for minimal integer encoding, BER length encoding and parsing space-separated hex text.
 * BuildMMSInitiateRequest calls BuildMMSInitiatePDU, which appends BuildMMSInitiateDetails after a
 * fixed prefix ending in tag 0xA4. At each level the content gets a BerEncoderLength prefix, and
 * the outer level also gets tag 0xA8. AddCOTPHeader prepends a three-byte data header, and
 * AddISOHeader prepends a four-byte header whose length field includes itself. These methods write
 * no fields, and each returns a newly allocated array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IEC61850
{
    /// <summary>
    /// Class to create IEC61850 Initiate request
    /// </summary>
    public partial class IEC61850Protocol
    {
        /// <summary>
        /// Returns the unsigned representation of int
        /// </summary>
        /// <param name="uintValue">Integer Value to Convert to equivalent ASN.1 encoding</param>
        /// <returns>Byte Array of numeric length</returns>
        public byte[] AsnEncoderUnsigned(uint uintValue)
        {
            // On little-endian hosts BitConverter puts the least significant byte first, so index
            // 3 holds the top byte and the loops below read backwards to emit big-endian order.
            byte[] uintBytes = BitConverter.GetBytes(uintValue);
            int currentByte;
            // Walks down to the highest non-zero byte; it stops at index 0 even for zero, so at
            // least one byte is always returned.
            for (currentByte = 3; currentByte > 0; currentByte--)
            {
                if (uintBytes[currentByte] != 0)
                {
                    break;
                }
            }
            // Example: 0x0001FDE8 gives E8 FD 01 00, the scan stops at index 2, and the result is
            // 01 FD E8. No sign byte is added, so 0x80 yields just 80 and zero yields 00.
            byte[] retByte = new byte[currentByte + 1];
            int ji;
            for (ji = 0; currentByte >= 0; ji++)
            {
                retByte[ji] = uintBytes[currentByte];
                currentByte--;
            }
            return retByte;
        }

        /// <summary>
        /// Returns the shortest byte representation of input uint
        /// </summary>
        /// <param name="b">input 4 byte integer</param>
        /// <returns></returns>
        private byte[] UnsignedToMinimalBytes(uint b)
        {
            // Lays the value out big-endian in slots 1 to 4 behind a zero byte, so a value with
            // its top bit set still counts as positive two's complement.
            byte[] resultArr = new byte[5];
            resultArr[0] = 0;
            ushort tmp;
            tmp = (ushort)(b >> 16);
            resultArr[1] = (byte)(tmp >> 8);
            resultArr[2] = (byte)tmp;
            tmp = (ushort)b;
            resultArr[3] = (byte)(tmp >> 8);
            resultArr[4] = (byte)tmp;
            // Example: 0x80 gives 00 00 00 00 80, which counts as 2 significant bytes, and the
            // shift below returns 00 80; 0x7F returns 7F and 0 returns 00.
            uint len = CountSignificantBytes(resultArr);
            if (len < 5)
            {
                uint ptr;
                ptr = 5 - len;
                // Moves the last len bytes to the front in place; copying forward works because
                // every source index lies ahead of its target.
                for (uint jj = 0; jj < len; jj++)
                {
                    resultArr[jj] = resultArr[jj + ptr];
                }
            }
            byte[] returnArr = new byte[len];
            Array.Copy(resultArr, 0, returnArr, 0, len);
            return returnArr;
        }

        /// <summary>
        /// Gives the same count UnsignedToMinimalBytes uses for its result length without building
        /// the trimmed array; 0xFFFFFFFF counts as 5 because its leading zero must stay.
        /// </summary>
        private uint CountUnsignedSignificantBytes(uint b)
        {
            byte[] resultArr = new byte[5];
            resultArr[0] = 0;
            ushort tmp;
            tmp = (ushort)(b >> 16);
            resultArr[1] = (byte)(tmp >> 8);
            resultArr[2] = (byte)tmp;
            tmp = (ushort)b;
            resultArr[3] = (byte)(tmp >> 8);
            resultArr[4] = (byte)tmp;
            return CountSignificantBytes(resultArr);
        }

        /// <summary>
        /// Counts the bytes of a big-endian two's complement number after dropping redundant
        /// leading sign bytes. A 00 may go only when the next byte's top bit is clear, and an FF
        /// only when the next byte's top bit is set.
        /// </summary>
        private uint CountSignificantBytes(byte[] bytes)
        {
            int size;
            int jj;
            // Null or empty input counts as 0; other input counts at least 1 because the scan
            // stops before the last byte.
            if (bytes == null || bytes.Count() < 1)
            {
                return 0;
            }
            size = bytes.Count();
            for (jj = 0; jj < (size - 1); jj++)
            {
                if (bytes[jj] == 0)
                {
                    if ((bytes[jj + 1] & 0x80) != 0)
                    {
                        return (uint)(size - jj);
                    }
                }
                else if ((bytes[jj] != 0xFF) || ((bytes[jj + 1] & 0x80) == 0))
                {
                    return (uint)(size - jj);
                }
            }
            return (uint)(size - jj);
        }

        /// <summary>
        /// Matches the octet count BerEncoderLength produces: one octet for the short form below
        /// 128, otherwise a prefix octet plus one or two length octets.
        /// </summary>
        private uint GetBerLengthOctetCount(uint b)
        {
            if (b < 128)
            {
                return 1;
            }
            else if (b < 256)
            {
                return 2;
            }
            else
            {
                return 3;
            }
        }
        /// <summary>
        /// Builds MMS Intiate Request
        /// </summary>
        /// <returns></returns>
        public byte[] BuildMMSInitiateRequest()
        {
            // The PDU becomes tag 0xA8, length, content; the fixed 38-byte PDU gives A8 26
            // followed by 38 bytes, 40 in all.
            var initiateRequest = BuildMMSInitiatePDU();
            var lengthOctets = BerEncoderLength(initiateRequest.Count());
            var requestBuffer = new byte[1 + initiateRequest.Count() + lengthOctets.Count()];
            requestBuffer[0] = 0xA8;
            Array.Copy(lengthOctets, 0, requestBuffer, 1, lengthOctets.Count());
            Array.Copy(initiateRequest, 0, requestBuffer, 1 + lengthOctets.Count(), initiateRequest.Count());
            return requestBuffer;
        }

        public byte[] BuildMMSInitiatePDU()
        {
            // The first 15 bytes are four complete tag-length-value elements plus tag 0xA4, whose
            // length and content are appended below; the literal 15 used in the copies must match
            // this array's size.
            byte[] packageBytes = {
                0x80, 0x03,      // localDetailCalling
                0x00, 0xFD, 0xE8,
                0x81, 0x01, 0x05,   // proposedMaxServOutstandingCalling
                0x82, 0x01, 0x05,   // proposedMaxServOutstandingCalled
                0x83, 0x01, 0x0A,         // proposedDataStructureNestingLevel
                0xA4            // mms-init-req-details
            };
            var mmsInitiateDetails = BuildMMSInitiateDetails();
            var mmsInitiateDetailsLength = BerEncoderLength(mmsInitiateDetails.Count());
            // With the 22-byte details the length is the single byte 0x16, so the PDU is 15 + 1 +
            // 22 = 38 bytes.
            var mmsInitiateData = new byte[15 + mmsInitiateDetailsLength.Count() + mmsInitiateDetails.Count()];
            Array.Copy(packageBytes, 0, mmsInitiateData, 0, 15);
            Array.Copy(mmsInitiateDetailsLength, 0, mmsInitiateData, 15, mmsInitiateDetailsLength.Count());
            Array.Copy(mmsInitiateDetails, 0, mmsInitiateData, 15 + mmsInitiateDetailsLength.Count(), mmsInitiateDetails.Count());
            return mmsInitiateData;
        }

        /// <summary>
        /// Encodes a BER definite length: the short form below 128, then 0x81 plus one byte up to
        /// 255, otherwise 0x82 plus two big-endian bytes. For example, 300 becomes 82 01 2C.
        /// </summary>
        public byte[] BerEncoderLength(int length)
        {
            uint lenSize;
            if (length < 128)
            {
                lenSize = 1;
            }
            else
            {
                if (length < 256)
                {
                    lenSize = 2;
                }
                else
                {
                    lenSize = 3;
                }
            }
            byte[] len = new byte[lenSize];
            if (lenSize == 1)
            {
                len[0] = (byte)length;
            }
            else
            {
                if (lenSize == 2)
                {
                    len[0] = 0x81;
                    len[1] = (byte)length;
                }
                else
                {
                    len[0] = 0x82;
                    len[1] = (byte)(length / 256);
                    len[2] = (byte)(length % 256);
                }
            }
            return len;
        }

        /// <summary>
        /// Returns MMS Initiate Details
        /// </summary>
        /// <returns></returns>
        public byte[] BuildMMSInitiateDetails()
        {
            uint b = 0;
            // Each element is a tag, one length octet and its content: 0x80 with 1 octet, 0x81
            // with 3 and 0x82 with 12, giving 3 + 5 + 14 = 22 bytes. The writes fill the array
            // exactly, so an added element needs a larger array.
            var initiateDetails = new byte[22];
            initiateDetails[b++] = 0x80;        // proposedVersionNumber
            initiateDetails[b++] = 0x01;
            initiateDetails[b++] = 0x01;
            initiateDetails[b++] = 0x81;        // proposedParameterCBB
            initiateDetails[b++] = 0x03;        //    3
            initiateDetails[b++] = 0x05;        //    5
            initiateDetails[b++] = 0xF1;
            initiateDetails[b++] = 0x00;
            initiateDetails[b++] = 0x82;        // servicesSupportedCalling
            initiateDetails[b++] = 0x0C;        //    12
            initiateDetails[b++] = 0x03;
            initiateDetails[b++] = 0x2E;
            initiateDetails[b++] = 0x08;
            initiateDetails[b++] = 0x00;
            initiateDetails[b++] = 0x00;
            initiateDetails[b++] = 0x00;
            initiateDetails[b++] = 0x00;
            initiateDetails[b++] = 0x00;
            initiateDetails[b++] = 0x00;
            initiateDetails[b++] = 0x00;
            initiateDetails[b++] = 0x00;
            initiateDetails[b++] = 0x00;
            return initiateDetails;
        }

        public byte[] AddISOHeader(byte[] requestBuffer)
        {
            int reqBuflen;
            byte[] reqBuf;
            int byteBuilderIndex;
            ushort tempPackLength;	/* length of the packet including the TPKT header fields*/
            // A null buffer is treated as empty and yields a bare four-byte header.
            reqBuflen = requestBuffer != null ? requestBuffer.Count() : 0;
            byteBuilderIndex = 0;
            reqBuf = new byte[4 + reqBuflen];
            /*TPKT Heading Byte */

            reqBuf[byteBuilderIndex++] = 3;
            /* Recerved == 0 ALways*/
            reqBuf[byteBuilderIndex++] = 0;
            // The big-endian length field counts the four header bytes plus the payload, so a
            // 40-byte payload gives 00 2C.
            tempPackLength = (ushort)reqBuflen;
            tempPackLength += 4;
            //insert length of the packet  
            reqBuf[byteBuilderIndex++] = (byte)(tempPackLength >> 8);
            reqBuf[byteBuilderIndex++] = (byte)(tempPackLength);
            if (requestBuffer != null && requestBuffer.Count() > 0)
            {
                Array.Copy(requestBuffer, 0, reqBuf, byteBuilderIndex, requestBuffer.Count());
            }
            return reqBuf;
        }

        /// <summary>
        /// Method will add COTP Header to the packet and return it
        /// </summary>
        /// <param name="requestBuffer">Byte array upon which COTP Header will be prepended to the buffer</param>
        /// <returns>Byte Array of length REQBUFLEN + 3 consisting of proper COTP Header</returns>
        public byte[] AddCOTPHeader(byte[] requestBuffer)
        {
            int reqBufLen;
            int byteBuilderIndex;
            byte[] reqBuf;
            // As in AddISOHeader, a null or empty buffer yields only the header, here three bytes.
            reqBufLen = requestBuffer != null ? requestBuffer.Length : 0;
            byteBuilderIndex = 0;
            reqBuf = new byte[3 + reqBufLen];

            // COTP Heading Byte 
            reqBuf[byteBuilderIndex++] = 2;

            // PDU type "dt" - Data 
            reqBuf[byteBuilderIndex++] = 0xf0;

            // 0x80 sets the end-of-transmission bit with data unit number 0, so the payload
            // travels as one complete unit; the leading 2 counts the two header bytes after it.
            reqBuf[byteBuilderIndex++] = 0x80;
            //Set the data into the PDU
            if (reqBufLen > 0)
            {
                Array.Copy(requestBuffer, 0, reqBuf, byteBuilderIndex, reqBufLen);
            }
            return reqBuf;
        }

        /// <summary>
        /// Internal function to convert hex string into byte array
        /// </summary>
        /// <param name="inputString">input string to convert to bytes</param>
        /// <returns>byte array created by conversion of given input string </returns>
        private byte[] ParseHexBytes(string inputString)
        {
            string selectorString = string.Empty;
            string[] hexStringArray;
            byte counter;
            string hexString;
            List<byte> outByte;
            int strArrayIndex;
            // Parsing runs only when CheckSelectorString, given a limit of 100, accepts the text;
            // otherwise the result is null.
            if (CheckSelectorString(inputString, ref selectorString, 100))
            {
                // The split is on spaces only, so tabs or other separators stay inside a token and
                // make it fail the two-character test.
                hexStringArray = inputString.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (hexStringArray != null && hexStringArray.Count() >= 1)
                {
                    counter = 0;
                    outByte = new List<byte>();
                    strArrayIndex = 0;
                    while (strArrayIndex < hexStringArray.Count())
                    {
                        hexString = hexStringArray[strArrayIndex];
                        // Tokens that are not exactly two characters or not both hex digits are
                        // skipped rather than failing the parse; for example, the token "1" in "0A
                        // 1 FF" is dropped.
                        if (!string.IsNullOrWhiteSpace(hexString) && hexString.Length == 2)
                        {
                            if (IsHexadecimalDigit(hexString[0]) && IsHexadecimalDigit(hexString[1]))
                            {
                                try
                                {
                                    outByte.Add(Convert.ToByte(hexString, 16));
                                    counter++;
                                }
                                catch
                                {
                                    // A conversion error discards the bytes already collected and
                                    // returns null.
                                    return null;
                                }
                                // Once MAX_SELECTOR_BYTE_SIZE bytes are accepted, any remaining
                                // tokens are ignored rather than rejected.
                                if (counter >= MAX_SELECTOR_BYTE_SIZE)
                                {
                                    break;
                                }
                            }
                        }
                        strArrayIndex++;
                    }
                    // When no token yields a byte, the result is null, never an empty array.
                    if (outByte.Count >= 1)
                    {
                        return outByte.ToArray();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            return null;
        }
    }
}
