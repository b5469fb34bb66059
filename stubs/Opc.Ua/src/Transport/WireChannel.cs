// Stand-in for the OPC UA .NET stack: the stand-in's own loopback TCP protocol. A frame is a
// 4-byte length followed by values written by WireEncoder. A client sends
// ("Request", id, service, args) and gets ("Response", id, status, text, results); the server
// pushes ("Publish", subscriptionId, NotificationMessage) for its subscriptions.
// An endpoint URL opc.tcp://host:port/path names the TCP port on that host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Opc.Ua
{
    internal static class EndpointAddress
    {
        /// <summary>
        /// The host, port and path ("/..." or empty) of an opc.tcp URL (port 4840 when none is
        /// given; 0 asks for a free port).
        /// </summary>
        public static void Parse(string url, out string host, out int port, out string path)
        {
            string prefix = Utils.UriSchemeOpcTcp + "://";
            if (string.IsNullOrEmpty(url) || !url.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                throw new ServiceResultException(StatusCodes.BadTcpEndpointUrlInvalid, "Not an opc.tcp endpoint URL: " + url);
            string authority = url.Substring(prefix.Length);
            int slash = authority.IndexOf('/');
            path = slash < 0 ? string.Empty : authority.Substring(slash);
            if (slash >= 0)
                authority = authority.Substring(0, slash);
            int colon = authority.LastIndexOf(':');
            host = authority;
            port = 4840;
            if (colon > authority.LastIndexOf(']'))
            {
                host = authority.Substring(0, colon);
                if (!int.TryParse(authority.Substring(colon + 1), out port) || port < 0 || port > 65535)
                    throw new ServiceResultException(StatusCodes.BadTcpEndpointUrlInvalid, "Invalid port in endpoint URL: " + url);
            }
            host = host.Trim('[', ']');
            if (host.Length == 0)
                throw new ServiceResultException(StatusCodes.BadTcpEndpointUrlInvalid, "No host in endpoint URL: " + url);
        }

        /// <summary>localhost and the loopback names resolve to 127.0.0.1; other names through DNS.</summary>
        public static IPAddress[] Resolve(string host)
        {
            IPAddress address;
            if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase))
                return new[] { IPAddress.Loopback };
            if (IPAddress.TryParse(host, out address))
                return new[] { address };
            return Array.FindAll(Dns.GetHostAddresses(host), a => a.AddressFamily == AddressFamily.InterNetwork);
        }
    }

    internal sealed class WireChannel : IDisposable
    {
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly object writeLock = new object();
        private Thread reader;
        private int closed;

        public WireChannel(TcpClient client)
        {
            this.client = client;
            client.NoDelay = true;
            stream = client.GetStream();
        }

        public event Action<object[]> MessageReceived;
        public event Action<WireChannel> Closed;

        public bool IsOpen => closed == 0;
        public object Tag { get; set; }

        /// <summary>Connects to the endpoint; BadNotConnected when nothing listens there.</summary>
        public static WireChannel Connect(string endpointUrl, int timeout)
        {
            string host;
            int port;
            EndpointAddress.Parse(endpointUrl, out host, out port, out _);
            Exception last = null;
            IPAddress[] addresses;
            try
            {
                addresses = EndpointAddress.Resolve(host);
            }
            catch (Exception e)
            {
                throw new ServiceResultException(StatusCodes.BadNotConnected, "Cannot resolve host " + host + ": " + e.Message, e);
            }
            foreach (IPAddress address in addresses)
            {
                var client = new TcpClient(address.AddressFamily);
                try
                {
                    IAsyncResult connecting = client.BeginConnect(address, port, null, null);
                    if (!connecting.AsyncWaitHandle.WaitOne(timeout > 0 ? timeout : 15000))
                        throw new TimeoutException("Connect timed out.");
                    client.EndConnect(connecting);
                    return new WireChannel(client);
                }
                catch (Exception e)
                {
                    last = e;
                    client.Close();
                }
            }
            throw new ServiceResultException(StatusCodes.BadNotConnected, "No server at " + endpointUrl + (last == null ? string.Empty : ": " + last.Message), last);
        }

        public void Start()
        {
            reader = new Thread(ReadLoop) { IsBackground = true, Name = "Opc.Ua channel" };
            reader.Start();
        }

        public void Send(params object[] values)
        {
            byte[] payload = WireEncoder.Encode(values);
            byte[] length = BitConverter.GetBytes(payload.Length);
            lock (writeLock)
            {
                if (!IsOpen)
                    throw new ServiceResultException(StatusCodes.BadConnectionClosed, "The connection is closed.");
                try
                {
                    stream.Write(length, 0, 4);
                    stream.Write(payload, 0, payload.Length);
                    stream.Flush();
                }
                catch (Exception e)
                {
                    Close();
                    throw new ServiceResultException(StatusCodes.BadConnectionClosed, "The connection was lost: " + e.Message, e);
                }
            }
        }

        private void ReadLoop()
        {
            try
            {
                var header = new byte[4];
                while (IsOpen)
                {
                    if (!ReadFully(header))
                        break;
                    int length = BitConverter.ToInt32(header, 0);
                    if (length < 0 || length > 64 * 1024 * 1024)
                        break;
                    var payload = new byte[length];
                    if (!ReadFully(payload))
                        break;
                    object[] message;
                    try
                    {
                        message = WireEncoder.Decode(payload);
                    }
                    catch (Exception e)
                    {
                        Utils.Trace(e, "Undecodable message dropped.");
                        continue;
                    }
                    MessageReceived?.Invoke(message);
                }
            }
            catch (Exception)
            {
                // the peer went away
            }
            Close();
        }

        private bool ReadFully(byte[] buffer)
        {
            int offset = 0;
            while (offset < buffer.Length)
            {
                int read = stream.Read(buffer, offset, buffer.Length - offset);
                if (read <= 0)
                    return false;
                offset += read;
            }
            return true;
        }

        public void Close()
        {
            if (Interlocked.Exchange(ref closed, 1) != 0)
                return;
            try { client.Close(); } catch (Exception) { }
            Closed?.Invoke(this);
        }

        public void Dispose() => Close();
    }

    /// <summary>The client end: requests wait for their response; pushed notifications go to a handler.</summary>
    internal sealed class ClientChannel : IDisposable
    {
        private sealed class Pending
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public object[] Response;
        }

        private readonly WireChannel channel;
        private readonly Dictionary<uint, Pending> pending = new Dictionary<uint, Pending>();
        private uint nextId;

        public ClientChannel(string endpointUrl, int timeout)
        {
            EndpointUrl = endpointUrl;
            channel = WireChannel.Connect(endpointUrl, timeout);
            channel.MessageReceived += OnMessage;
            channel.Closed += OnClosed;
            channel.Start();
        }

        public string EndpointUrl { get; }
        public bool IsOpen => channel.IsOpen;
        public int OperationTimeout { get; set; } = 120000;

        public event Action<uint, NotificationMessage> Notification;
        public event Action Closed;

        /// <summary>Calls a service; a bad status from the server becomes a ServiceResultException.</summary>
        public object[] Call(string service, params object[] args)
        {
            var request = new Pending();
            uint id;
            lock (pending)
            {
                if (!channel.IsOpen)
                    throw new ServiceResultException(StatusCodes.BadNotConnected, "Not connected to " + EndpointUrl);
                id = ++nextId;
                pending[id] = request;
            }
            try
            {
                channel.Send("Request", id, service, args);
                if (!request.Done.WaitOne(OperationTimeout))
                    throw new ServiceResultException(StatusCodes.BadTimeout, service + " timed out.");
            }
            finally
            {
                lock (pending)
                    pending.Remove(id);
            }
            object[] response = request.Response;
            if (response == null)
                throw new ServiceResultException(StatusCodes.BadConnectionClosed, "The connection to " + EndpointUrl + " was closed.");
            var status = (StatusCode)response[2];
            if (StatusCode.IsBad(status))
                throw new ServiceResultException(new ServiceResult(status, new LocalizedText(response[3] as string)));
            return (object[])response[4] ?? new object[0];
        }

        private void OnMessage(object[] message)
        {
            string kind = message.Length > 0 ? message[0] as string : null;
            if (kind == "Response")
            {
                Pending request;
                lock (pending)
                    pending.TryGetValue((uint)message[1], out request);
                if (request != null)
                {
                    request.Response = message;
                    request.Done.Set();
                }
            }
            else if (kind == "Publish")
            {
                try
                {
                    Notification?.Invoke((uint)message[1], (NotificationMessage)message[2]);
                }
                catch (Exception e)
                {
                    Utils.Trace(e, "Notification handler failed.");
                }
            }
        }

        private void OnClosed(WireChannel closedChannel)
        {
            lock (pending)
            {
                foreach (Pending request in pending.Values)
                    request.Done.Set();
            }
            Closed?.Invoke();
        }

        public void Dispose() => channel.Close();
    }
}
