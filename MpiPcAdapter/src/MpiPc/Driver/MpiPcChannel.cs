/*
 * Manages a serial channel to an MPI PC adapter by opening and closing the adapter line and by
 * setting up and tearing down per-station connections over it. OpenDevice opens the serial port
 * and runs a create-line exchange. EstablishConnection then claims a local handle from a 64-entry
 * table and runs a three-step connect exchange, counting connections in activeConnections.
 * CloseConnection and TryReleaseConnection undo one connection. ReleaseStations closes every
 * station connection of the channel and then the line itself.
 */
namespace MpiPc.Driver
{
    internal partial class MpiPcChannel : SerialDriverCodeBase.SerialChannel, System.IDisposable
    {
        private Framing.FrameWriter connectionTable;
        /// <summary>
        /// An entry of true means the handle is free. TryAcquireHandle sets an entry to false and
        /// ReserveHandle sets it back to true.
        /// </summary>
        private bool[] handleInUse;
        private object handleLock;
        private byte[] receiveBuffer;
        private byte[] receiveBytes;
        private byte[] frameBuffer;
        private byte[] responseBuffer;
        private uint timeoutTicks;
        private uint retryCount;
        private bool escapePending;
        private bool dleReceived;
        private bool frameEnded;
        private bool hasFault;
        private bool isBusy;
        private byte frameType;
        private ushort frameLength;
        private bool isTokenHeld;
        private int sequenceNumber;
        private byte lastByte;
        private MpiPcAdapter.AdapterTypes adapterType;
        private int openAttempts;
        private int pollIndex;
        /// <summary>
        /// Set only after the whole create-line exchange in OpenDevice succeeds, and cleared by
        /// ReleaseStations.
        /// </summary>
        private bool deviceOpenState;
        /// <summary>
        /// Counts connections that passed the first connect step; CloseConnection never lets it
        /// drop below zero.
        /// </summary>
        private uint activeConnections;
        private DriverCodeBase.Enumerators.DriverErrorCodes lastError;
        private bool isAwaitingReply;
        private bool isReceiving;
        private bool disposing;
        private byte pcMpiId;
        private MpiPcAdapter.MpiNetworkBitRates networkBitRate;
        private bool onlyMasterValue;
        private byte highestAddressValue;

        public MpiPcChannel(
            DriverCodeBase.CommunicationDriver j,
            MpiPcAdapter.MpiPcAdapterChannelSettings s
        )
            : base(j, (SerialDriverCodeBase.SerialChannelSettings)s)
        {
            // Settings are copied from s and every handle starts free, but the adapter type is
            // fixed here rather than taken from the settings.
            connectionTable = new Framing.FrameWriter();
            handleInUse = new bool[64];
            handleLock = new object();
            receiveBuffer = new byte[512];
            receiveBytes = new byte[512];
            adapterType = MpiPcAdapter.AdapterTypes.SIEMENS_6ES7972_0CA21_0XA0;
            pcMpiId = s.PcMpiID;
            networkBitRate = s.MpiNetworkBitRate;
            onlyMasterValue = s.PcOnlyMaster;
            highestAddressValue = s.HighestStationAddress;
            isTokenHeld = false;
            InitializeHandleTable();
        }

        /// <summary>
        /// Marks all 64 handles free, so a later call also frees handles that open connections
        /// still hold.
        /// </summary>
        public void InitializeHandleTable()
        {
            for (int j = 0; j < 64; j++)
            {
                handleInUse[j] = true;
            }
        }

        /// <summary>
        /// Takes the lowest free handle other than the incoming value of j and writes it back into
        /// j. For example, with handles 0 and 1 free and j = 0, handle 1 is taken. Returns false
        /// and leaves j unchanged when no other handle is free.
        /// </summary>
        public bool TryAcquireHandle(ref byte j)
        {
            lock (handleLock)
            {
                for (byte s = 0; s < 64; s++)
                {
                    if (handleInUse[s] && s != j)
                    {
                        j = s;
                        handleInUse[s] = false;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Frees handle j and always returns true, whether or not the handle was already free; a
        /// value of 64 or more throws IndexOutOfRangeException.
        /// </summary>
        public bool ReserveHandle(byte j)
        {
            if (handleInUse[j])
            {
                return true;
            }
            handleInUse[j] = true;
            return true;
        }

        public bool OpenDevice()
        {
            // An already open channel returns true at once without repeating the handshake.
            if (deviceOpenState)
            {
                return deviceOpenState;
            }
            // A port still open from earlier is closed so the handshake starts on a freshly opened
            // port.
            if (base.IsDeviceOpen())
            {
                base.DeviceClose();
            }
            if (!base.DeviceOpen())
            {
                return deviceOpenState;
            }
            // Waits for readiness, sends create-line, expects the byte 16, then the create-line
            // response; the first failing step ends the chain.
            if (WaitForResponse()
                && SendCreateLine()
                && ExpectByte(16)
                && ExpectResponse(
                    MpiPcAdapter.MpiResponses.MPI_CREATELINE_RESP,
                    null,
                    null
                ))
            {
                deviceOpenState = true;
            }
            // After any failed step the port is closed again before false is returned.
            if (!deviceOpenState)
            {
                base.DeviceClose();
            }
            return deviceOpenState;
        }

        public bool ReleaseStations()
        {
            // Cleared first, so a later OpenDevice runs the full handshake again.
            deviceOpenState = false;
            // Only stations that are ConnectionInfo instances are closed; other stations are
            // skipped.
            foreach (DriverCodeBase.Station station in CommDriver.GetChannelStations(this))
            {
                Connection.ConnectionInfo s = station as Connection.ConnectionInfo;
                if (s != null)
                {
                    CloseConnection(s);
                }
            }
            // The close-line result is ignored, and the method reports true even when the adapter
            // does not answer.
            if (WaitForResponse() && SendCloseLine() && ExpectByte(16))
            {
                ExpectResponse(
                    MpiPcAdapter.MpiResponses.MPI_CLOSELINE_RESP,
                    null,
                    null
                );
            }
            return true;
        }

        public bool EstablishConnection(Connection.ConnectionInfo j)
        {
            if (j.ConnEstablished)
            {
                return j.ConnEstablished;
            }
            // Because s starts at 0, TryAcquireHandle never hands out handle 0 here.
            byte s = 0;
            if (!TryAcquireHandle(ref s))
            {
                return false;
            }
            j.LocalHandle = s;
            // If the first request cannot be sent, nothing is closed; only the handle is freed
            // below.
            if (SendConnectRequest(j, 1U))
            {
                if (!ExpectResponse(
                    MpiPcAdapter.MpiResponses.MPI_CREATECONN1_RESP,
                    j,
                    null
                ))
                {
                    // ConnEstablished is still false here, so CloseConnection does nothing, and
                    // the whole line is released when no other connection is active.
                    TryReleaseConnection(j);
                }
                else
                {
                    // Marked established and counted after step one, so later TryReleaseConnection
                    // calls run a real close exchange and decrement the count.
                    j.ConnEstablished = true;
                    activeConnections++;
                    if (SendConnectRequest(j, 2U))
                    {
                        if (!ExpectResponse(
                            MpiPcAdapter.MpiResponses.MPI_CREATECONN2_RESP,
                            j,
                            null
                        ))
                        {
                            TryReleaseConnection(j);
                        }
                        else if (SendConnectRequest(j, 3U))
                        {
                            // Step three expects two replies in order, an acknowledgement and then
                            // the third create response, before the channel sends its own
                            // acknowledgement.
                            if (!ExpectResponse(
                                MpiPcAdapter.MpiResponses.MPI_ACKMSG_RESP,
                                j,
                                null
                            ))
                            {
                                TryReleaseConnection(j);
                            }
                            else if (!ExpectResponse(
                                MpiPcAdapter.MpiResponses.MPI_CREATECONN3_RESP,
                                j,
                                null
                            ))
                            {
                                TryReleaseConnection(j);
                            }
                            else if (!SendConnectionAck(j))
                            {
                                TryReleaseConnection(j);
                            }
                            else
                            {
                                j.ConnEstablished = true;
                            }
                        }
                        else
                        {
                            TryReleaseConnection(j);
                        }
                    }
                    else
                    {
                        TryReleaseConnection(j);
                    }
                }
            }
            // The local handle is freed again on any failure. Freeing a handle that is already free
            // has no effect.
            if (!j.ConnEstablished)
            {
                ReserveHandle(j.LocalHandle);
            }
            return j.ConnEstablished;
        }

        public void TryReleaseConnection(Connection.ConnectionInfo j)
        {
            // After a successful close, the line is released only if no active connections remain
            // (uint.MinValue is 0). A failed close releases the line and all stations regardless.
            if (CloseConnection(j))
            {
                if (activeConnections == uint.MinValue)
                {
                    ReleaseStations();
                }
                return;
            }
            ReleaseStations();
        }

        public bool CloseConnection(Connection.ConnectionInfo j)
        {
            if (!j.ConnEstablished)
            {
                return true;
            }
            // Local state is cleared and the local handle is freed before anything is sent.
            // Bookkeeping is therefore released even if the close exchange with the adapter fails.
            j.ConnEstablished = false;
            if (activeConnections > uint.MinValue)
            {
                activeConnections--;
            }
            j.SeqNumber = 0;
            ReserveHandle(j.LocalHandle);
            // Waits, sends the close request, expects the byte 16, then the close response; any
            // failing step returns false.
            if (!WaitForResponse())
            {
                return false;
            }
            if (!SendCloseConnection(j))
            {
                return false;
            }
            if (!ExpectByte(16))
            {
                return false;
            }
            return ExpectResponse(
                MpiPcAdapter.MpiResponses.MPI_CLOSECONN_RESP,
                j,
                null
            );
        }
    }
}
