/*
 * Checks and builds the session and COTP layers of the ISO connection stack. The two
 * CheckSessionLayer overloads parse a session PDU at an offset in a reply buffer. Each returns how
 * many bytes it consumed, or 0 on any mismatch. One overload compares the PDU against an expected
 * type; the other reports the type it read. CheckCOTPHeader validates a three-byte data TPDU
 * header, while BuildCOTPConnectionRequest and BuildAssociateRequest produce outgoing messages,
 * the latter wrapping the MMS initiate request in association, presentation, session, COTP and ISO
 * layers in that order. BuildSessionConnectRequest stores the parsed called selector on the
 * station, and both session checks compare a reply's called selector parameter against that stored
 * array.
 */
using System;
using System.Linq;

namespace IEC61850
{
    public partial class IEC61850Protocol
    {
        /// <summary>
        /// Parses the session PDU that starts at totalCheckedBytes and covers bytesToBeChecked
        /// bytes. It returns the offset, relative to that start, where the caller should continue,
        /// or 0 on failure. For type 0x01 it returns 4. For type 0x0e it returns the offset of the
        /// session user data, or the full length if no user data parameter appears.
        /// </summary>
        public uint CheckSessionLayer(byte[] replyMessage, uint totalCheckedBytes, uint bytesToBeChecked, byte expectedPDUType, IEC61850Station station)
        {
            uint indexInMessage;
            uint indexInSelectorArray;
            byte parameterLen;
            byte lastByteChecked;
            bool userDataFound;

            indexInMessage = 0;

            // SPDU Type
            if (replyMessage[totalCheckedBytes + indexInMessage++] != expectedPDUType)
                return 0;

            // A lone type byte is rejected, so from here bytesToBeChecked is at least 2, and the
            // subtraction in the length check below cannot underflow.
            if (bytesToBeChecked <= indexInMessage)
                return 0;

            if (expectedPDUType == 0x01)
            {
                // Give Tokens followed by Data Transfer SPDU
                if (bytesToBeChecked <= indexInMessage + 2)
                    return 0;

                // With the type byte read, the check above demands at least 4 bytes. The next
                // three must be 0x00, 0x01, 0x00. Whatever follows them is left for the caller,
                // which continues at offset 4.
                if (replyMessage[totalCheckedBytes + indexInMessage++] != 0)
                    return 0;

                if (replyMessage[totalCheckedBytes + indexInMessage++] != 0x01)
                    return 0;

                if (replyMessage[totalCheckedBytes + indexInMessage++] != 0)
                    return 0;

                return indexInMessage;
            }

            // SPDU Type AC
            if (expectedPDUType != 0x0e)
                return 0;

            // The length byte must cover exactly the bytes after the type and length bytes. For
            // example, bytesToBeChecked = 20 needs a length byte of 18.
            if (replyMessage[totalCheckedBytes + indexInMessage++] != (bytesToBeChecked - 2u))
                return 0;

            if (bytesToBeChecked <= indexInMessage)
                return 0;

            userDataFound = false;

            // Each parameter is read as a tag byte, a length byte and that many value bytes, until
            // the declared bytes run out or user data is reached.
            while (bytesToBeChecked > indexInMessage)
            {
                // Set one iteration after the user data tag is read, so the returned offset points
                // at the first user data byte, just past the tag and its length byte.
                if (userDataFound)
                    return indexInMessage;

                lastByteChecked = replyMessage[totalCheckedBytes + indexInMessage++];

                switch (lastByteChecked)
                {
                    case 0x34: // Called Session Selector

                        if (bytesToBeChecked <= indexInMessage)
                            return 0;

                        parameterLen = replyMessage[totalCheckedBytes + indexInMessage++];

                        // The whole value must lie inside the checked bytes before any of it is
                        // compared or skipped.
                        if (bytesToBeChecked < indexInMessage + parameterLen)
                            return 0;

                        // With no stored selector, any reply that carries a called selector
                        // parameter fails.
                        if (station.SessionSelectorArray == null)
                            return 0;

                        indexInSelectorArray = 0;

                        // At most 50 selector bytes are compared, and never more than the stored
                        // selector holds; the rest of the reply's selector is skipped unchecked.
                        while ((indexInSelectorArray < parameterLen) && (indexInSelectorArray < MAX_SELECTOR_BYTE_SIZE) && (indexInSelectorArray < station.SessionSelectorArray.Length))
                        {
                            // A single differing byte rejects the whole reply.
                            if (station.SessionSelectorArray[indexInSelectorArray] != replyMessage[totalCheckedBytes + indexInMessage++])
                                return 0;

                            indexInSelectorArray++;
                        }

                        // Skips the selector bytes not compared so parsing resumes at the next
                        // parameter.
                        if (parameterLen > indexInSelectorArray)
                            indexInMessage += parameterLen - indexInSelectorArray;

                        break;

                    // Only the tag and length byte are consumed here; the user data itself is
                    // handed back to the caller through the returned offset.
                    case 0xc1: // Session User Data

                        if (bytesToBeChecked <= indexInMessage)
                            return 0;

                        // User data length
                        indexInMessage++;
                        userDataFound = true;
                        break;

                    default:
                        // If not recognized - Discard
                        if (bytesToBeChecked <= indexInMessage)
                            return 0;

                        // An unknown parameter is accepted as long as its declared length fits,
                        // and its value is skipped unread.
                        parameterLen = replyMessage[totalCheckedBytes + indexInMessage++];

                        if (bytesToBeChecked < indexInMessage + parameterLen)
                            return 0;

                        indexInMessage += parameterLen;
                        break;
                }
            }

            // Reached when the parameters end without user data, or when the user data tag and its
            // length byte are the last bytes; in both cases this equals bytesToBeChecked.
            return indexInMessage;
        }

        /// <summary>
        /// Same parsing as the overload above, except the first byte is not compared. It is
        /// returned through spduType, which is assigned before any check, so callers see it even
        /// when the method returns 0. The caller can then branch on 0x01 or 0x0e; any other type
        /// returns 0.
        /// </summary>
        public uint CheckSessionLayer(byte[] replyMessage, uint totalCheckedBytes, uint bytesToBeChecked, IEC61850Station station, out byte spduType)
        {
            uint indexInMessage;
            uint indexInSelectorArray;
            byte parameterLen;
            byte lastByteChecked;
            bool userDataFound;

            indexInMessage = 0;

            // SPDU Type
            spduType = replyMessage[totalCheckedBytes + indexInMessage++];

            if (bytesToBeChecked <= indexInMessage)
                return 0;

            if (spduType == 0x01)
            {
                // Give Tokens followed by Data Transfer SPDU
                if (bytesToBeChecked <= indexInMessage + 2)
                    return 0;

                if (replyMessage[totalCheckedBytes + indexInMessage++] != 0)
                    return 0;

                if (replyMessage[totalCheckedBytes + indexInMessage++] != 0x01)
                    return 0;

                if (replyMessage[totalCheckedBytes + indexInMessage++] != 0)
                    return 0;

                return indexInMessage;
            }

            // SPDU Type AC
            if (spduType != 0x0e)
                return 0;

            // Same rule as in the other overload: the length byte must equal bytesToBeChecked
            // minus 2.
            if (replyMessage[totalCheckedBytes + indexInMessage++] != (bytesToBeChecked - 2u))
                return 0;

            if (bytesToBeChecked <= indexInMessage)
                return 0;

            userDataFound = false;

            while (bytesToBeChecked > indexInMessage)
            {
                // Returns the offset of the first user data byte, set up by the 0xc1 case on the
                // previous iteration.
                if (userDataFound)
                    return indexInMessage;

                lastByteChecked = replyMessage[totalCheckedBytes + indexInMessage++];

                switch (lastByteChecked)
                {
                    case 0x34: // Called Session Selector

                        if (bytesToBeChecked <= indexInMessage)
                            return 0;

                        parameterLen = replyMessage[totalCheckedBytes + indexInMessage++];

                        if (bytesToBeChecked < indexInMessage + parameterLen)
                            return 0;

                        if (station.SessionSelectorArray == null)
                            return 0;

                        indexInSelectorArray = 0;

                        while ((indexInSelectorArray < parameterLen) && (indexInSelectorArray < MAX_SELECTOR_BYTE_SIZE) && (indexInSelectorArray < station.SessionSelectorArray.Length))
                        {
                            if (station.SessionSelectorArray[indexInSelectorArray] != replyMessage[totalCheckedBytes + indexInMessage++])
                                return 0;

                            indexInSelectorArray++;
                        }

                        // Selector bytes beyond the compared count are skipped, so parsing resumes
                        // at the next parameter.
                        if (parameterLen > indexInSelectorArray)
                            indexInMessage += parameterLen - indexInSelectorArray;

                        break;

                    case 0xc1: // Session User Data

                        if (bytesToBeChecked <= indexInMessage)
                            return 0;

                        // User data length
                        indexInMessage++;
                        userDataFound = true;
                        break;

                    default:
                        // If not recognized - Discard
                        if (bytesToBeChecked <= indexInMessage)
                            return 0;

                        parameterLen = replyMessage[totalCheckedBytes + indexInMessage++];

                        if (bytesToBeChecked < indexInMessage + parameterLen)
                            return 0;

                        indexInMessage += parameterLen;
                        break;
                }
            }

            return indexInMessage;
        }

        /// <summary>
        /// Accepts only a header whose length indicator is 2 and whose code byte is 0xf0. It then
        /// hands back the third byte unchanged and returns 3, the header size. On any failure it
        /// returns 0 and leaves cotpSegmentType at 0.
        /// </summary>
        public uint CheckCOTPHeader(byte[] replyMessage, uint totalCheckedBytes, uint bytesToBeChecked, out byte cotpSegmentType)
        {
            cotpSegmentType = 0;

            if (bytesToBeChecked < 3)
                return 0;

            if (replyMessage[totalCheckedBytes] != 2)
                return 0;

            if (replyMessage[totalCheckedBytes + 1] != 0xf0)
                return 0;

            cotpSegmentType = replyMessage[totalCheckedBytes + 2];

            return 3;
        }

        /// <summary>
        /// This method builds the COTP connection request TPDU
        /// </summary>
        /// <returns></returns>
        public byte[] BuildCOTPConnectionRequest(IEC61850Station station)
        {
            // Returns null if the transport selector does not parse or is empty. Otherwise the
            // parsed bytes are stored on the station before the message is built.
            byte[] tsapArray;
            byte[] messageBuffer;
            int indexInMessage = 0;
            int i;

            tsapArray = ParseHexBytes(station.TransportSelector);

            if (tsapArray == null)
                return null;

            if (tsapArray.Count() < 1)
                return null;

            station.SetTransportSelectorArray(tsapArray);

            // 7 fixed header bytes, 3 for the size parameter, and two selector parameters of 2 + n
            // bytes each give 14 + 2n. With a 2-byte selector that is 18 bytes.
            messageBuffer = new byte[2 * tsapArray.Count() + 14];

            // Length indicator
            messageBuffer[indexInMessage++] = 17;
            // CR TPDU code
            messageBuffer[indexInMessage++] = 224;
            // Destination reference
            messageBuffer[indexInMessage++] = 0;
            messageBuffer[indexInMessage++] = 0;
            // Source reference
            messageBuffer[indexInMessage++] = 0;
            messageBuffer[indexInMessage++] = 2;
            // Class option
            messageBuffer[indexInMessage++] = 0;

            // TPDU size parameter
            messageBuffer[indexInMessage++] = 192;
            messageBuffer[indexInMessage++] = 1;
            // The size parameter takes its one-byte value from INT_AnswerLen.
            messageBuffer[indexInMessage++] = INT_AnswerLen;

            // Called TSAP
            messageBuffer[indexInMessage++] = 194;
            messageBuffer[indexInMessage++] = (byte)(tsapArray.Count());
            Array.Copy(tsapArray, 0, messageBuffer, indexInMessage, tsapArray.Count());
            indexInMessage += tsapArray.Count();

            // Calling TSAP
            messageBuffer[indexInMessage++] = 193;
            messageBuffer[indexInMessage++] = (byte)(tsapArray.Count());

            // The calling selector has the same length as the called one, but every byte is zero.
            for (i = 0; i < tsapArray.Count(); i++)
            {
                messageBuffer[indexInMessage++] = 0;
            }

            // The length indicator counts every byte after itself. With a 2-byte selector,
            // indexInMessage ends at 18 and the indicator becomes 17, which overwrites the value
            // written first.
            messageBuffer[0] = (byte)(indexInMessage - 1);

            return messageBuffer;
        }

        /// <summary>
        /// Each step wraps the buffer from the step before, innermost first: the MMS initiate
        /// request, then association control, presentation, session, COTP, and finally the ISO
        /// header.
        /// </summary>
        public byte[] BuildAssociateRequest(IEC61850Station station, IEC61850Channel channel)
        {
            byte[] mmsInitiateRequestBuffer;
            byte[] associationRequestBuffer;
            byte[] presConnectMessageBuffer;
            byte[] sessionConnectMessageBuffer;
            byte[] cpReqConnectMessageBuffer;

            mmsInitiateRequestBuffer = BuildMMSInitiateRequest();

            associationRequestBuffer = AddAssociationControlRequest(station, channel, mmsInitiateRequestBuffer);

            presConnectMessageBuffer = AddPresentationConnectionRequest(station, channel, associationRequestBuffer);

            sessionConnectMessageBuffer = BuildSessionConnectRequest(station, channel, presConnectMessageBuffer);

            cpReqConnectMessageBuffer = AddCOTPHeader(sessionConnectMessageBuffer);

            return AddISOHeader(cpReqConnectMessageBuffer);
        }

        /// <summary>
        /// Builds the session connect PDU around the presentation connect message. It returns null
        /// if either selector fails to parse or is empty, and in that case neither selector array
        /// is stored.
        /// </summary>
        private byte[] BuildSessionConnectRequest(IEC61850Station station, IEC61850Channel channel, byte[] presConnectMessageParam)
        {
            byte[] calledSelector = null;
            byte[] callingSelector = null;
            uint callingSelectorLen = 0;
            uint calledSelectorLen = 0;
            uint userDataLen = 0;

            byte[] sessionMessageBuffer;
            uint indexInMessage = 0;

            calledSelector = ParseHexBytes(station.SessionSelector);

            if (calledSelector is null)
                return null;
            else if (calledSelector.Length < 1)
                return null;

            calledSelectorLen = (uint)calledSelector.Length;

            callingSelector = ParseHexBytes(channel.ClientSessionSelector);

            if (callingSelector is null)
                return null;
            else if (callingSelector.Length < 1)
                return null;

            callingSelectorLen = (uint)callingSelector.Length;

            // The station's array stored here is the one the CheckSessionLayer overloads compare a
            // reply's called selector against.
            station.SetSessionSelectorArray(calledSelector);
            channel.SetSessionSelectorArray(callingSelector);

            userDataLen = (uint)presConnectMessageParam.Length;

            // Twenty fixed bytes cover the type, the length, the 8 bytes of the connect/accept,
            // protocol options, version and user requirement items, the tag and length of both
            // selectors, and the user data tag and length.
            sessionMessageBuffer = new byte[20 + calledSelectorLen + callingSelectorLen + userDataLen];

            // SPDU Type CN
            sessionMessageBuffer[indexInMessage++] = 13;

            // SPDU Length
            sessionMessageBuffer[indexInMessage++] = 0;

            // Connect/Accept Item
            sessionMessageBuffer[indexInMessage++] = 5;
            // The length 6 covers the two 3-byte items that follow, the protocol options and the
            // version number.
            sessionMessageBuffer[indexInMessage++] = 6;

            // Protocol Options
            sessionMessageBuffer[indexInMessage++] = 19;
            sessionMessageBuffer[indexInMessage++] = 1;
            sessionMessageBuffer[indexInMessage++] = 0;

            // Version Number
            sessionMessageBuffer[indexInMessage++] = 22;
            sessionMessageBuffer[indexInMessage++] = 1;
            sessionMessageBuffer[indexInMessage++] = 2;

            // Session User Requirements
            sessionMessageBuffer[indexInMessage++] = 20;
            sessionMessageBuffer[indexInMessage++] = 2;
            sessionMessageBuffer[indexInMessage++] = 0;
            sessionMessageBuffer[indexInMessage++] = 2;

            // Calling Session Selector
            sessionMessageBuffer[indexInMessage++] = 51;
            sessionMessageBuffer[indexInMessage++] = (byte)callingSelectorLen;
            Array.Copy(callingSelector, 0, sessionMessageBuffer, indexInMessage, callingSelectorLen);
            indexInMessage += callingSelectorLen;

            // Called Session Selector
            sessionMessageBuffer[indexInMessage++] = 52;
            sessionMessageBuffer[indexInMessage++] = (byte)calledSelectorLen;
            Array.Copy(calledSelector, 0, sessionMessageBuffer, indexInMessage, calledSelectorLen);
            indexInMessage += calledSelectorLen;

            // Session User Data
            sessionMessageBuffer[indexInMessage++] = 193;
            sessionMessageBuffer[indexInMessage++] = (byte)userDataLen;

            // The PDU length counts everything after the type and length bytes. For example, with
            // 2-byte selectors and 100 bytes of user data, indexInMessage is 24 here, the length
            // is 122, and the buffer is 124 bytes. This matches the minus-2 rule that
            // CheckSessionLayer applies to replies.
            sessionMessageBuffer[1] = (byte)(userDataLen + indexInMessage - 2);

            // With empty user data, the PDU ends with the 0xc1 tag and a zero length byte.
            if (userDataLen <= 0)
                return sessionMessageBuffer;

            Array.Copy(presConnectMessageParam, 0, sessionMessageBuffer, indexInMessage, userDataLen);
            indexInMessage += userDataLen;

            return sessionMessageBuffer;
        }
    }
}
