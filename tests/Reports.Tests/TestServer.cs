using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Opc.Ua;
using Opc.Ua.Server;

namespace Reports.Tests
{
    /// <summary>The Opc.Ua stand-in's own server (its standard nodes) on 127.0.0.1, on a free port.</summary>
    public sealed class TestServer : IDisposable
    {
        private readonly StandardServer server = new StandardServer();

        public TestServer(string applicationName)
        {
            server.Start(new ApplicationConfiguration
            {
                ApplicationName = applicationName,
                ServerConfiguration = new ServerConfiguration { BaseAddresses = { "opc.tcp://127.0.0.1:" + FreePort() } }
            });
            Url = server.GetEndpoints()[0].EndpointUrl;
        }

        public string Url { get; }

        /// <summary>The server's ServiceLevel, set on the server side.</summary>
        public byte ServiceLevel
        {
            set => ((ServerObjectState)server.CurrentInstance.DiagnosticsNodeManager.FindPredefinedNode(ObjectIds.Server, typeof(ServerObjectState))).ServiceLevel.Value = value;
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds = 20000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        public void Dispose()
        {
            server.Stop();
            server.Dispose();
        }
    }
}
