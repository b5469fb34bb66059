/*
 * Reads one reply telegram from the serial adapter and checks it against the kind of reply the
 * caller expects. DecodeResponse first works out a header length and a total length from the
 * response kind. For reads and writes it also uses the job's element format and count. It reads
 * the header through ReadExactBytes and UnstuffFrame, reads the rest only while isBusy is still
 * unset, and verifies an XOR checksum. Each response kind then applies its own byte-layout checks,
 * with offsets shifted by two when isTokenHeld is set. Results leave through shared channel state:
 * lastError, connection.RemoteHandle, sequenceNumber, openAttempts, pollIndex, adapterType and
 * frameBuffer.
 */
using SerialDriverCodeBase;
using System;
using System.Text;
using DriverBaseInterfaces;
using DevExpress.Xpo;
using DriverCodeBase;
using DriverCodeBase.Enumerators;
using System.IO.Ports;

namespace MpiPc.Driver
{
    partial class MpiPcChannel : SerialChannel, IDisposable
    {
        /// <summary>
        /// Returns false when no usable telegram was obtained: an unsupported job format, a
        /// timeout, an incomplete frame, a checksum mismatch, a missing connection where one is
        /// needed, or a response kind no case handles. Returns true once a telegram has passed the
        /// checksum and leaves the verdict in lastError, which may still be InvalidTelegram,
        /// NegativeResponse, SequenceMismatch and the like. Callers must therefore read lastError
        /// even on true. Every kind except CLOSELINE and CREATELINE needs connection, and job
        /// matters only for reads and writes.
        /// </summary>
        private bool DecodeResponse(MpiPcAdapter.MpiResponses response, Connection.ConnectionInfo connection = null, MpiPcAdapter.MpiPcAdapterCommJob job = null)
        {
            // remaining is the byte count still owed to the current read loop. headerLength and
            // expectedLength are the sizes of the first read and of the whole reply, and both are
            // raised by three further down.
            uint remaining = 0;
            int expectedLength = 0;
            uint headerLength = 0;
            int dataLength = 0;
            bool isBitAccess = false;
            int elementSize = 0;
            ushort PacketLength = 0;
            byte checksum = 0;

            string replyText = "";

            int index = 0;
            bool lengthInBytes = false;

            ushort tokenOffset = 0;
            char[] convertedChars = null;

            // Sixteen-bit fields taken from a read reply through ushortUnionSiemens: the data
            // field length and the item length.
            MpiPcAdapter.ushortUnionSiemens dataFieldLength;
            MpiPcAdapter.ushortUnionSiemens itemLength;
            byte itemCount = 0;

            // Resets the per-telegram decoder fields. The code after the read loops consults
            // isBusy, hasFault, frameType and frameLength, so none of them may carry a value over
            // from an earlier telegram.
            escapePending = false;
            dleReceived = false;
            frameEnded = false;
            hasFault = false;
            isBusy = false;
            frameType = 0;
            frameLength = 0;

            // Without a job, dataLength stays zero and isBitAccess stays false. A read reply then
            // cannot pass the item length check, and a write reply is treated as a single item.
            if (job != null)
            {
                // Bit and byte formats both count one byte per element, word two and double word
                // four. Any other format returns false before a single byte is read.
                isBitAccess = job.Format == MpiPcAdapter.Step7Format.frmBit;
                switch (job.Format)
                {
                    case MpiPcAdapter.Step7Format.frmBit:
                    case MpiPcAdapter.Step7Format.frmByte:
                        elementSize = 1;
                        break;
                    case MpiPcAdapter.Step7Format.frmWord:
                        elementSize = 2;
                        break;
                    case MpiPcAdapter.Step7Format.frmDWord:
                        elementSize = 4;
                        break;
                    default:
                        return false;
                }
                // This is the payload size the reply must carry. For example, frmWord with
                // GetNumOfElements(2) returning 5 gives 2 * 5 = 10 bytes.
                dataLength = elementSize * job.GetNumOfElements(elementSize);
            }

            // Sets how many bytes form the header, which is read first, and how many form the
            // whole reply. A READ reply with 10 data bytes expects 24 + 10 = 34 bytes with a
            // 24-byte header. A response kind not listed here leaves both counts at zero.
            switch (response)
            {
                case MpiPcAdapter.MpiResponses.MPI_READ_RESP:
                    expectedLength = 24 + dataLength;
                    headerLength = 24;
                    break;
                case MpiPcAdapter.MpiResponses.MPI_CLOSELINE_RESP:
                    expectedLength = 3;
                    headerLength = 3;
                    break;
                case MpiPcAdapter.MpiResponses.MPI_CREATELINE_RESP:
                    expectedLength = 9;
                    headerLength = 5;
                    break;
                case MpiPcAdapter.MpiResponses.MPI_CLOSECONN_RESP:
                    expectedLength = 5;
                    headerLength = 5;
                    break;
                case MpiPcAdapter.MpiResponses.MPI_ACKMSG_RESP:
                    expectedLength = 7;
                    headerLength = 5;
                    break;
                case MpiPcAdapter.MpiResponses.MPI_CREATECONN1_RESP:
                    expectedLength = 20;
                    headerLength = 5;
                    break;
                case MpiPcAdapter.MpiResponses.MPI_CREATECONN2_RESP:
                    expectedLength = 6;
                    headerLength = 5;
                    break;
                case MpiPcAdapter.MpiResponses.MPI_CREATECONN3_RESP:
                    expectedLength = 26;
                    headerLength = 5;
                    break;
                case MpiPcAdapter.MpiResponses.MPI_WRITE_RESP:
                    // A bit write is answered with one result byte per element from offset 20
                    // onward, so three elements give 23 bytes. Any other write gets a single
                    // result byte, 21 bytes in all. The header is 21 either way, so a one-element
                    // bit write needs no second read.
                    if (isBitAccess)
                        expectedLength = 20 + job.GetNumOfElements(elementSize);
                    else
                        expectedLength = 21;
                    headerLength = 21;
                    break;
            }

            // Both counts grow by three, the same allowance later added to frameLength for
            // PacketLength. The READ example becomes 37 total and 27 header, which leaves 10 bytes
            // for the second read. An unlisted response kind reads just these three bytes.
            expectedLength += 3;
            headerLength += 3;

            // Reads in rounds. Each round passes receiveBuffer and the owed count to
            // ReadExactBytes, then passes the same count to UnstuffFrame, whose return value is
            // the next owed count. The loop repeats until that value is zero, and any failed read
            // ends the call with CommunicationTimeout.
            remaining = headerLength;
            do
            {
                if (!ReadExactBytes(receiveBuffer, remaining))
                {
                    lastError = DriverErrorCodes.CommunicationTimeout;
                    return false;
                }
                remaining = UnstuffFrame(receiveBuffer, remaining);
            } while (remaining > 0);

            // A frame already marked by isBusy after the header goes straight to the checksum.
            // Otherwise the remaining bytes are read, and isBusy must be set by the end of that
            // read.
            if (!isBusy)
            {
                // A hasFault raised while reading the header makes the reply one byte shorter than
                // computed. The code takes that byte off expectedLength and clears the flag before
                // the body read.
                if (hasFault)
                {
                    hasFault = false;
                    expectedLength--;
                }

                // The difference is taken in signed arithmetic. When the header already covers the
                // whole reply (zero or less, e.g. 24 and 24 for a non-bit write), the body loop is
                // skipped. Otherwise the body is read in the same rounds as the header.
                if (expectedLength - (long)headerLength > 0)
                {
                    remaining = (uint)(expectedLength - (long)headerLength);
                    do
                    {
                        if (!ReadExactBytes(receiveBuffer, remaining))
                        {
                            lastError = DriverErrorCodes.CommunicationTimeout;
                            return false;
                        }
                        remaining = UnstuffFrame(receiveBuffer, remaining);
                    } while (remaining > 0);
                }

                // Still not marked complete after every expected byte was read, so the frame
                // counts as incomplete.
                if (!isBusy)
                {
                    lastError = DriverErrorCodes.IncompleteTelegram;
                    return false;
                }
            }

            // PacketLength is the unstuffed frame length plus three, and every per-kind length
            // check below compares against it.
            PacketLength = (ushort)(frameLength + 3);
            // The XOR of the first frameLength bytes of receiveBytes must equal the byte held in
            // frameType. On a mismatch nothing is validated and false is returned.
            checksum = ComputeXorChecksum(receiveBytes, frameLength);
            if (frameType != checksum)
            {
                lastError = DriverErrorCodes.ChecksumError;
                return false;
            }

            replyText = "";
            lengthInBytes = false;
            // With the token held, replies carry two extra leading bytes: a 4 at offset 0 and the
            // device ID at offset 1, ahead of 0x80 and the 12 marker. Every following field moves
            // two places: the local handle goes from 2 to 4, the remote handle from 3 to 5 and the
            // status byte from 4 to 6. tokenOffset applies that shift to the shared read and write
            // offsets.
            tokenOffset = (ushort)(isTokenHeld ? 2 : 0);

        #region TelegramAnalyzation

            switch (response)
            {
                // Checks the reply type, both handles and the status byte in that order, and each
                // failure returns true with its own code. A status of 0x80 is a refusal, and only
                // after that is the full length required: 26 bytes without the token, 28 with it.
                case MpiPcAdapter.MpiResponses.MPI_CREATECONN3_RESP:
                    {
                        if (connection == null)
                        {
                            lastError = DriverErrorCodes.InvalidConnection;
                            return false;
                        }
                        if (!isTokenHeld)
                        {
                            // Without the token the layout is 0 and 12, then the local handle at
                            // byte 2, the remote handle at byte 3 and the status at byte 4.
                            if (receiveBytes[0] != 0 || receiveBytes[1] != 12)
                            {
                                lastError = DriverErrorCodes.InvalidTelegram;
                                return true;
                            }
                            if (receiveBytes[2] != connection.LocalHandle)
                            {
                                lastError = DriverErrorCodes.InvalidConnection;
                                return true;
                            }
                            if (receiveBytes[3] != connection.RemoteHandle)
                            {
                                lastError = DriverErrorCodes.WrongConnectionHandle;
                                return true;
                            }
                            if (receiveBytes[4] == 0x80)
                            {
                                lastError = DriverErrorCodes.NegativeResponse;
                                return true;
                            }
                            if (PacketLength < 26)
                            {
                                lastError = DriverErrorCodes.TelegramTooShort;
                                return true;
                            }
                            lastError = DriverErrorCodes.NoError;
                            return true;
                        }

                        if (receiveBytes[0] != 4 || receiveBytes[2] != 0x80 || receiveBytes[3] != 12)
                        {
                            lastError = DriverErrorCodes.InvalidTelegram;
                            return true;
                        }
                        if (receiveBytes[4] != connection.LocalHandle)
                        {
                            lastError = DriverErrorCodes.InvalidConnection;
                            return true;
                        }
                        // Byte 1 is accepted as connection.DeviceID with or without bit 0x80 set.
                        // For example, DeviceID 2 accepts 0x02 or 0x82. The remote handle at byte
                        // 5 must match as well.
                        if ((receiveBytes[1] != (0x80 | connection.DeviceID) && receiveBytes[1] != connection.DeviceID) ||
                            receiveBytes[5] != connection.RemoteHandle)
                        {
                            lastError = DriverErrorCodes.WrongConnectionHandle;
                            return true;
                        }
                        // A packet shorter than seven bytes has no status byte at offset 6, so the
                        // length is tested before that byte is read.
                        if (PacketLength < 7)
                        {
                            lastError = DriverErrorCodes.TelegramTooShort;
                            return true;
                        }
                        if (receiveBytes[6] == 0x80)
                        {
                            lastError = DriverErrorCodes.NegativeResponse;
                            return true;
                        }
                        if (PacketLength < 28)
                        {
                            lastError = DriverErrorCodes.TelegramTooShort;
                            return true;
                        }
                        lastError = DriverErrorCodes.NoError;
                    }
                    return true;

                // Needs no connection. Only the first two bytes are compared, against 1 and 4,
                // with no length test beyond the frame reading and checksum above.
                case MpiPcAdapter.MpiResponses.MPI_CLOSELINE_RESP:
                    {
                        if (receiveBytes[0] != 1 || receiveBytes[1] != 4)
                        {
                            lastError = DriverErrorCodes.InvalidTelegram;
                            return true;
                        }
                        lastError = DriverErrorCodes.NoError;
                    }
                    return true;

                // This reply assigns the remote handle, taken from the byte right after the local
                // handle once the reply is long enough and carries type 12. A type byte of 13
                // passes the first check but can only end in NegativeResponse or one of the two
                // errors at the end.
                case MpiPcAdapter.MpiResponses.MPI_CREATECONN1_RESP:
                    {
                        if (connection == null)
                        {
                            lastError = DriverErrorCodes.InvalidConnection;
                            return false;
                        }
                        if (!isTokenHeld)
                        {
                            if (PacketLength < 8)
                            {
                                lastError = DriverErrorCodes.TelegramTooShort;
                                return true;
                            }
                            if (receiveBytes[0] != 0 || (receiveBytes[1] != 13 && receiveBytes[1] != 12))
                            {
                                lastError = DriverErrorCodes.InvalidTelegram;
                                return true;
                            }
                            // A packet under 20 bytes addressed to our local handle with status
                            // 0x80 is a refusal.
                            if (PacketLength < 20 && receiveBytes[2] == connection.LocalHandle && receiveBytes[4] == 0x80)
                            {
                                lastError = DriverErrorCodes.NegativeResponse;
                                return true;
                            }
                            // For example, PacketLength 20, byte 1 equal to 12 and byte 2 equal to
                            // LocalHandle: byte 3 becomes connection.RemoteHandle and the result
                            // is NoError.
                            if (PacketLength >= 20 && receiveBytes[1] == 12 && receiveBytes[2] == connection.LocalHandle)
                            {
                                connection.RemoteHandle = receiveBytes[3];
                                lastError = DriverErrorCodes.NoError;
                                return true;
                            }
                            // Anything left over is judged by the local handle. A reply for our
                            // handle that matched no rule is InvalidTelegram; one for another
                            // handle is InvalidConnection.
                            lastError = receiveBytes[2] == connection.LocalHandle ? DriverErrorCodes.InvalidTelegram : DriverErrorCodes.InvalidConnection;
                            return true;
                        }

                        // The token-held layout uses thresholds of 10 and 21 bytes in place of 8
                        // and 20.
                        if (PacketLength < 10)
                        {
                            lastError = DriverErrorCodes.TelegramTooShort;
                            return true;
                        }
                        if (receiveBytes[0] != 4 || receiveBytes[2] != 0x80 || (receiveBytes[3] != 13 && receiveBytes[3] != 12))
                        {
                            lastError = DriverErrorCodes.InvalidTelegram;
                            return true;
                        }
                        if (PacketLength < 21 && receiveBytes[4] == connection.LocalHandle && receiveBytes[6] == 0x80)
                        {
                            lastError = DriverErrorCodes.NegativeResponse;
                            return true;
                        }
                        // The device ID is tested only after the refusal test, so a refusal is
                        // reported even when byte 1 does not match the device ID.
                        if (receiveBytes[1] != (0x80 | connection.DeviceID) && receiveBytes[1] != connection.DeviceID)
                        {
                            lastError = DriverErrorCodes.WrongConnectionHandle;
                            return true;
                        }
                        if (PacketLength >= 21 && receiveBytes[3] == 12 && receiveBytes[4] == connection.LocalHandle)
                        {
                            connection.RemoteHandle = receiveBytes[5];
                            lastError = DriverErrorCodes.NoError;
                            return true;
                        }
                        lastError = receiveBytes[4] == connection.LocalHandle ? DriverErrorCodes.InvalidTelegram : DriverErrorCodes.InvalidConnection;
                    }
                    return true;

                // Needs no connection. After the type bytes 1 and 3, the whole frame is decoded as
                // ASCII text and searched for strings loaded by index from the string resources,
                // trying index 0 and then index 8.
                case MpiPcAdapter.MpiResponses.MPI_CREATELINE_RESP:
                    {
                        if (PacketLength < 12)
                        {
                            lastError = DriverErrorCodes.TelegramTooShort;
                            return true;
                        }
                        if (receiveBytes[0] != 1 || receiveBytes[1] != 3)
                        {
                            lastError = DriverErrorCodes.InvalidTelegram;
                            return true;
                        }

                        convertedChars = new char[frameLength];
                        // Encoding.ASCII turns bytes above 0x7F into '?', so only the ASCII parts
                        // of the frame can match the searched strings.
                        Encoding.ASCII.GetChars(receiveBytes, 0, frameLength, convertedChars, 0);
                        replyText = new string(convertedChars);

                        index = replyText.IndexOf(SecureHashing.HashUtilities.LoadStringResource(0));
                        if (index < 0)
                            index = replyText.IndexOf(SecureHashing.HashUtilities.LoadStringResource(8));

                        // A match from this first pair identifies the adapter. The four characters
                        // starting two after the match are parsed as hexadecimal into
                        // sequenceNumber. For example, a match at 3 reads characters 5 to 8, and
                        // "00FF" gives 255. Non-hex text, or a Substring reaching past the decoded
                        // text, throws and is caught as InvalidTelegram.
                        if (index >= 0)
                        {
                            // The bound is checked against PacketLength, which is three more than
                            // the text length. A reply this short also resets sequenceNumber to
                            // zero.
                            if (PacketLength <= index + 6)
                            {
                                lastError = DriverErrorCodes.InvalidTelegram;
                                sequenceNumber = 0;
                                return true;
                            }
                            try
                            {
                                sequenceNumber = Convert.ToInt32(replyText.Substring(index + 2, 4), 16);
                            }
                            catch (Exception)
                            {
                                lastError = DriverErrorCodes.InvalidTelegram;
                                return true;
                            }
                            // AdapterIdentified, not NoError, marks that the first pair of strings
                            // matched.
                            lastError = DriverErrorCodes.AdapterIdentified;
                            return true;
                        }

                        // Otherwise the second pair of resource strings is tried, index 16 and
                        // then index 22. With neither present the reply is InvalidTelegram.
                        index = replyText.IndexOf(SecureHashing.HashUtilities.LoadStringResource(16));
                        if (index < 0)
                            index = replyText.IndexOf(SecureHashing.HashUtilities.LoadStringResource(22));
                        if (index < 0)
                        {
                            lastError = DriverErrorCodes.InvalidTelegram;
                            return true;
                        }
                        // Two two-digit decimal fields follow the match, so six characters from
                        // the match onward must exist. For example, a match at 10 reads characters
                        // 11 and 12 into openAttempts and 14 and 15 into pollIndex.
                        if (replyText.Length < index + 6)
                        {
                            lastError = DriverErrorCodes.TelegramTooShort;
                            return true;
                        }
                        // A failed TryParse sets its out field to zero. Because of the
                        // short-circuit, a failure on the first field leaves pollIndex unchanged.
                        if (!int.TryParse(replyText.Substring(index + 1, 2), out openAttempts) ||
                            !int.TryParse(replyText.Substring(index + 4, 2), out pollIndex))
                        {
                            lastError = DriverErrorCodes.InvalidTelegram;
                            return true;
                        }

                        // Any nonzero openAttempts, or a pollIndex above 60, selects the first
                        // adapter type. For example, "00" and "45" give 0 and 45 and select the
                        // second.
                        if (openAttempts > 0 || pollIndex > 60)
                            adapterType = MpiPcAdapter.AdapterTypes.INAT_MPI_PPI_KABEL;
                        else
                            adapterType = MpiPcAdapter.AdapterTypes.SIEMENS_6ES7972_0CA21_0XA0;

                        lastError = DriverErrorCodes.NoError;
                    }
                    return true;

                // Without the token, byte 4 must be 0xC0. With it, byte 6 must be 0x80, which here
                // is the required value rather than a refusal. Both branches end in NoError once
                // their checks pass.
                case MpiPcAdapter.MpiResponses.MPI_CLOSECONN_RESP:
                    {
                        if (connection == null)
                        {
                            lastError = DriverErrorCodes.InvalidConnection;
                            return false;
                        }
                        if (!isTokenHeld)
                        {
                            // Without the token, the type bytes 0 and 12, the status 0xC0 and the
                            // local handle are compared. The remote handle at byte 3 is not
                            // compared.
                            if (receiveBytes[0] != 0 || receiveBytes[1] != 12 || receiveBytes[4] != 0xC0)
                            {
                                lastError = DriverErrorCodes.InvalidTelegram;
                                return true;
                            }
                            if (receiveBytes[2] != connection.LocalHandle)
                            {
                                lastError = DriverErrorCodes.InvalidConnection;
                                return true;
                            }
                            if (PacketLength < 8)
                            {
                                lastError = DriverErrorCodes.TelegramTooShort;
                                return true;
                            }
                        }
                        else
                        {
                            // With the token, byte 1 is matched against DeviceID, but byte 5,
                            // where other replies carry the remote handle, is not compared.
                            if (receiveBytes[0] != 4 || receiveBytes[2] != 0x80 || receiveBytes[3] != 12)
                            {
                                lastError = DriverErrorCodes.InvalidTelegram;
                                return true;
                            }
                            if (receiveBytes[4] != connection.LocalHandle)
                            {
                                lastError = DriverErrorCodes.InvalidConnection;
                                return true;
                            }
                            if (receiveBytes[1] != (0x80 | connection.DeviceID) && receiveBytes[1] != connection.DeviceID)
                            {
                                lastError = DriverErrorCodes.WrongConnectionHandle;
                                return true;
                            }
                            if (PacketLength < 10)
                            {
                                lastError = DriverErrorCodes.TelegramTooShort;
                                return true;
                            }
                            if (receiveBytes[6] != 0x80)
                            {
                                lastError = DriverErrorCodes.InvalidTelegram;
                                return true;
                            }
                        }
                        lastError = DriverErrorCodes.NoError;
                    }
                    return true;

                // Same handle and status checks as the read reply, with the length tested first:
                // at least 8 bytes without the token and 10 with it.
                case MpiPcAdapter.MpiResponses.MPI_CREATECONN2_RESP:
                    {
                        if (connection == null)
                        {
                            lastError = DriverErrorCodes.InvalidConnection;
                            return false;
                        }
                        if (!isTokenHeld)
                        {
                            if (PacketLength < 8)
                            {
                                lastError = DriverErrorCodes.TelegramTooShort;
                                return true;
                            }
                            if (receiveBytes[0] != 0 || receiveBytes[1] != 12)
                            {
                                lastError = DriverErrorCodes.InvalidTelegram;
                                return true;
                            }
                            if (receiveBytes[2] != connection.LocalHandle)
                            {
                                lastError = DriverErrorCodes.InvalidConnection;
                                return true;
                            }
                            if (receiveBytes[3] != connection.RemoteHandle)
                            {
                                lastError = DriverErrorCodes.WrongConnectionHandle;
                                return true;
                            }
                            if (receiveBytes[4] == 0x80)
                            {
                                lastError = DriverErrorCodes.NegativeResponse;
                                return true;
                            }
                        }
                        else
                        {
                            if (PacketLength < 10)
                            {
                                lastError = DriverErrorCodes.TelegramTooShort;
                                return true;
                            }
                            if (receiveBytes[0] != 4 || receiveBytes[2] != 0x80 || receiveBytes[3] != 12)
                            {
                                lastError = DriverErrorCodes.InvalidTelegram;
                                return true;
                            }
                            if (receiveBytes[4] != connection.LocalHandle)
                            {
                                lastError = DriverErrorCodes.InvalidConnection;
                                return true;
                            }
                            if ((receiveBytes[1] != (0x80 | connection.DeviceID) && receiveBytes[1] != connection.DeviceID) ||
                                receiveBytes[5] != connection.RemoteHandle)
                            {
                                lastError = DriverErrorCodes.WrongConnectionHandle;
                                return true;
                            }
                            if (receiveBytes[6] == 0x80)
                            {
                                lastError = DriverErrorCodes.NegativeResponse;
                                return true;
                            }
                        }
                        lastError = DriverErrorCodes.NoError;
                    }
                    return true;

                // Reads and writes share the header, handle and status checks. Then they share the
                // message counter check and a minimum length of 21 + tokenOffset before their own
                // checks.
                case MpiPcAdapter.MpiResponses.MPI_READ_RESP:
                case MpiPcAdapter.MpiResponses.MPI_WRITE_RESP:
                    {
                        if (connection == null)
                        {
                            lastError = DriverErrorCodes.InvalidConnection;
                            return false;
                        }
                        if (!isTokenHeld)
                        {
                            if (receiveBytes[0] != 0 || receiveBytes[1] != 12)
                            {
                                lastError = DriverErrorCodes.InvalidTelegram;
                                return true;
                            }
                            if (receiveBytes[2] != connection.LocalHandle)
                            {
                                lastError = DriverErrorCodes.InvalidConnection;
                                return true;
                            }
                            if (receiveBytes[3] != connection.RemoteHandle)
                            {
                                lastError = DriverErrorCodes.WrongConnectionHandle;
                                return true;
                            }
                            if (receiveBytes[4] == 0x80)
                            {
                                lastError = DriverErrorCodes.NegativeResponse;
                                return true;
                            }
                        }
                        else
                        {
                            if (receiveBytes[0] != 4 || receiveBytes[2] != 0x80 || receiveBytes[3] != 12)
                            {
                                lastError = DriverErrorCodes.InvalidTelegram;
                                return true;
                            }
                            if (receiveBytes[4] != connection.LocalHandle)
                            {
                                lastError = DriverErrorCodes.InvalidConnection;
                                return true;
                            }
                            if ((receiveBytes[1] != (0x80 | connection.DeviceID) && receiveBytes[1] != connection.DeviceID) ||
                                receiveBytes[5] != connection.RemoteHandle)
                            {
                                lastError = DriverErrorCodes.WrongConnectionHandle;
                                return true;
                            }
                            if (PacketLength < 7)
                            {
                                lastError = DriverErrorCodes.TelegramTooShort;
                                return true;
                            }
                            if (receiveBytes[6] == 0x80)
                            {
                                lastError = DriverErrorCodes.NegativeResponse;
                                return true;
                            }
                        }

                        // The echoed message counter sits right after the status byte, and it must
                        // equal the messageCounter field.
                        if (receiveBytes[5 + tokenOffset] != messageCounter)
                        {
                            lastError = DriverErrorCodes.SequenceMismatch;
                            return true;
                        }
                        if (PacketLength < 21 + tokenOffset)
                        {
                            lastError = DriverErrorCodes.TelegramTooShort;
                            return true;
                        }

                        // Write reply: each item's result byte, from offset 20 + tokenOffset
                        // onward, must be 0xff. For example, a three-element bit write without the
                        // token checks bytes 20, 21 and 22. Any other value stops with
                        // WriteFailed.
                        if (response == MpiPcAdapter.MpiResponses.MPI_WRITE_RESP)
                        {
                            if (isBitAccess)
                                itemCount = (byte)job.GetNumOfElements(elementSize);
                            else
                                itemCount = 1;

                            for (byte itemIndex = 0; itemIndex < itemCount; itemIndex++)
                            {
                                if (receiveBytes[20 + tokenOffset + itemIndex] != 0xff)
                                {
                                    lastError = DriverErrorCodes.WriteFailed;
                                    return true;
                                }
                            }
                            lastError = DriverErrorCodes.NoError;
                            return true;
                        }

                        // Read reply: the data field length at 14 + tokenOffset must exceed 4, and
                        // the packet must hold that many bytes beyond 20 + tokenOffset. Four of
                        // them are not payload, so the rest must cover dataLength; a field of 14,
                        // for example, allows up to 10 data bytes.
                        dataFieldLength = new MpiPcAdapter.ushortUnionSiemens(receiveBytes, (ushort)(14 + tokenOffset));
                        if (dataFieldLength.USHORT <= 4)
                        {
                            lastError = DriverErrorCodes.InvalidDataLength;
                            return true;
                        }
                        if (PacketLength < dataFieldLength.USHORT + 20 + tokenOffset)
                        {
                            lastError = DriverErrorCodes.TelegramTooShort;
                            return true;
                        }
                        // A 0xff followed by 9 at the start of the data field marks the item
                        // length as a byte count. Otherwise the item length is a bit count.
                        if (receiveBytes[20 + tokenOffset] == 0xff && receiveBytes[21 + tokenOffset] == 9)
                            lengthInBytes = true;
                        if (dataFieldLength.USHORT - 4 < dataLength)
                        {
                            lastError = DriverErrorCodes.InvalidDataLength;
                            return true;
                        }

                        // The item length sits at 22 + tokenOffset. As a bit count it is rounded
                        // up to whole bytes: 80 bits give (80 + 7) / 8 = 10, and 17 bits give 3.
                        // It must be nonzero and equal dataLength. So with no job (dataLength 0) a
                        // read reply always stops here, before job is dereferenced.
                        itemLength = new MpiPcAdapter.ushortUnionSiemens(receiveBytes, (ushort)(22 + tokenOffset));
                        if (!lengthInBytes)
                            itemLength.USHORT = (ushort)((itemLength.USHORT + 7) / 8);
                        if (itemLength.USHORT == 0 || itemLength.USHORT != dataLength)
                        {
                            lastError = DriverErrorCodes.InvalidDataLength;
                            return true;
                        }
                        // The copy is clipped to the room left in frameBuffer after
                        // job.PartialElementStart. For example, a 16-byte buffer, a start of 10
                        // and 10 data bytes copy only 6 bytes.
                        if (itemLength.USHORT > frameBuffer.Length - job.PartialElementStart)
                            itemLength.USHORT = (ushort)(frameBuffer.Length - job.PartialElementStart);

                        // The payload starts at 24 + tokenOffset, right after the item length
                        // field, and is written into frameBuffer from job.PartialElementStart.
                        Array.Copy(receiveBytes, 24 + tokenOffset, frameBuffer, (int)job.PartialElementStart, itemLength.USHORT);
                        lastError = DriverErrorCodes.NoError;
                    }
                    return true;

                // The status byte must be 0xB0 followed by 1, and the byte after that must echo
                // messageCounter. The token-held branch reads the same fields two places later, at
                // 6, 7 and 8.
                case MpiPcAdapter.MpiResponses.MPI_ACKMSG_RESP:
                    {
                        if (connection == null)
                        {
                            lastError = DriverErrorCodes.InvalidConnection;
                            return false;
                        }
                        if (!isTokenHeld)
                        {
                            if (receiveBytes[0] != 0 || receiveBytes[1] != 12)
                            {
                                lastError = DriverErrorCodes.InvalidTelegram;
                                return true;
                            }
                            if (receiveBytes[2] != connection.LocalHandle)
                            {
                                lastError = DriverErrorCodes.InvalidConnection;
                                return true;
                            }
                            if (receiveBytes[3] != connection.RemoteHandle)
                            {
                                lastError = DriverErrorCodes.WrongConnectionHandle;
                                return true;
                            }
                            if (receiveBytes[4] == 0x80)
                            {
                                lastError = DriverErrorCodes.NegativeResponse;
                                return true;
                            }
                            // Testing for 0x80 first means a refusal is reported as
                            // NegativeResponse rather than UnexpectedResponse.
                            if (receiveBytes[4] != 0xB0 || receiveBytes[5] != 1)
                            {
                                lastError = DriverErrorCodes.UnexpectedResponse;
                                return true;
                            }
                            // Seven bytes are needed to reach the counter at offset 6.
                            if (PacketLength < 7)
                            {
                                lastError = DriverErrorCodes.TelegramTooShort;
                                return true;
                            }
                            lastError = receiveBytes[6] == messageCounter ? DriverErrorCodes.NoError : DriverErrorCodes.SequenceMismatch;
                            return true;
                        }

                        if (receiveBytes[0] != 4 || receiveBytes[2] != 0x80 || receiveBytes[3] != 12)
                        {
                            lastError = DriverErrorCodes.InvalidTelegram;
                            return true;
                        }
                        if (receiveBytes[4] != connection.LocalHandle)
                        {
                            lastError = DriverErrorCodes.InvalidConnection;
                            return true;
                        }
                        if ((receiveBytes[1] != (0x80 | connection.DeviceID) && receiveBytes[1] != connection.DeviceID) ||
                            receiveBytes[5] != connection.RemoteHandle)
                        {
                            lastError = DriverErrorCodes.WrongConnectionHandle;
                            return true;
                        }
                        if (PacketLength < 9)
                        {
                            lastError = DriverErrorCodes.TelegramTooShort;
                            return true;
                        }
                        if (receiveBytes[6] == 0x80)
                        {
                            lastError = DriverErrorCodes.NegativeResponse;
                            return true;
                        }
                        if (receiveBytes[6] != 0xB0 || receiveBytes[7] != 1)
                        {
                            lastError = DriverErrorCodes.UnexpectedResponse;
                            return true;
                        }
                        lastError = receiveBytes[8] == messageCounter ? DriverErrorCodes.NoError : DriverErrorCodes.SequenceMismatch;
                    }
                    return true;
            }

        #endregion

            // Reached only for a response kind that no case above handles, after its three bytes
            // were read and their checksum matched.
            return false;
        }

    }


}
