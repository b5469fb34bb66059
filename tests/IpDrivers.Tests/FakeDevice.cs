using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace IpDrivers.Tests
{
    /// <summary>
    /// A device stand-in on 127.0.0.1 that a driver reaches over TCP: it takes one client at a
    /// time and converses with it until it goes; a broken or closed socket ends the serving.
    /// </summary>
    public abstract class FakeTcpDevice : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Thread thread;
        private TcpClient client;

        protected FakeTcpDevice()
        {
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>Answers the frames of one client until it closes the connection.</summary>
        protected abstract void Converse(NetworkStream stream);

        private void Serve()
        {
            try
            {
                while (true)
                    using (client = listener.AcceptTcpClient())
                        Converse(client.GetStream());
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException || ex is IOException)
            {
            }
        }

        /// <summary>The next size bytes, or null when the client closes first.</summary>
        protected static byte[] ReadAll(NetworkStream stream, int size)
        {
            var buffer = new byte[size];
            for (int read = 0; read < size;)
            {
                int count = stream.Read(buffer, read, size - read);
                if (count == 0)
                    return null;
                read += count;
            }
            return buffer;
        }

        public void Dispose()
        {
            listener.Stop();
            client?.Close();
            thread.Join(5000);
        }
    }

    /// <summary>A device stand-in on 127.0.0.1 that answers each UDP datagram to its sender.</summary>
    public abstract class FakeUdpDevice : IDisposable
    {
        private readonly UdpClient socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private readonly Thread thread;

        protected FakeUdpDevice()
        {
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        public int Port => ((IPEndPoint)socket.Client.LocalEndPoint).Port;

        protected abstract byte[] Answer(byte[] request);

        private void Serve()
        {
            try
            {
                while (true)
                {
                    IPEndPoint from = null;
                    byte[] request = socket.Receive(ref from), reply;
                    lock (this)
                        reply = Answer(request);
                    socket.Send(reply, reply.Length, from);
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
            }
        }

        public void Dispose()
        {
            socket.Close();
            thread.Join(5000);
        }
    }
}
