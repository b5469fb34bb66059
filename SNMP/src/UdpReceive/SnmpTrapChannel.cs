/*
 * Receives SNMP traps and informs over UDP, by default on the standard trap port 162. A worker
 * thread keeps the UDP device open and reading, then, under lockThreadObject, takes at most one
 * queued packet per pass. It answers that packet if it is an SNMPv2c InformRequest and passes
 * every dequeued packet to the parent SNMPDriver. The frame is walked in order: ProcessHeader
 * checks the outer sequence and version and returns the offset past them, and ProcessCommunity
 * continues from that offset. The PDU tag that follows decides whether a reply is sent, and the
 * reply is the received packet with only that tag changed.
 */
using System;
using System.Linq;
using System.Threading;
using DriverCodeBase;
using DriverCodeBase.Enumerators;
using IpDriverCodeBase;
using SNMP;

namespace SNMP.UdpReceive
{
    class SnmpTrapChannel : UdpChannel
    {
        #region Constructor

        public SnmpTrapChannel(CommunicationDriver ptr, UdpChannelSettings st)
        : base(ptr, st, false)
        {
        }

        public SnmpTrapChannel(CommunicationDriver ptr)
        : base(ptr)
        {
            base.UdpChannelLocalHostPort = 162;
        }

        #endregion

        #region Methods

        public override bool Startup()
        {
            return base.Startup();
        }

        /// <summary>
        /// This is the message handling thread
        /// </summary>
        protected override void WorkingThread(object state)
        {
            object LockObj;
            int WaitingTimeValue;
            bool taken;

            WaitingTimeValue = WaitTime;
            // A wait of 0 is raised to 1 ms, so the loop, which waits on the stop event once per
            // pass, never spins with no pause.
            WaitingTimeValue = (WaitingTimeValue == 0) ? 1 : WaitingTimeValue;

            while (true)
            {
                /// checking connectivity status for opening/creating the connection
                if (!IsDeviceOpen())
                {
                    // Once the device is opened, an asynchronous read is started so packets reach
                    // ReceivePacketQueue and signal NewDataToAnlyze.
                    if (DeviceOpen())
                    {
                        BeginDeviceRead(0);
                    }
                }

                LockObj = lockThreadObject;
                taken = false;

                try
                {
                    Monitor.Enter(LockObj, ref taken);

                    /// processing data arriving asynchronously
                    if (NewDataToAnlyze.WaitOne(0, false) || ((ReceivePacketQueue != null) && (ReceivePacketQueue.Count > 0)))
                    {
                        // The signal is cleared before any work is done. Only one packet is
                        // handled per pass, so any packets left in the queue are still picked up
                        // on later passes by the Count test.
                        NewDataToAnlyze.Reset();
                        // The signal of a packet may come after the packet was taken on the last
                        // pass: the queue is then empty and Dequeue would end the thread.
                        if (ReceivePacketQueue.Count > 0)
                        {
                            // ProcessNextPacket enters the same lock again; Monitor is reentrant
                            // on one thread, so this does not block.
                            ProcessNextPacket();
                        }
                    }
                }
                finally
                {
                    if (taken)
                    {
                        Monitor.Exit(LockObj);
                    }
                }

                /// waiting to message process start
                if (StopWorkerThread.WaitOne(WaitingTimeValue, false))
                {
                    // The stop event both paces the loop, at WaitingTimeValue ms per pass, and
                    // ends the thread once it is set.
                    return;
                }
            }
        }

        /// <summary>
        /// Checks the start of an SNMP message: a SEQUENCE tag 0x30 whose length must cover exactly
        /// the rest of the buffer, then a one-byte INTEGER version. Version 0 is reported as SNMPv1
        /// and 1 as SNMPv2c, and any other value fails. On success, startIndex points just past the
        /// version, where the community begins.
        /// </summary>
        private DriverErrorCodes ProcessHeader(byte[] buf, int length, ref int startIndex, ref SNMPVERSION protocolVersion)
        {
            int VL;
            int i;

            protocolVersion = SNMPVERSION.SNMPv1;
            startIndex = 0;
            i = 0;

            if (length < 1)
            {
                return DriverErrorCodes.InvalidFrameFormat;
            }

            if (buf[i++] != 0x30)
            {
                return DriverErrorCodes.InvalidFrameFormat;
            }

            VL = 0;
            // The result is used as the content length, and VL as the number of length bytes after
            // the tag. For example, if a 40-byte packet starting 30 26 yields length1 38 and VL 1,
            // then 38 + 1 + 1 equals 40 and the check below passes.
            int length1 = SNMPProtocol.ASN1DecodifyLength(buf, length, i, ref VL);
            if (length1 == 0)
            {
                return DriverErrorCodes.InvalidFrameFormat;
            }

            if (length != length1 + i + VL)
            {
                return DriverErrorCodes.InvalidFrameFormat;
            }

            i += VL;

            // Three more bytes are needed: the INTEGER tag, its length byte and the single version
            // byte.
            if (length < i + 3)
            {
                return DriverErrorCodes.InvalidFrameFormat;
            }

            if (buf[i++] != 0x02)
            {
                return DriverErrorCodes.InvalidFrameFormat;
            }

            if (buf[i++] != 0x01)
            {
                return DriverErrorCodes.InvalidFrameFormat;
            }

            if (buf[i] == 0)
            {
                protocolVersion = SNMPVERSION.SNMPv1;
            }
            else if (buf[i] == 1)
            {
                protocolVersion = SNMPVERSION.SNMPv2c;
            }
            else
            {
                return DriverErrorCodes.InvalidProtocolVersion;
            }

            i++;
            startIndex = i;
            return DriverErrorCodes.NoError;
        }

        /// <summary>
        /// Reads the community as an OCTET STRING (tag 0x04) starting at startIndex and decodes its
        /// bytes as ASCII. It then moves startIndex past the string to the PDU tag. A zero length1
        /// is rejected, so an empty community fails.
        /// </summary>
        private DriverErrorCodes ProcessCommunity(byte[] buf, int length, ref int startIndex, ref string community)
        {
            int VL, i;

            i = startIndex;
            if (length < i + 1)
            {
                return DriverErrorCodes.InvalidFrameFormat;
            }

            if (buf[i++] != 0x04)
            {
                return DriverErrorCodes.InvalidFrameFormat;
            }

            VL = 0;
            int length1 = SNMPProtocol.ASN1DecodifyLength(buf, length, i, ref VL);
            if (length1 == 0)
            {
                return DriverErrorCodes.InvalidFrameFormat;
            }

            // Unlike the header test, the string only needs to fit inside the buffer, because the
            // PDU follows it.
            if (length < length1 + i + VL)
            {
                return DriverErrorCodes.InvalidFrameFormat;
            }

            i += VL;
            byte[] secBuf = new byte[length1];
            for (int k = 0; k < length1; k++)
            {
                secBuf[k] = buf[i++];
            }


            System.Text.Encoding ascii = System.Text.Encoding.ASCII;

            Char[] chars = new Char[ascii.GetCharCount(secBuf, 0, secBuf.Length)];
            ascii.GetChars(secBuf, 0, secBuf.Length, chars, 0);
            community = new String(chars);


            startIndex = i;
            return DriverErrorCodes.NoError;
        }

        /// <summary>
        /// Only an SNMPv2c InformRequest gets a reply. SNMPv1 packets, malformed frames and other
        /// PDU types are dropped here without notice, though ProcessNextPacket still passes them on
        /// to the driver.
        /// </summary>
        private void ProcessPacket(ReceivedPacket rp)
        {
            byte[] buff;
            int buffLength;
            int startIndex;
            SNMPVERSION protocolVersion;
            string community;

            buff = rp.Data;
            buffLength = buff.GetLength(0);

            if (buffLength <= 0)
            {
                return;
            }

            startIndex = 0;
            protocolVersion = SNMPVERSION.SNMPv1;

            if (ProcessHeader(buff, buffLength, ref startIndex, ref protocolVersion) != DriverErrorCodes.NoError)
            {
                return;
            }

            if (protocolVersion != SNMPVERSION.SNMPv2c)
            {
                return;
            }

            community = string.Empty;
            if (ProcessCommunity(buff, buffLength, ref startIndex, ref community) != DriverErrorCodes.NoError)
            {
                return;
            }

            if (buffLength < startIndex + 1)
            {
                return;
            }

            if (buff[startIndex] != 0xA6) //InformRequest
            {
                return;
            }

            byte[] replyBuf = new byte[buffLength];
            Array.Copy(buff, replyBuf, buffLength);
            // Only the tag byte changes, from 0xA6 to 0xA2. The reply therefore carries the same
            // version, community and rest of the PDU, and it goes back to the sender's end point.
            replyBuf[startIndex] = 0xA2; //GetResponse
            DeviceWrite(replyBuf, (uint)buffLength, rp.RemoteEndPoint);
        }

        private void ProcessNextPacket()
        {
            ReceivedPacket rp;
            SNMPDriver parentDriver;
            object LockObj = lockThreadObject;
            bool taken = false;

            try
            {
                Monitor.Enter(LockObj, ref taken);

                /// take the data from the queue
                rp = ReceivePacketQueue.Dequeue();

                // Each packet is answered before it is handed to the parent driver, and both steps
                // run under the lock, so packets are handled one at a time.
                ProcessPacket(rp);
                parentDriver = (SNMPDriver)CommDriver;
                if (parentDriver != null)
                {
                    parentDriver.PassMessageToChannel(rp);
                }
            }
            finally
            {
                if (taken)
                {
                    Monitor.Exit(LockObj);
                }
            }
        }

        #endregion
    }
}
