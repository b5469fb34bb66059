using System;
using Opc.Ua;
using Opc.Ua.Server;

namespace Platform.Tests.OpcUa
{
    /// <summary>
    /// The Opc.Ua stand-in's own server (its standard nodes) on 127.0.0.1, on a free port (named:
    /// Mono reads a URL's port 0 as no port).
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        private readonly StandardServer server = new StandardServer();

        public TestServer(string applicationName)
        {
            server.Start(new ApplicationConfiguration
            {
                ApplicationName = applicationName,
                ServerConfiguration = new ServerConfiguration { BaseAddresses = { "opc.tcp://127.0.0.1:" + TestSupport.FreePort() } }
            });
            Url = server.GetEndpoints()[0].EndpointUrl;
            HostWithPort = new Uri(Url).Authority;
        }

        public string Url { get; }

        /// <summary>"127.0.0.1:port", the host form under which a server is discovered.</summary>
        public string HostWithPort { get; }

        /// <summary>The server's ServiceLevel, set on the server side as its runtime does.</summary>
        public byte ServiceLevel
        {
            set => ((ServerObjectState)server.CurrentInstance.DiagnosticsNodeManager.FindPredefinedNode(ObjectIds.Server, typeof(ServerObjectState))).ServiceLevel.Value = value;
        }

        public void Dispose()
        {
            server.Stop();
            server.Dispose();
        }
    }
}
