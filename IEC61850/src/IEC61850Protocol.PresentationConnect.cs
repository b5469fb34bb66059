/*
 * Builds the presentation-layer byte encodings that wrap outgoing requests.
 * AddPresentationConnectionRequest produces a BER set holding the mode selector, the calling and
 * called selectors, a fixed presentation-context list and the caller's payload.
 * AddPresentationUserData wraps later payloads in the same user-data layout with context
 * identifier 3, and AddSessionDataHeader puts a fixed four-byte header in front of its input. Each
 * encoder first computes every nested length from the innermost payload outward, sizes one array
 * from that total, then writes tags and lengths from the outside in.
 */
using System;

namespace IEC61850
{
    public partial class IEC61850Protocol
    {
        /// <summary>
        /// Returns a new array four bytes longer than the input, with the fixed header first and
        /// the input copied unchanged after it.
        /// </summary>
        private byte[] AddSessionDataHeader(byte[] b)
        {
            uint length, index;
            byte[] r;
            length = (uint)b.Length;
            r = new byte[4 + length];
            index = 0;
            r[index++] = 0x01;
            r[index++] = 0x00;
            r[index++] = 0x01;
            r[index++] = 0x00;
            // An empty input yields just the four header bytes.
            if (length > 0)
            {
                System.Array.Copy(b, 0, r, index, length);
                index += length;
            }
            return r;
        }

        private byte[] AddPresentationUserData(byte[] b)
        {
            byte[] returnArray;
            uint dataLength, pdvListLength, encodedDataLength, index;
            dataLength = (uint)b.Length;
            // The 4 covers the integer tag, its length byte, its value byte and the 0xa0 tag; the
            // BER length octets of the payload are then added.
            pdvListLength = 4 + dataLength;
            pdvListLength += GetBerLengthOctetCount(dataLength);
            encodedDataLength = pdvListLength + 1;
            encodedDataLength += GetBerLengthOctetCount(pdvListLength);

            // The extra 1 is the 0x61 tag. For example, a 10-byte payload whose lengths each take
            // one octet gives pdvListLength 15, encodedDataLength 17 and an array of 19 bytes.
            returnArray = new byte[1 + encodedDataLength + GetBerLengthOctetCount(encodedDataLength)];
            index = 0;

            returnArray[index++] = 0x61;
            WriteBerLength(ref returnArray, ref index, encodedDataLength);
            returnArray[index++] = 0x30;
            WriteBerLength(ref returnArray, ref index, pdvListLength);
            // Integer 3 is the presentation-context identifier carried in front of the payload.
            returnArray[index++] = 0x02;
            returnArray[index++] = 0x01;
            returnArray[index++] = 0x03;
            returnArray[index++] = 0xa0;
            WriteBerLength(ref returnArray, ref index, dataLength);

            if (dataLength > 0)
            {
                System.Array.Copy(b, 0, returnArray, index, dataLength);
                index += dataLength;
            }
            return returnArray;
        }

        public byte[] AddPresentationConnectionRequest(IEC61850Station station, IEC61850Channel channel,
             byte[] requestDataPart)
        {
            byte[] calledPsel = null, callingPsel = null, totalLengthOctets = null, normalModeLengthOctets = null, fullyEncodedLengthOctets = null, pdvListLengthOctets = null, userDataLengthOctets = null;
            byte[] modeSelector, presentationContext, returnArray;
            uint calledPselLength, callingPselLength, totalLength, normalModeParameterLength;
            uint userDataLength, pdvListLength, fullyEncodedDataLength, userDataFieldLength, index;

            // A null or empty selector from either side makes the whole request null, and nothing
            // is stored on the station or channel.
            calledPsel = ParseHexBytes(station.PresentationSelector);

            if (calledPsel == null || calledPsel.Length < 1)
            {
                return null;
            }
            calledPselLength = (uint)calledPsel.Length;

            callingPsel = ParseHexBytes(channel.ClientPresentationSelector);

            if (callingPsel == null || callingPsel.Length < 1)
            {
                return null;
            }
            callingPselLength = (uint)callingPsel.Length;

            // The parsed arrays are saved only after both selectors are known to be non-empty.
            station.SetPresentationSelectorArray(calledPsel);
            channel.SetPresentationSelectorArray(callingPsel);

            modeSelector = new byte[] { 0xa0, 0x03, 0x80, 0x01, 0x01 };

            presentationContext = new byte[] {
                0xa4, 0x23,
                0x30, 0x0f, 0x02, 0x01, 0x01, 0x06, 0x04, 0x52, 0x01, 0x00, 0x01, // ACSE
                0x30, 0x04, 0x06, 0x02, 0x51, 0x01,                               // BER ENCODING
                0x30, 0x10, 0x02, 0x01, 0x03, 0x06, 0x05, 0x28, 0xca, 0x22, 0x02, 0x01, // MMS
                0x30, 0x04, 0x06, 0x02, 0x51, 0x01                                // BER ENCODING
            };

            totalLength = (uint)modeSelector.Length;
            // The 4 is one tag byte and one length byte for each selector, matching the 0x81 and
            // 0x82 writes below.
            normalModeParameterLength = 4 + calledPselLength + callingPselLength;
            normalModeParameterLength += (uint)presentationContext.Length;

            // requestDataPart must not be null, since its length is read directly. The next steps
            // size the user-data field the same way as AddPresentationUserData.
            userDataLength = (uint)requestDataPart.Length;
            pdvListLength = 4 + userDataLength;
            pdvListLength += GetBerLengthOctetCount(userDataLength);
            fullyEncodedDataLength = pdvListLength + 1;
            fullyEncodedDataLength += GetBerLengthOctetCount(pdvListLength);
            userDataFieldLength = fullyEncodedDataLength + 1;
            userDataFieldLength += GetBerLengthOctetCount(fullyEncodedDataLength);
            // The user-data field is added in full, so the buffer matches what is written below.
            normalModeParameterLength += userDataFieldLength;

            // The 1 is the 0xa2 tag of the normal-mode parameters.
            totalLength += normalModeParameterLength + 1;
            totalLength += GetBerLengthOctetCount(normalModeParameterLength);

            /* CONSTRUCTION OF THE RESULT */
            returnArray = new byte[1 + totalLength + GetBerLengthOctetCount(totalLength)];
            index = 0;

            returnArray[index++] = 0x31;
            // The array is sized with GetBerLengthOctetCount but the lengths are written with
            // BerEncoderLength. Both must give the same octet count for each value, or the copies
            // that follow will run past or stop short of the array's end.
            totalLengthOctets = BerEncoderLength((int)totalLength);
            System.Array.Copy(totalLengthOctets, 0, returnArray, index, totalLengthOctets.Length);
            index += (uint)totalLengthOctets.Length;

            System.Array.Copy(modeSelector, 0, returnArray, index, modeSelector.Length);
            index += (uint)modeSelector.Length;

            // Normal mode parameter
            returnArray[index++] = 0xa2;
            normalModeLengthOctets = BerEncoderLength((int)normalModeParameterLength);
            System.Array.Copy(normalModeLengthOctets, 0, returnArray, index, normalModeLengthOctets.Length);
            index += (uint)normalModeLengthOctets.Length;

            // The calling selector goes first under 0x81 and the called one follows under 0x82.
            // Each length is written as a single byte.
            returnArray[index++] = 0x81;
            returnArray[index++] = (byte)callingPselLength;
            System.Array.Copy(callingPsel, 0, returnArray, index, callingPselLength);
            index += callingPselLength;

            returnArray[index++] = 0x82;
            returnArray[index++] = (byte)calledPselLength;
            System.Array.Copy(calledPsel, 0, returnArray, index, calledPselLength);
            index += calledPselLength;

            System.Array.Copy(presentationContext, 0, returnArray, index, presentationContext.Length);
            index += (uint)presentationContext.Length;

            // User data
            returnArray[index++] = 0x61;
            fullyEncodedLengthOctets = BerEncoderLength((int)fullyEncodedDataLength);
            System.Array.Copy(fullyEncodedLengthOctets, 0, returnArray, index, fullyEncodedLengthOctets.Length);
            index += (uint)fullyEncodedLengthOctets.Length;

            returnArray[index++] = 0x30;
            pdvListLengthOctets = BerEncoderLength((int)pdvListLength);
            System.Array.Copy(pdvListLengthOctets, 0, returnArray, index, pdvListLengthOctets.Length);
            index += (uint)pdvListLengthOctets.Length;

            // Here the context identifier is 1 (the ACSE context in the table), while
            // AddPresentationUserData uses 3 (the MMS context).
            returnArray[index++] = 0x02;
            returnArray[index++] = 0x01;
            returnArray[index++] = 0x01;
            returnArray[index++] = 0xa0;
            userDataLengthOctets = BerEncoderLength((int)userDataLength);
            System.Array.Copy(userDataLengthOctets, 0, returnArray, index, userDataLengthOctets.Length);
            index += (uint)userDataLengthOctets.Length;

            // With an empty payload the 0xa0 element carries a zero length. When the sizing
            // agrees, index ends exactly at the array's length.
            if (userDataLength > 0)
            {
                System.Array.Copy(requestDataPart, 0, returnArray, index, userDataLength);
                index += userDataLength;
            }

            return returnArray;
        }
    }
}
