using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using DriverCodeBase;

namespace IpDriverCodeBase
{
    /// <summary>
    /// A channel on a UDP socket bound to UdpChannelLocalHostPort. After BeginDeviceRead, each
    /// datagram received goes into ReceivePacketQueue (under lockThreadObject), NewDataToAnlyze
    /// is set and the next receive starts. DeviceWrite sends a datagram to a device.
    /// </summary>
    public class UdpChannel : Channel
    {
        private const int MaxDatagram = 65507;
        private readonly byte[] receiveBuffer = new byte[MaxDatagram];
        private Socket socket;

        public readonly Queue<ReceivedPacket> ReceivePacketQueue = new Queue<ReceivedPacket>();

        /// <summary>broadcast lets the channel send to broadcast addresses.</summary>
        public UdpChannel(CommunicationDriver driver, UdpChannelSettings settings, bool broadcast)
            : base(driver, settings)
        {
            UdpChannelLocalHostPort = settings.LocalHostPort;
            EnableBroadcast = broadcast;
        }

        /// <summary>A channel without settings; its port is set by the caller.</summary>
        public UdpChannel(CommunicationDriver driver)
            : base(driver, null)
        {
        }

        public int UdpChannelLocalHostPort { get; set; }

        public bool EnableBroadcast { get; set; }

        public override bool IsDeviceOpen()
        {
            return socket != null;
        }

        public override bool DeviceOpen()
        {
            if (IsDeviceOpen())
                return true;
            var opening = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                opening.EnableBroadcast = EnableBroadcast;
                opening.Bind(new IPEndPoint(IPAddress.Any, UdpChannelLocalHostPort));
            }
            catch (SocketException)
            {
                opening.Close();
                return false;
            }
            socket = opening;
            return true;
        }

        public override bool DeviceClose()
        {
            Socket closing = socket;
            socket = null;
            if (closing != null)
                closing.Close();
            return true;
        }

        /// <summary>Starts receiving a datagram into the receive buffer from offset on.</summary>
        public bool BeginDeviceRead(int offset)
        {
            Socket open = socket;
            if (open == null)
                return false;
            EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
            try
            {
                open.BeginReceiveFrom(receiveBuffer, offset, receiveBuffer.Length - offset, SocketFlags.None, ref remote, ReceiveCallback, open);
                return true;
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
                return false;
            }
        }

        private void ReceiveCallback(IAsyncResult result)
        {
            var open = (Socket)result.AsyncState;
            EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
            int count;
            try
            {
                count = open.EndReceiveFrom(result, ref remote);
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (SocketException)
            {
                // An ICMP "port unreachable" for an earlier send ends this receive; keep listening.
                if (open == socket)
                    BeginDeviceRead(0);
                return;
            }
            byte[] data = new byte[count];
            Array.Copy(receiveBuffer, data, count);
            lock (lockThreadObject)
                ReceivePacketQueue.Enqueue(new ReceivedPacket(data, (IPEndPoint)remote));
            NewDataToAnlyze.Set();
            if (open == socket)
                BeginDeviceRead(0);
        }

        /// <summary>
        /// Sends a request datagram to a device after dropping the packets received so far; false
        /// when it cannot be sent. The reply is due by deadline, Timeout after the send.
        /// </summary>
        protected bool SendRequest(byte[] frame, EndPoint to, out DateTime deadline)
        {
            deadline = DateTime.MinValue;
            lock (lockThreadObject)
                ReceivePacketQueue.Clear();
            NewDataToAnlyze.Reset();
            if (!DeviceWrite(frame, (uint)frame.Length, to))
                return false;
            deadline = DateTime.UtcNow.AddMilliseconds(Timeout);
            return true;
        }

        /// <summary>
        /// Takes the next received packet that came from the given end point (others are dropped),
        /// waiting until the deadline; null when none came in time.
        /// </summary>
        protected ReceivedPacket TakePacketFrom(EndPoint from, DateTime deadline)
        {
            while (true)
            {
                ReceivedPacket packet = null;
                lock (lockThreadObject)
                {
                    if (ReceivePacketQueue.Count > 0)
                        packet = ReceivePacketQueue.Dequeue();
                    else
                        NewDataToAnlyze.Reset();
                }
                if (packet == null)
                {
                    TimeSpan left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !NewDataToAnlyze.WaitOne(left))
                        return null;
                }
                else if (packet.RemoteEndPoint.Equals(from))
                    return packet;
            }
        }

        public virtual bool DeviceWrite(byte[] data, uint length, EndPoint remoteEndPoint)
        {
            Socket open = socket;
            if (open == null)
                return false;
            try
            {
                return open.SendTo(data, 0, (int)length, SocketFlags.None, remoteEndPoint) == (int)length;
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
                return false;
            }
        }
    }
}
