using System;
using System.IO;
using System.Net.Sockets;
using DriverCodeBase;

namespace IpDriverCodeBase
{
    /// <summary>
    /// A channel on a TCP connection to the device its TcpChannelSettings name. DeviceOpen
    /// connects within Timeout; the driver's channel sends with DeviceWrite and takes each reply
    /// with DeviceRead. A read that times out or fails closes the connection, so the next job
    /// starts on a fresh one.
    /// </summary>
    public class TcpChannel : Channel
    {
        private TcpClient client;

        public TcpChannel(CommunicationDriver driver, TcpChannelSettings settings)
            : base(driver, settings)
        {
            TcpSettings = settings;
        }

        public TcpChannelSettings TcpSettings { get; private set; }

        public override bool IsDeviceOpen()
        {
            return client != null && client.Connected;
        }

        public override bool DeviceOpen()
        {
            if (IsDeviceOpen())
                return true;
            DeviceClose();
            var connecting = new TcpClient();
            try
            {
                IAsyncResult result = connecting.BeginConnect(TcpSettings.IPAddress.Trim(), TcpSettings.Port, null, null);
                if (!result.AsyncWaitHandle.WaitOne(Timeout))
                {
                    connecting.Close();
                    return false;
                }
                connecting.EndConnect(result);
            }
            catch (SocketException)
            {
                connecting.Close();
                return false;
            }
            connecting.NoDelay = true;
            client = connecting;
            return true;
        }

        public override bool DeviceClose()
        {
            TcpClient closing = client;
            client = null;
            if (closing != null)
                closing.Close();
            return true;
        }

        public virtual bool DeviceWrite(byte[] data, uint length)
        {
            if (!IsDeviceOpen())
                return false;
            try
            {
                client.GetStream().Write(data, 0, (int)length);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
                DeviceClose();
                return false;
            }
        }

        /// <summary>
        /// Reads size bytes of reply within Timeout. The reply's offset is where the next byte
        /// goes; on a timeout or failure its ExceptionObject is set and Size holds the bytes read.
        /// </summary>
        public TcpChannelReply DeviceRead(int size)
        {
            var reply = new TcpChannelReply(0, size);
            if (!IsDeviceOpen())
            {
                reply.ExceptionObject = new IOException("The connection is closed.");
                reply.Size = 0;
                return reply;
            }
            reply.ReplyStream = client.GetStream();
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(Timeout);
            try
            {
                while (reply.offset < size)
                {
                    IAsyncResult result = reply.ReplyStream.BeginRead(reply.ReplyBuffer, reply.offset, size - reply.offset, null, reply);
                    int remaining = (int)Math.Max(0, (deadline - DateTime.UtcNow).TotalMilliseconds);
                    if (!result.AsyncWaitHandle.WaitOne(remaining))
                        throw new TimeoutException();
                    int read = reply.ReplyStream.EndRead(result);
                    if (read == 0)
                        throw new IOException("The device closed the connection.");
                    reply.offset += read;
                }
            }
            catch (Exception ex) when (ex is IOException || ex is TimeoutException || ex is ObjectDisposedException)
            {
                reply.ExceptionObject = ex;
                DeviceClose();
            }
            reply.Size = reply.offset;
            return reply;
        }
    }
}
