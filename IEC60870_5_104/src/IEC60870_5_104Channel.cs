using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DriverCodeBase;
using DriverCodeBase.Enumerators;
using IecHelperClasses;
using IpDriverCodeBase;

namespace IEC60870_5_104
{
    /// <summary>
    /// The master's TCP connection to an outstation. DeviceOpen connects and starts data transfer
    /// (STARTDT act / con). A read job whose value has been taken starts a new pass over its
    /// station: a general interrogation for its groups, a counter interrogation for its integrated
    /// totals; every object received meanwhile (also spontaneous ones) is handed to the jobs of its
    /// group. A write sends the job's command and waits for its activation confirmation. I frames
    /// are numbered and acknowledged with an S frame; a test frame is answered.
    /// </summary>
    public class IEC60870_5_104Channel : TcpChannel
    {
        /// <summary>Whether a received frame ends an exchange (the APDUValidator checks).</summary>
        private delegate bool EndCheck(ref ReceiveItem item);

        private ushort sendSequence;
        private ushort receiveSequence;
        private int unacknowledged;

        public IEC60870_5_104Channel(CommunicationDriver driver, IEC60870_5_104ChannelSettings settings) : base(driver, settings)
        {
        }

        public override bool DeviceOpen()
        {
            if (IsDeviceOpen())
                return true;
            if (!base.DeviceOpen())
                return false;
            sendSequence = receiveSequence = 0;
            unacknowledged = 0;
            ReceiveItem item;
            if (Send(APDUFactory.StartDT()) == DriverErrorCodes.NoError && Receive(out item) == DriverErrorCodes.NoError)
            {
                APDU apdu = item.Apdu;
                if (APDUValidator.StartDTConf(ref apdu))
                    return true;
            }
            DeviceClose();
            return false;
        }

        public override DriverErrorCodes ReadJob(CommJob job, out byte[] data)
        {
            data = null;
            var iecJob = (IEC60870_5_104CommJob)job;
            var station = (IEC60870_5_104Station)job.Station;
            if (iecJob.ReceivedData == null)
            {
                CiecGroupSetGet groups = station.Groups;
                groups.ResetGroupTimestamps();
                DriverErrorCodes code = DriverErrorCodes.NoError;
                if (!groups.AllGroupsReceived())
                    code = Exchange(station, APDUFactory.GeneralInterrogation(CausesOfTrasmission.interrogated_by_station_interrogation), APDUValidator.GeneralInterrogationEnd);
                if (code == DriverErrorCodes.NoError && !groups.AllIntegratedTotalsReceived())
                    code = Exchange(station, APDUFactory.CounterInterrogation(QCCRequests.generalRequestCounter, QCCFreezes.read), APDUValidator.CountelInterrogationEnd);
                if (code != DriverErrorCodes.NoError)
                    return code;
            }
            data = iecJob.ReceivedData;
            iecJob.ReceivedData = null;
            return DriverErrorCodes.NoError;
        }

        public override DriverErrorCodes WriteJob(CommJob job)
        {
            var iecJob = (IEC60870_5_104CommJob)job;
            APDU request;
            try
            {
                request = APDUFactory.confirmedWriteJob(iecJob);
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is ArgumentException || ex is IndexOutOfRangeException || ex is NullReferenceException)
            {
                return (DriverErrorCodes)IEC60870_5_104ErrorCodes.ErrorWriteException;
            }
            return Exchange((IEC60870_5_104Station)job.Station, request, (ref ReceiveItem item) => APDUValidator.isWriteResponse(ref item, iecJob));
        }

        /// <summary>
        /// Sends a request to the station and takes frames until one ends the exchange; a negative
        /// reply or a failed receive ends it with its error.
        /// </summary>
        private DriverErrorCodes Exchange(IEC60870_5_104Station station, APDU request, EndCheck isEnd)
        {
            request.Asdu.UnitId.CommAdd = station.CommonAddress;
            DriverErrorCodes code = Send(request);
            while (code == DriverErrorCodes.NoError)
            {
                ReceiveItem item;
                code = Receive(out item);
                if (code != DriverErrorCodes.NoError || item.Apdu.Asdu == null)
                    continue;
                Store(item.Apdu);
                if (!APDUValidator.TestCommonAddress(ref item, station.CommonAddress))
                    continue;
                IEC60870_5_104ErrorCodes error;
                if (APDUValidator.GetError(ref item, out error))
                    code = (DriverErrorCodes)error;
                else if (isEnd(ref item))
                    break;
            }
            if (code == DriverErrorCodes.NoError && unacknowledged > 0)
                code = Send(APDUFactory.SType());
            return code;
        }

        /// <summary>Hands the monitored objects of a frame to the jobs of their groups.</summary>
        private void Store(APDU apdu)
        {
            List<iecInfoObj> objects;
            if (!APDUValidator.ASDUSpontaneousInputTypes(ref apdu, out objects))
                return;
            ushort commonAddress = apdu.Asdu.UnitId.CommAdd;
            foreach (IEC60870_5_104Station station in Stations.OfType<IEC60870_5_104Station>().Where(s => s.CommonAddress == commonAddress))
            {
                CiecGroupSetGet groups = station.Groups;
                foreach (iecInfoObj obj in objects)
                {
                    foreach (IEC60870_5_104CommJob job in groups.GetCommJobs(obj))
                        job.ReceivedData = obj.getValue();
                    groups.SetGroupTimestamp(obj, obj.getTimestamp());
                }
            }
        }

        /// <summary>Numbers an I frame (an S frame carries the receive number only) and sends it.</summary>
        private DriverErrorCodes Send(APDU apdu)
        {
            if (apdu.Apci.CFFormat == CFFormats.I && apdu.Asdu != null)
                apdu.Apci.SendSequenceNumber = sendSequence;
            if (apdu.Apci.CFFormat != CFFormats.U)
                apdu.Apci.ReceiveSequenceNumber = receiveSequence;
            byte[] frame = apdu.Pack();
            if (!DeviceWrite(frame, (uint)frame.Length))
                return (DriverErrorCodes)IEC60870_5_104ErrorCodes.ErrorTxWrite;
            if (apdu.Asdu != null)
                sendSequence = (ushort)((sendSequence + 1) & 0x7FFF);
            if (apdu.Apci.CFFormat != CFFormats.U)
                unacknowledged = 0;
            return DriverErrorCodes.NoError;
        }

        /// <summary>
        /// Takes one frame: start byte, length, then that many bytes. A frame that does not start
        /// with 0x68 or does not parse closes the connection (ErrorRxRead); a broken connection gives
        /// ErrorConnectionBroken and a timeout ErrorRxRead. A test frame is answered here.
        /// </summary>
        private DriverErrorCodes Receive(out ReceiveItem item)
        {
            item = null;
            TcpChannelReply head = DeviceRead(2);
            if (head.ExceptionObject != null)
                return ReadError(head);
            if (head.ReplyBuffer[0] != APCI.START || head.ReplyBuffer[1] < APCI.Size - 2)
            {
                DeviceClose();
                return (DriverErrorCodes)IEC60870_5_104ErrorCodes.ErrorRxRead;
            }
            TcpChannelReply body = DeviceRead(head.ReplyBuffer[1]);
            if (body.ExceptionObject != null)
                return ReadError(body);
            byte[] frame = head.ReplyBuffer.Concat(body.ReplyBuffer).ToArray();
            int offset = 0;
            APDU apdu;
            try
            {
                apdu = new APDU(ref frame, ref offset);
            }
            catch (ArgumentOutOfRangeException)
            {
                DeviceClose();
                return (DriverErrorCodes)IEC60870_5_104ErrorCodes.ErrorRxRead;
            }
            item = new ReceiveItem(apdu);
            if (apdu.Apci.CFFormat == CFFormats.I)
            {
                receiveSequence = (ushort)((apdu.Apci.SendSequenceNumber + 1) & 0x7FFF);
                unacknowledged++;
            }
            else if (APDUValidator.TestAct(ref apdu))
            {
                return Send(APDUFactory.TestConf());
            }
            return DriverErrorCodes.NoError;
        }

        private static DriverErrorCodes ReadError(TcpChannelReply reply)
        {
            return (DriverErrorCodes)(reply.ExceptionObject is IOException ? IEC60870_5_104ErrorCodes.ErrorConnectionBroken : IEC60870_5_104ErrorCodes.ErrorRxRead);
        }
    }
}
