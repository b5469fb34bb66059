/*
 * Validates the presentation-layer part of a received message by walking BER tag-length headers
 * from a given offset. CheckPresentationLayer reads the unit type and outer length, then steps
 * through fixed parts for the 0x31 and 0x61 types and returns how many header bytes it consumed.
 * For 0x31 it hands the rest to ParsePresentationSelector, which walks nested elements and
 * compares any selector element against the station's expected selector. BerDecodeLength supplies
 * every length and its header size. A zero result from any of these means failure, so a length
 * genuinely encoded as zero is rejected too.
 */
namespace IEC61850
{
    public partial class IEC61850Protocol
    {
        /// <summary>
        ///	Checks do ASN1 header to determine if it corresponds to the Presentation Layer.
        /// </summary>
        /// <returns>
        ///	Returns 0 in case of failure, otherwise returns bytes read.
        /// </returns>
        public uint CheckPresentationLayer(byte[] replyMessage, uint totalCheckedBytes, uint bytesToBeChecked, IEC61850Station station, out byte ppduType)
        {
            // bytesRead is an offset relative to totalCheckedBytes, and every index adds the two
            // together.
            uint bytesRead = 0;
            uint headerBytes = 0;
            uint lengthOfMessageAndRest, lengthProgrss;

            ppduType = replyMessage[totalCheckedBytes + bytesRead++];

            if (bytesToBeChecked <= bytesRead)
            {
                return 0;
            }

            // The outer length must cover exactly the rest of the checked bytes. With
            // bytesToBeChecked 10 and a length byte 0x08, bytesRead becomes 2 and 8 equals 10 - 2,
            // so the check passes; any extra or missing byte fails.
            lengthOfMessageAndRest = BerDecodeLength(replyMessage, totalCheckedBytes + bytesRead, bytesToBeChecked - bytesRead, out headerBytes);

            if (lengthOfMessageAndRest == 0)
            {
                return 0;
            }

            bytesRead += headerBytes;

            if (bytesToBeChecked <= bytesRead)
            {
                return 0;
            }
            else if (lengthOfMessageAndRest != (bytesToBeChecked - bytesRead))
            {
                return 0;
            }

            // Any other unit type passes with only the outer tag and length counted.
            // For 0x31, one byte is skipped, then a field whose first byte gives its own length.
            // That field is skipped as the length plus one, and the presentation selector follows
            // it.
            if (ppduType == 0x31)
            {
                // Two bytes must remain: the byte skipped next and the length byte read after it.
                if (bytesToBeChecked < bytesRead + 2)
                {
                    return 0;
                }

                bytesRead++;

                // The field's own length byte is read at the current offset, and this check makes
                // sure its content fits in the checked bytes.
                if (bytesToBeChecked < bytesRead + replyMessage[totalCheckedBytes + bytesRead])
                {
                    return 0;
                }

                bytesRead += replyMessage[totalCheckedBytes + bytesRead] + 1u;

                if (bytesToBeChecked < bytesRead + 2)
                {
                    return 0;
                }

                // The selector parser returns 1 when the next byte is not 0xa2, so a unit without
                // that element still passes and counts one more byte.
                lengthProgrss = ParsePresentationSelector(replyMessage, totalCheckedBytes + bytesRead, bytesToBeChecked - bytesRead, station);

                if (lengthProgrss == 0)
                {
                    return 0;
                }

                bytesRead += lengthProgrss;
            }
            else if (ppduType == 0x61)
            {
                // For 0x61, a tag byte is skipped and its BER length must again run exactly to the
                // end of the checked bytes.
                if (bytesToBeChecked < bytesRead + 2)
                {
                    return 0;
                }

                bytesRead++;

                headerBytes = 0;
                lengthOfMessageAndRest = BerDecodeLength(replyMessage, totalCheckedBytes + bytesRead, bytesToBeChecked - bytesRead, out headerBytes);

                if (lengthOfMessageAndRest == 0)
                {
                    return 0;
                }

                bytesRead += headerBytes;

                if (bytesToBeChecked <= bytesRead)
                {
                    return 0;
                }
                else if (lengthOfMessageAndRest != (bytesToBeChecked - bytesRead))
                {
                    return 0;
                }
                else if (bytesToBeChecked <= bytesRead + 3)
                {
                    return 0;
                }
                else if (replyMessage[totalCheckedBytes + bytesRead + 2] != 0x03)
                {
                    return 0;
                }

                // Three bytes are stepped over, and the last of them had to be 0x03. More than
                // three bytes had to remain, so at least one byte follows them.
                bytesRead += 3;

                if (bytesToBeChecked < bytesRead + 2)
                {
                    return 0;
                }

                // Another tag byte is skipped, and this innermost length must also end exactly at
                // the end of the checked bytes.
                bytesRead++;

                headerBytes = 0;
                lengthOfMessageAndRest = BerDecodeLength(replyMessage, totalCheckedBytes + bytesRead, bytesToBeChecked - bytesRead, out headerBytes);

                if (lengthOfMessageAndRest == 0)
                {
                    return 0;
                }

                bytesRead += headerBytes;

                if (bytesToBeChecked <= bytesRead)
                {
                    return 0;
                }
                else if (lengthOfMessageAndRest != (bytesToBeChecked - bytesRead))
                {
                    return 0;
                }
            }

            // The result counts header bytes consumed, not the message size. For types other than
            // 0x31 and 0x61 it is only the tag and the outer length bytes.
            return bytesRead;
        }

        /// <summary>
        /// Walks BER elements from init within size bytes. It returns the offset just past the last
        /// header consumed, or 0 on a malformed length or a selector mismatch.
        /// </summary>
        private uint ParsePresentationSelector(byte[] b, uint init, uint size, IEC61850Station station)
        {
            uint ix = 0;
            uint hbytes = 0;
            uint seqLength;
            bool contextFound;

            // A first byte other than 0xa2 is not a failure: only the tag byte is counted and 1 is
            // returned.
            if (b[init + ix++] != 0xa2)
            {
                return ix;
            }

            // The 0xa2 length must run exactly to the end of size.
            seqLength = BerDecodeLength(b, init + ix, size - ix, out hbytes);
            if (seqLength == 0)
            {
                return 0;
            }

            ix += hbytes;

            if (size <= ix)
            {
                return 0;
            }
            else if (seqLength != (size - ix))
            {
                return 0;
            }

            contextFound = false;

            // The loop enters constructed elements, compares the selector and skips other
            // elements. It stops at the first 0xa0 header, leaving ix at the start of that
            // element's content.
            while (ix < size && !contextFound)
            {
                byte tag = b[init + ix++];

                switch (tag)
                {
                    // 0x30 and 0x61 are entered rather than skipped, so each of them must also
                    // extend to the end of the region.
                    case 0x30:
                    case 0x61:
                        if (size <= ix)
                        {
                            return 0;
                        }

                        seqLength = BerDecodeLength(b, init + ix, size - ix, out hbytes);
                        if (seqLength == 0)
                        {
                            return 0;
                        }

                        ix += hbytes;

                        if (size <= ix)
                        {
                            return 0;
                        }
                        else if (seqLength != (size - ix))
                        {
                            return 0;
                        }
                        break;

                    // The selector takes a single short length byte, not the BER long form.
                    case 0x83:
                        if (size <= ix)
                        {
                            return 0;
                        }

                        seqLength = b[init + ix++];

                        if (size < (ix + seqLength))
                        {
                            return 0;
                        }

                        // A station with no expected selector rejects any message that carries
                        // one.
                        if (station.PresentationSelectorArray == null)
                        {
                            return 0;
                        }

                        uint n = 0;

                        // Only as many bytes are compared as the smallest of the received length,
                        // MAX_SELECTOR_BYTE_SIZE and the station's array length. For example, 4
                        // received bytes against a 2-byte array compare 2 bytes and skip the other
                        // 2.
                        while (n < seqLength && n < MAX_SELECTOR_BYTE_SIZE && n < station.PresentationSelectorArray.Length)
                        {
                            if (station.PresentationSelectorArray[n] != b[init + ix++])
                            {
                                return 0;
                            }

                            n++;
                        }

                        // Bytes not compared are stepped over.
                        if (seqLength > n)
                        {
                            ix += seqLength - n;
                        }
                        break;

                    case 0xa0:
                        if (size <= ix)
                        {
                            return 0;
                        }

                        seqLength = BerDecodeLength(b, init + ix, size - ix, out hbytes);
                        if (seqLength == 0)
                        {
                            return 0;
                        }

                        ix += hbytes;

                        if (size <= ix)
                        {
                            return 0;
                        }
                        else if (seqLength != (size - ix))
                        {
                            return 0;
                        }

                        contextFound = true;
                        break;

                    // Unknown tags are skipped using a one-byte length.
                    default:
                        if (size <= ix)
                        {
                            return 0;
                        }

                        seqLength = b[init + ix++];

                        if (size < (ix + seqLength))
                        {
                            return 0;
                        }

                        ix += seqLength;
                        break;
                }
            }

            // If no 0xa0 element appears, ix reaches size and the whole region counts as consumed.
            return ix;
        }

        /// <summary>
        /// Folds maxSize bytes starting at init into a big-endian number; the bytes 0x01 0x02 give
        /// 0x0102, which is 258.
        /// </summary>
        private uint SumBytes(byte[] b, uint init, uint maxSize)
        {
            uint size = 0;
            for (int i = 0; i < maxSize; i++)
            {
                size <<= 8;
                size += b[init + i];
            }
            return size;
        }

        /// <summary>
        /// Decodes a BER definite length at initIndex. lengthSize reports how many bytes the length
        /// field takes, and a return of 0 means either failure or a zero length.
        /// </summary>
        public uint BerDecodeLength(byte[] replyMessage, uint initIndex, uint bytesToBeChecked, out uint lengthSize)
        {
            uint len;

            lengthSize = 0;

            if (bytesToBeChecked < 1) return 0;

            len = 0;
            lengthSize = replyMessage[initIndex];

            // Short form: the byte is the length itself, so 0x25 gives 37 with lengthSize 1.
            if ((lengthSize & 0x80) == 0)
            {
                len = lengthSize;
                lengthSize = 1;
                return len;
            }

            // Long form: the low seven bits count the length bytes that follow, and that count
            // plus the first byte must fit within bytesToBeChecked.
            lengthSize = lengthSize & 0x7f;

            if (bytesToBeChecked < lengthSize + 1)
            {
                lengthSize = 0;
                return 0;
            }

            // One to four bytes are combined big-endian: 0x82 0x01 0x2C gives 300 with lengthSize
            // 3. A count of 0 or more than 4 sets lengthSize to 0 and returns 0.
            switch (lengthSize)
            {
                case 4:
                    len = replyMessage[initIndex + 1];
                    len <<= 8;
                    len += replyMessage[initIndex + 2];
                    len <<= 8;
                    len += replyMessage[initIndex + 3];
                    len <<= 8;
                    len += replyMessage[initIndex + 4];
                    lengthSize = lengthSize + 1;
                    break;

                case 3:
                    len = replyMessage[initIndex + 1];
                    len <<= 8;
                    len += replyMessage[initIndex + 2];
                    len <<= 8;
                    len += replyMessage[initIndex + 3];
                    lengthSize = lengthSize + 1;
                    break;

                case 2:
                    len = replyMessage[initIndex + 1];
                    len <<= 8;
                    len += replyMessage[initIndex + 2];
                    lengthSize = lengthSize + 1;
                    break;

                case 1:
                    len = replyMessage[initIndex + 1];
                    lengthSize = lengthSize + 1;
                    break;

                default:
                    lengthSize = 0;
                    break;
            }
            return len;
        }


    }
}
