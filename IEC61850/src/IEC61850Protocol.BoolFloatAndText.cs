using System;
using System.Collections.Generic;
using System.Text;

namespace IEC61850
{
    public partial class IEC61850Protocol
    {
        #region Methods

        /// <summary>
        /// Method extracts a boolean value of the read multiple response and calls the appropriate Set function to store the data.
        /// </summary>
        /// <param name="bufferLength">bufferLength tells how many bytes are in the data buffer</param>
        /// <param name="dataBuffer">dataBuffer is the byte buffer which is parsed to get the values</param>
        /// <param name="ijob">ijob will be updated with a job result</param>
        /// <param name="positionIndex">positionIndex is a buffer position. The value should point to the length of the value to be read from the buffer.</param>
        /// <param name="tagIndex">tagIndex is updated whenever there is a new value is stored. 
        /// It is used to ensure that the stored value/quality/timestamp goes to correct position in ijob buffer.</param>
        /// <param name="positionList"> positionList is a collection of ijob positions that have to be updated when values are stored.</param>
        /// <returns>a null or data buffer</returns>
        private byte[] DecodeBooleanTag(UInt32 bufferLength, byte[] dataBuffer, ref IEC61850CommJob ijob,
            ref UInt32 positionIndex, ref UInt32 tagIndex, ref List<DriverCodeBase.Tag> positionList)
        {
            byte[] data = null;
            UInt32 length = 0U;
            UInt32 lengthOfLength;
            UInt32 newLength;

            // At least a length octet and one content octet must remain before decoding.
            if ((bufferLength - positionIndex) < 2U)
            {
                return (data);
            }

            // The BER length of a boolean must be exactly 1. Any other length leaves positionIndex
            // unchanged and stores nothing.
            newLength = BerDecodeLength(dataBuffer, positionIndex, bufferLength - positionIndex, out lengthOfLength);
            if (newLength == 1U)
            {
                // positionIndex is moved past the length octets before the bounds check. If the
                // value byte is then missing, the method returns null with positionIndex already
                // advanced.
                positionIndex += lengthOfLength;
                if (bufferLength >= (positionIndex + newLength))
                {
                    length = 1U;
                }
            }

            if (length <= 0U)
            {
                return (data);
            }

            data = new byte[length];
            Array.Copy(dataBuffer, (int)positionIndex, data, 0, (int)length);
            positionIndex += length;

            ijob.SetJobTagData(data, (int)tagIndex, MMSDataTypes.Boolean, ref positionList);
            tagIndex = tagIndex + 1;

            return (data);
        }

        /// <summary>
        /// Method extracts floating point values from a read multiple response. Method calls the correct Set function to store the data.
        /// </summary>
        /// <param name="bufferLength">bufferLength tells how many bytes are contained in the whole buffer</param>
        /// <param name="dataBuffer">dataBuffer is the byte buffer containing the data to be extracted</param>
        /// <param name="ijob">ijob will be updated when new value is acquired</param>
        /// <param name="positionIndex">positionIndex is the position in the data buffer that should be parsed</param>
        /// <param name="tagIndex">tagIndex is a corresponding position in ijob buffers for the data values, quality and timestamps</param>
        /// <param name="positionList">positionList is a collection that should be updated when new values are acquired</param>
        /// <returns>a null or data buffer</returns>
        private byte[] DecodeFloatTag(UInt32 bufferLength, byte[] dataBuffer, ref IEC61850CommJob ijob,
            ref UInt32 positionIndex, ref UInt32 tagIndex, ref List<DriverCodeBase.Tag> positionList)
        {
            byte[] data = null;
            UInt32 length = 0;
            MMSDataTypes tagType = MMSDataTypes.FloatingPoint32Bits;
            UInt32 lengthOfLength;

            if ((bufferLength - positionIndex) < 2U)
            {
                return (data);
            }

            // Extract tag bytes length from buffer.
            UInt32 dataLength = BerDecodeLength(dataBuffer, positionIndex, bufferLength - positionIndex, out lengthOfLength);

            // A length of 5 is one exponent width byte followed by a 4-byte single-precision
            // value. A length of 9 is the same byte followed by an 8-byte double.
            if (dataLength == 5U)
            {
                positionIndex += lengthOfLength;
                if (bufferLength >= (positionIndex + dataLength))
                {
                    // Skip the exponent width byte
                    positionIndex++;
                    length = 4U;
                }
            }
            else if (dataLength == 9U)
            {
                positionIndex += lengthOfLength;
                if (bufferLength >= (positionIndex + dataLength))
                {
                    // Skip the exponent width byte
                    positionIndex++;
                    length = 8U;
                }
            }

            // Any other length, or too few bytes left, returns null without moving positionIndex
            // past the length octets.
            if (length <= 0U)
            {
                return (null);
            }

            data = new byte[length];

            // Extract data bytes
            Array.Copy(dataBuffer, (int)positionIndex, data, 0, (int)length);

            if (length == 8U)
            {
                tagType = MMSDataTypes.FloatingPoint64Bits;
            }
            else
            {
                if (length != 4U)
                {
                    return (null);
                }

                tagType = MMSDataTypes.FloatingPoint32Bits;
            }

            // The bytes are reversed after the copy and before storing. positionIndex must be
            // advanced only after the copy, because the copy reads from the current position.
            data = ReverseBytes(data);
            positionIndex += length;

            // tagIndex is incremented only after a value has been stored, so a failed decode
            // leaves the next value aimed at the same ijob slot.
            ijob.SetJobTagData(data, (int)tagIndex, tagType, ref positionList);
            tagIndex = tagIndex + 1;

            return (data);
        }

        /// <summary>
        /// Method converts a bit string to ASCII characters '1' and '0', the most significant bit of each byte first.
        /// </summary>
        /// <param name="bufferLength">bufferLength tells how many bytes the bit string contains</param>
        /// <param name="bufferValue">bufferValue is the byte buffer which contains the bits</param>
        /// <param name="unusedBits">unusedBits tells how many bits at the end of the last byte are not used</param>
        /// <returns>a buffer of eight bytes per input byte containing the bit characters</returns>
        private byte[] ConvertBitStringToAscii(UInt32 bufferLength, byte[] bufferValue, UInt32 unusedBits)
        {
            // The output is sized for eight characters per input byte whether or not bits are
            // unused. Positions for unused bits are left as 0 bytes, not '0' characters.
            byte[] data = new byte[(int)bufferLength * 8];
            UInt32 dataIndex;
            UInt32 byteIndex;
            int lowestBit;
            int bitIndex;

            // If bufferLength is zero, the result is an empty array.
            if (bufferLength <= 0U)
            {
                return (data);
            }

            dataIndex = 0U;
            lowestBit = 0;
            for (byteIndex = 0U; byteIndex < bufferLength; byteIndex++)
            {
                // Leave out the unused bits of the last byte
                if ((byteIndex == bufferLength - 1U) && (unusedBits < 8U))
                {
                    lowestBit = (int)unusedBits;
                }

                // dataIndex counts the characters written so far, so dataIndex / 8 is the source
                // byte only while every earlier byte gave all eight bits. That holds because only
                // the last byte is shortened. With 2 bytes and unusedBits 3, the output has 13
                // characters and the last 3 positions of the 16-byte array stay 0.
                for (bitIndex = 7; bitIndex >= lowestBit; bitIndex--)
                {
                    if (TestBit(bufferValue[dataIndex / 8U], bitIndex))
                    {
                        data[dataIndex++] = 0x31; // char 1
                    }
                    else
                    {
                        data[dataIndex++] = 0x30; // char 0
                    }
                }
            }

            return (data);
        }

        /// <summary>
        /// Reads one bit value from a byte and returns true if it is 1 or false if it is 0
        /// </summary>
        /// <param name="byteToBeTested">Byte value</param>
        /// <param name="bitIndex">bitIndex tells the index for the bit which should be read from the input byte array.</param>
        /// <returns>true/false value depending on the state of the tested bit</returns>
        public static bool TestBit(byte byteToBeTested, int bitIndex)
        {
            bool test = false;
            // Bit 0 is the least significant bit and bit 7 the most significant. Any index outside
            // 0 to 7 returns false.
            switch (bitIndex)
            {
                case 0:
                    if ((byteToBeTested & 1) > 0)
                    {
                        test = true;
                    }
                    break;
                case 1:
                    if ((byteToBeTested & 2) > 0)
                    {
                        test = true;
                    }
                    break;
                case 2:
                    if ((byteToBeTested & 4) > 0)
                    {
                        test = true;
                    }
                    break;
                case 3:
                    if ((byteToBeTested & 8) > 0)
                    {
                        test = true;
                    }
                    break;
                case 4:
                    if ((byteToBeTested & 16) > 0)
                    {
                        test = true;
                    }
                    break;
                case 5:
                    if ((byteToBeTested & 32) > 0)
                    {
                        test = true;
                    }
                    break;
                case 6:
                    if ((byteToBeTested & 64) > 0)
                    {
                        test = true;
                    }
                    break;
                case 7:
                    if ((byteToBeTested & 128) > 0)
                    {
                        test = true;
                    }
                    break;
                default:
                    break;
            }

            return (test);
        }

        /// <summary>
        /// Converts a binary time value to a timestamp text and returns it in a byte array.
        /// </summary>
        /// <param name="timestampBufferLength">timestampBufferLength should be length of the timestampValue</param>
        /// <param name="timestampValue">timestampValue is a byte buffer containing the time data</param>
        /// <returns>an array containing the timestamp text as ASCII bytes (or an empty array if the conversion is not possible)</returns>
        private byte[] BinaryTimeToAsciiBytes(UInt32 timestampBufferLength, byte[] timestampValue)
        {
            byte[] array = new byte[0];

            if (timestampBufferLength <= 0U)
            {
                return array;
            }

            // A day or second count that puts the date outside the DateTime range throws. It is
            // caught here, and an empty array is returned.
            try
            {
                DateTime dateTime = ConvertBinaryTimeToDateTime(timestampBufferLength, timestampValue);
                // DateTime.ToString follows the current culture. The milliseconds are appended
                // after a comma without zero padding, so 5 ms shows as ",5".
                string sourceTimestampStr = string.Format("{0},{1}", dateTime.ToString(), dateTime.Millisecond);
                array = Encoding.ASCII.GetBytes(sourceTimestampStr);
            }
            catch
            {
                array = new byte[0];
            }

            return array;
        }

        /// <summary>
        /// Converts UtcTime byte array to a timestamp text and returns it in a byte array.
        /// </summary>
        /// <param name="bufferLength">bufferLength is the number of bytes the timestampValue array has</param>
        /// <param name="timestampValue">timestampValue is an input field for an array of bytes</param>
        /// <returns>an array containing the timestamp text as ASCII bytes (or an empty array if the conversion is not possible)</returns>
        private byte[] UtcTimeToAsciiBytes(UInt32 bufferLength, byte[] timestampValue)
        {
            byte[] obj = new byte[0];

            // An empty buffer returns an empty array before conversion.
            if (bufferLength <= 0U)
            {
                return obj;
            }

            // A failed conversion falls back to the empty array set above.
            try
            {
                DateTime dt = ConvertUtcTimeToDateTime(bufferLength, timestampValue);

                string sourceTimestampStr = string.Format("{0},{1}", dt.ToString(), dt.Millisecond);

                obj = Encoding.ASCII.GetBytes(sourceTimestampStr);
            }
            catch (System.Exception)
            {
                return obj;
            }

            return obj;
        }

        /// <summary>
        /// Converts binary time to DateTime-object.
        /// 
        /// The first (up to) four bytes contain milliseconds since midnight.
        /// The following bytes contain days since 00:00:00 January 1, 1984.
        /// </summary>
        /// <param name="dataBufferLength">dataBufferLength tells how many bytes are used to convert the time.</param>
        /// <param name="dataBuffer">dataBuffer is array of bytes representing the timestamp.</param>
        /// <returns>a DateTime calculated from dataBuffer array + 1984-1-1:00:00:00</returns>
        public DateTime ConvertBinaryTimeToDateTime(UInt32 dataBufferLength, byte[] dataBuffer)
        {
            UInt32 milliseconds;            // Milliseconds since midnight.
            UInt32 days;                    // Days since 1984-1-1.
            UInt32 bytesLimit;

            DateTime dt;

            bytesLimit = 4U;
            if (bytesLimit >= dataBufferLength)
            {
                bytesLimit = dataBufferLength;
            }

            milliseconds = 0;
            for (UInt32 i = 1; i <= bytesLimit; i++)
            {
                // Bytes are read big-endian. For example, 00 00 03 E8 gives 1000 ms. With fewer
                // than four bytes, the shifts shrink so the first byte is still the most
                // significant.
                milliseconds += (UInt32)dataBuffer[i - 1] << (int)((bytesLimit - i) * 8U);
            }

            // A buffer of four bytes or fewer holds no days, so the date stays at 1984-01-01.
            if (dataBufferLength <= 4U)
            {
                bytesLimit = 0U;
            }
            else
            {
                bytesLimit = dataBufferLength - 4U;
            }

            days = 0;
            for (UInt32 i = 1; i <= bytesLimit; i++)
            {
                // Day bytes start at offset 4 and are also big-endian. For example, 00 01 after
                // the millisecond bytes gives 1984-01-02.
                days += (UInt32)dataBuffer[4U + i - 1U] << (int)((bytesLimit - i) * 8U);
            }

            // Time starts at 00:00:00 January 1, 1984
            dt = new DateTime(1984, 1, 1);
            dt = dt.AddDays(days);

            return dt.AddMilliseconds(milliseconds);
        }

        /// <summary>
        /// Converts UtcTime to DateTime-object.
        /// 
        /// The first (up to) four bytes contain seconds since 00:00:00 January 1, 1970.
        /// They are followed by the fraction of second (fraction / 2^24); the last byte is not used.
        /// </summary>
        /// <param name="timestampBufferLength">timestampBufferLength tells how many bytes are used to convert the time.</param>
        /// <param name="timestampValue">timestampValue is array of bytes representing the timestamp.</param>
        /// <returns>a DateTime calculated from timestampValue array + 1970-1-1:00:00:00</returns>
        private DateTime ConvertUtcTimeToDateTime(UInt32 timestampBufferLength, byte[] timestampValue)
        {
            UInt32 secs;
            UInt32 frac_secs;
            UInt32 fracBytesLimit;
            UInt32 timeBytesLimit;
            ulong timePart;
            DateTime dt;

            timeBytesLimit = 4U;
            if (timeBytesLimit >= timestampBufferLength)
            {
                // With a buffer of 4 bytes or fewer, its last byte is left out of the seconds. For
                // example, 3 bytes read as 2 bytes of seconds.
                timeBytesLimit = timestampBufferLength - 1U;
            }

            secs = 0U;
            for (UInt32 i = 1U; i <= timeBytesLimit; i++)
            {
                secs += (UInt32)timestampValue[i - 1] << (int)((timeBytesLimit - i) * 8U);
            }

            if (timestampBufferLength <= 5U)
            {
                fracBytesLimit = 0U;
            }
            else
            {
                // With an 8-byte value, bytes 4 to 6 are the fraction and byte 7 is ignored. A
                // buffer of 5 bytes or fewer has no fraction.
                fracBytesLimit = timestampBufferLength - 5U;
            }

            frac_secs = 0U;
            for (UInt32 i = 1U; i <= fracBytesLimit; i++)
            {
                frac_secs += (UInt32)timestampValue[4U + i - 1U] << (int)((fracBytesLimit - i) * 8U);
            }

            // Calculate fraction of second in ms
            timePart = (UInt64)((frac_secs) * 1000.0 / ((double)(1 << 24)) + 0.5);

            // Time starts at 00:00:00 January 1, 1970.
            dt = new DateTime(1970, 1, 1);
            dt = dt.AddSeconds(secs);

            return (dt.AddMilliseconds(timePart));
        }

        /// <summary>
        /// Converts the input bytes to a hex string and returns the ASCII bytes of it.
        /// </summary>
        /// <param name="bufferLength">Length of the input parameter byte array</param>
        /// <param name="bufferValue">Input parameter array of bytes</param>
        /// <returns>a byte array which contains the input bytes as ASCII hex chars</returns>
        private byte[] BytesToHexAscii(UInt32 bufferLength, byte[] bufferValue)
        {
            string octetString;
            UInt32 bufferIndex;
            int charValue;

            octetString = string.Empty;
            for (bufferIndex = 0; bufferIndex < bufferLength; bufferIndex++)
            {
                charValue = bufferValue[bufferIndex];
                if (bufferIndex != 0)
                {
                    // Each byte is written as two uppercase hex digits.
                    octetString = octetString + string.Format("{0:X2}", charValue);
                }
                else
                {
                    octetString = octetString + string.Format("{0:X2}", charValue);
                }
            }
            return (System.Text.Encoding.ASCII.GetBytes(octetString));
        }

        /// <summary>
        /// Method checks if input parameter is a character in hexadecimal format. 0...9, A...F, a...f
        /// </summary>
        /// <param name="character">input parameter</param>
        /// <returns>true/false depending if the tested character was HEX-character</returns>
        public static bool IsHexadecimalDigit(char character)
        {
            // Only ASCII hex digits are accepted, in either case. Full-width or other Unicode
            // digits return false.
            switch (character)
            {
                case '0':
                case '1':
                case '2':
                case '3':
                case '4':
                case '5':
                case '6':
                case '7':
                case '8':
                case '9':
                case 'A':
                case 'B':
                case 'C':
                case 'D':
                case 'E':
                case 'F':
                case 'a':
                case 'b':
                case 'c':
                case 'd':
                case 'e':
                case 'f':
                {
                    return true;
                }
                default:
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Method checks if the input string is a correct selector (HexBytes) string.
        /// </summary>
        /// <param name="inSelector">inSelector is the input string which is tested</param>
        /// <param name="outSelector">If input string is a valid selector string it is returned without white space</param>
        /// <param name="selectorMaxLength">selectorMaxLength specifies the maximum number of hex characters allowed in the string.</param>
        /// <returns>true/false if input string was/wasn't valid.</returns>
        public static bool CheckSelectorString(string inSelector, ref string outSelector, uint selectorMaxLength)
        {
            int i;

            // Reset output.
            outSelector = string.Empty;
            // Null, empty or white-space-only input is rejected, and outSelector is left empty.
            if (string.IsNullOrWhiteSpace(inSelector) == true)
            {
                return (false);
            }

            // Check the Hex-bytes
            for (i = 0; i < inSelector.Length; i++)
            {
                // White space anywhere in the string is dropped, so "0A 1b" is accepted as "0A1b".
                // Letter case is kept as entered.
                if (Char.IsWhiteSpace(inSelector[i]))
                {
                    continue;
                }

                if (IsHexadecimalDigit(inSelector[i]) == false)
                {
                    outSelector = string.Empty;
                    return (false);
                }

                outSelector += inSelector[i];
            }

            // Do not accept empty strings
            if (outSelector.Length == 0)
            {
                outSelector = string.Empty;
                return (false);
            }

            // Do not accept lengths which cannot be a byte array
            if ((outSelector.Length % 2) > 0)
            {
                outSelector = string.Empty;
                return (false);
            }

            // Do not accept a too long string
            if (outSelector.Length > selectorMaxLength)
            {
                outSelector = string.Empty;
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// Method checks if the AP-title is in correct format.
        /// The method accepts numbers and comma symbols (,)
        /// </summary>
        /// <param name="apTitle">apTitle is the input parameter which is tested</param>
        /// <returns>true/false value of the result.</returns>
        public static bool CheckAPTitleString(string apTitle)
        {
            int i;

            // Accept if the string is empty.
            if (string.IsNullOrWhiteSpace(apTitle) == true)
            {
                return (true);
            }

            // Check that there are only numbers and commas
            for (i = 0; i < apTitle.Length; i++)
            {
                // char.IsDigit also accepts Unicode decimal digits outside 0 to 9. No rule is
                // applied to the placement of commas, so ",," passes.
                if ((char.IsDigit(apTitle[i]) == true) || (apTitle[i] == ','))
                {
                    continue;
                }
                return (false);
            }
            return (true);
        }
        #endregion
    }
}
