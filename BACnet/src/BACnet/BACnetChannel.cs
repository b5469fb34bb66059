using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DriverCodeBase;
using DriverCodeBase.Enumerators;
using IpDriverCodeBase;
using static BACnet.BACnetEnums;

namespace BACnet
{
    /// <summary>
    /// The BACnet/IP UDP port of the driver. A read is a confirmed ReadProperty request to the
    /// job's device, answered by a ComplexACK with the value; a write a WriteProperty request,
    /// answered by a SimpleACK. Each request has its invoke id; the reply is read from the receive
    /// queue within Timeout. An Error, Reject or Abort reply gives the driver's error code.
    /// </summary>
    public class BACnetChannel : UdpChannel
    {
        private byte invokeId;

        public BACnetChannel(CommunicationDriver driver, BACnetChannelSettings settings) : base(driver, settings, true)
        {
        }

        public override bool DeviceOpen()
        {
            if (IsDeviceOpen())
                return true;
            return base.DeviceOpen() && BeginDeviceRead(0);
        }

        public override DriverErrorCodes ReadJob(CommJob job, out byte[] data)
        {
            data = null;
            var bacnetJob = (BACnetCommJob)job;
            APDU reply;
            DriverErrorCodes code = Request(bacnetJob, ConfirmedService.READ_PROPERTY, null, out reply);
            if (code != DriverErrorCodes.NoError)
                return code;
            // ObjectId, Property, [Index], opening tag 3, the value, (closing tag 3, not listed).
            ServiceTag value = reply.ServiceRequest.List.SkipWhile(t => !(t.isOpening && t.ContextTag == 3)).Skip(1).FirstOrDefault(t => t.ContextTag < 0);
            if (reply.PduType != BACnetPDU.COMPLEX_ACK || value == null)
                return (DriverErrorCodes)BACnetErrorCodes.ErrorProtocolError;
            if (value.ApplicationTag == BACnetApplicationTag.BIT_STRING || value.ApplicationTag == BACnetApplicationTag.BOOLEAN)
                data = value.ApplicationTag == BACnetApplicationTag.BOOLEAN ? value.Data : (byte[])value.Value;
            else
            {
                try
                {
                    data = CommJob.ToJobData(job.TagsList[0], value.Value);
                }
                catch (Exception ex) when (ex is OverflowException || ex is InvalidCastException || ex is FormatException)
                {
                    return (DriverErrorCodes)BACnetErrorCodes.ErrorInvalidDataType;
                }
            }
            return DriverErrorCodes.NoError;
        }

        public override DriverErrorCodes WriteJob(CommJob job)
        {
            var bacnetJob = (BACnetCommJob)job;
            if (bacnetJob.PropertyType == null)
                return (DriverErrorCodes)BACnetErrorCodes.ErrorInvalidDataType;
            ServiceTag value;
            try
            {
                value = ServiceTag.FromValue(bacnetJob.PropertyType.Value, job.WriteValue);
            }
            catch (Exception ex) when (ex is OverflowException || ex is InvalidCastException || ex is FormatException)
            {
                return (DriverErrorCodes)BACnetErrorCodes.ErrorValueOutOfRange;
            }
            APDU reply;
            DriverErrorCodes code = Request(bacnetJob, ConfirmedService.WRITE_PROPERTY, value, out reply);
            if (code == DriverErrorCodes.NoError && reply.PduType != BACnetPDU.SIMPLE_ACK)
                return (DriverErrorCodes)BACnetErrorCodes.ErrorProtocolError;
            return code;
        }

        /// <summary>
        /// Sends ReadProperty or WriteProperty (with value) for the job's property to its device
        /// and waits for the reply of the same invoke id from it.
        /// </summary>
        private DriverErrorCodes Request(BACnetCommJob job, ConfirmedService service, ServiceTag value, out APDU reply)
        {
            reply = null;
            if (!job.IsValid)
                return (DriverErrorCodes)BACnetErrorCodes.ErrorUnknownProperty;
            BACnetStationSettings station = ((BACnetStation)job.Station).DeviceSettings;
            IPEndPoint device;
            try
            {
                device = new IPEndPoint(Dns.GetHostAddresses(station.DeviceHostName.Trim()).First(a => a.AddressFamily == AddressFamily.InterNetwork), station.DevicePort);
            }
            catch (Exception ex) when (ex is SocketException || ex is InvalidOperationException || ex is ArgumentException || ex is NullReferenceException)
            {
                return (DriverErrorCodes)BACnetErrorCodes.ErrorTxWrite;
            }

            var npdu = new NPDU(service);
            APDU request = npdu.Apdu;
            request.InvokeId = ++invokeId;
            request.ServiceRequest.Add(ServiceTag.Context(0, job.ObjectId.valueUint, true));
            request.ServiceRequest.Add(ServiceTag.Context(1, (uint)job.Property));
            if (job.ArrayIndex.HasValue)
                request.ServiceRequest.Add(ServiceTag.Context(2, job.ArrayIndex.Value));
            if (value != null)
            {
                request.ServiceRequest.Add(new ServiceTag(3) { isOpening = true });
                request.ServiceRequest.Add(value);
                request.ServiceRequest.Add(new ServiceTag(3) { isClosing = true });
            }
            byte[] frame = new BACnetIPFrame(npdu).Pack();
            DateTime deadline;
            if (!SendRequest(frame, device, out deadline))
                return (DriverErrorCodes)BACnetErrorCodes.ErrorTxWrite;

            while (true)
            {
                ReceivedPacket packet = TakePacketFrom(device, deadline);
                if (packet == null)
                    return (DriverErrorCodes)BACnetErrorCodes.ErrorBACnetTimeOut;
                var received = new BACnetIPFrame();
                byte[] bytes = packet.Data;
                int offset = 0;
                try
                {
                    received.Expand(ref bytes, ref offset);
                }
                catch (InvalidDataException)
                {
                    return (DriverErrorCodes)BACnetErrorCodes.ErrorProtocolError;
                }
                reply = received.Npdu.Apdu;
                if (reply.PduType == BACnetPDU.UNCONFIRMED_REQUEST || reply.PduType == BACnetPDU.CONFIRMED_REQUEST)
                    continue;
                if (reply.InvokeId != request.InvokeId)
                    return (DriverErrorCodes)BACnetErrorCodes.ErrorUnexpectedInvokeId;
                if (reply.PduType == BACnetPDU.ERROR)
                    return (DriverErrorCodes)ErrorOf(reply);
                if (reply.PduType == BACnetPDU.REJECT || reply.PduType == BACnetPDU.ABORT)
                    return (DriverErrorCodes)BACnetErrorCodes.ErrorProtocolError;
                return DriverErrorCodes.NoError;
            }
        }

        /// <summary>The driver's code for the error code (the second enumerated value) of an Error PDU.</summary>
        private static BACnetErrorCodes ErrorOf(APDU reply)
        {
            ServiceTag code = reply.ServiceRequest.List.Where(t => t.ApplicationTag == BACnetApplicationTag.ENUMERATED).Skip(1).FirstOrDefault();
            switch (code == null ? 0u : (uint)code.Value)
            {
                case (uint)ErrorCode.UNKNOWN_OBJECT:
                case (uint)ErrorCode.UNKNOWN_PROPERTY: return BACnetErrorCodes.ErrorUnknownProperty;
                case (uint)ErrorCode.WRITE_ACCESS_DENIED: return BACnetErrorCodes.ErrorWriteAccessDenied;
                case (uint)ErrorCode.VALUE_OUT_OF_RANGE: return BACnetErrorCodes.ErrorValueOutOfRange;
                case (uint)ErrorCode.INVALID_DATA_TYPE: return BACnetErrorCodes.ErrorInvalidDataType;
                default: return BACnetErrorCodes.ErrorProtocolError;
            }
        }
    }
}
