using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Opc.Ua;
using Opc.Ua.Server;
using Platform.Tests;
using Platform.Tests.OpcUa;
using OPCUAUtilities;
using OPCUAViewModel;
using Utilities;
using ViewModelLib;
using Xunit;

namespace OpcUaClient.Tests
{
    /// <summary>Connections of the registry to a server on this machine.</summary>
    public class ConnectionTests
    {
        [Fact]
        public void AConnectionIsMadeAndReadsTheServersValues()
        {
            using (TestServer server = new TestServer("ReadApp"))
            {
                server.ServiceLevel = 200;
                RealTimeConnectionManagerViewModel connection = RealTimeConnectionManagerViewModel.FindOrCreate("readSession", "127.0.0.1", "ReadApp", server.Url, false);
                try
                {
                    Assert.Same(connection, RealTimeConnectionManagerViewModel.FindOrCreate("readSession", "127.0.0.1", "ReadApp", server.Url));
                    Assert.True(TestSupport.WaitFor(() => connection.SessionViewModel != null && connection.SessionViewModel.Connected));
                    // Once monitoring starts, the connection reads the redundancy values, ServiceLevel among them.
                    Assert.True(TestSupport.WaitFor(() => connection.ServiceLevel == 200));
                    Assert.Equal(RedundancySupport.None, connection.RedundancySupported);
                }
                finally
                {
                    connection.Dispose();
                }
                Assert.Null(RealTimeConnectionManagerViewModel.Find("readSession", "127.0.0.1", "ReadApp", server.Url));
            }
        }

        [Fact]
        public void AUrlWhereNoServerListensGivesTheConnectionError()
        {
            OPCUAEntityReference.StartDataSinkInterfaces();
            string url = "opc.tcp://127.0.0.1:" + TestSupport.FreePort();
            RealTimeConnectionManagerViewModel connection = RealTimeConnectionManagerViewModel.FindOrCreate("downSession", "127.0.0.1", "DownApp", url, false);
            try
            {
                Assert.Null(connection.SessionViewModel);
                // The code's own error: the hidden text 2972 (which the stand-in gives back as its number).
                Assert.Equal("2972", connection.LastMessage);
                DataSinkInterface sink = OPCUAEntityReference.GetDataSinkInterface(SysVariables.SysNames.dataSynkName);
                Assert.True(TestSupport.WaitFor(() => sink.GetVariable(SysVariables.SysNames.ServerConnectionError)?.Value is bool error && error));

                // A connection that comes up clears the error.
                using (TestServer server = new TestServer("UpApp"))
                {
                    RealTimeConnectionManagerViewModel up = RealTimeConnectionManagerViewModel.FindOrCreate("upSession", "127.0.0.1", "UpApp", server.Url, false);
                    try
                    {
                        Assert.True(TestSupport.WaitFor(() => sink.GetVariable(SysVariables.SysNames.ServerConnectionError)?.Value is bool error && !error));
                    }
                    finally
                    {
                        up.Dispose();
                    }
                }
            }
            finally
            {
                connection.Dispose();
                OPCUAEntityReference.StopDataSinkInterfaces();
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AnItemInUseGetsTheServersChangesUntilItsLastUserLetsItGo(bool byNodeId)
        {
            using (TestServer server = new TestServer("UseApp"))
            {
                string session = "useSession" + byNodeId;
                RealTimeConnectionManagerViewModel.AddSessionSettings(session, new SessionSettings { PublishingInterval = 100, FastSamplingInterval = 50 });
                // A reference to the node (by its id, or by its node text alone), kept as XML like
                // the documents keep it.
                OPCUAEntityReference reference = XmlHelper.FromXml<OPCUAEntityReference>(XmlHelper.ToXml(byNodeId
                    ? new OPCUAEntityReference("127.0.0.1", "UseApp", server.Url, null, VariableIds.Server_ServiceLevel, "ServiceLevel (UseApp)", null, null, true)
                    : new OPCUAEntityReference("127.0.0.1", "UseApp", server.Url, VariableIds.Server_ServiceLevel.ToString(), null, "ServiceLevel (UseApp)", null, null, true)));
                OPCUAEntityReference screen1 = new OPCUAEntityReference(null, "UseApp", server.Url, "Screen1", null, "Screen1", null, null, true);
                OPCUAEntityReference screen2 = new OPCUAEntityReference(null, "UseApp", server.Url, "Screen2", null, "Screen2", null, null, true);
                List<object> values = new List<object>();
                PropertyObserver<MonitoredItemViewModel> observer = null;
                try
                {
                    reference.Resolve(session, null);
                    reference.SetInUse(screen1, true);
                    reference.SetInUse(screen2, true);
                    Assert.True(TestSupport.WaitFor(() => reference.MonitoredItemViewModel != null && reference.NodeIdViewModel != null));
                    observer = new PropertyObserver<MonitoredItemViewModel>(reference.MonitoredItemViewModel)
                        .RegisterHandler(m => m.DataValue, m => { lock (values) values.Add(m.DataValue.Value); });
                    server.ServiceLevel = 10;
                    Assert.True(TestSupport.WaitFor(() => { lock (values) return values.Contains((byte)10); }));

                    // One of two users lets it go: the item stays.
                    reference.SetInUse(screen1, false);
                    Thread.Sleep(2500);
                    Assert.True(reference.MonitoredItemViewModel.IsEnabled);
                    server.ServiceLevel = 11;
                    Assert.True(TestSupport.WaitFor(() => { lock (values) return values.Contains((byte)11); }));

                    reference.SetInUse(screen2, false);
                    Assert.True(TestSupport.WaitFor(() => !reference.MonitoredItemViewModel.IsEnabled));
                    Thread.Sleep(1000);
                    server.ServiceLevel = 12;
                    Thread.Sleep(1500);
                    lock (values)
                        Assert.DoesNotContain((byte)12, values);
                }
                finally
                {
                    observer?.Dispose();
                    RealTimeConnectionManagerViewModel.Find(session, "127.0.0.1", "UseApp", server.Url)?.Dispose();
                }
            }
        }

        /// <summary>A server that refuses the first subscription asked of it, as a busy server does.</summary>
        private sealed class BusyServer : StandardServer
        {
            private int refused;

            public override ResponseHeader CreateSubscription(RequestHeader requestHeader, double requestedPublishingInterval, uint requestedLifetimeCount, uint requestedMaxKeepAliveCount, uint maxNotificationsPerPublish, bool publishingEnabled, byte priority, out uint subscriptionId, out double revisedPublishingInterval, out uint revisedLifetimeCount, out uint revisedMaxKeepAliveCount)
            {
                if (Interlocked.Exchange(ref refused, 1) == 0)
                    throw new ServiceResultException(StatusCodes.BadResourceUnavailable);
                return base.CreateSubscription(requestHeader, requestedPublishingInterval, requestedLifetimeCount, requestedMaxKeepAliveCount, maxNotificationsPerPublish, publishingEnabled, priority, out subscriptionId, out revisedPublishingInterval, out revisedLifetimeCount, out revisedMaxKeepAliveCount);
            }
        }

        [Fact]
        public void ASubscriptionTheServerRefusedIsAskedForAgainAndMonitoringStarts()
        {
            using (BusyServer server = new BusyServer())
            {
                server.Start(new ApplicationConfiguration
                {
                    ApplicationName = "BusyApp",
                    ServerConfiguration = new ServerConfiguration { BaseAddresses = { "opc.tcp://127.0.0.1:" + TestSupport.FreePort() } }
                });
                ((ServerObjectState)server.CurrentInstance.DiagnosticsNodeManager.FindPredefinedNode(ObjectIds.Server, typeof(ServerObjectState))).ServiceLevel.Value = 200;
                string url = server.GetEndpoints()[0].EndpointUrl;
                RealTimeConnectionManagerViewModel connection = RealTimeConnectionManagerViewModel.FindOrCreate("busySession", "127.0.0.1", "BusyApp", url, false);
                try
                {
                    // Monitoring reads the redundancy values, the server's ServiceLevel among them.
                    Assert.True(TestSupport.WaitFor(() => connection.ServiceLevel == 200));
                }
                finally
                {
                    connection.Dispose();
                    server.Stop();
                }
            }
        }

        [Fact]
        public void OnlyAForcedCleanRemovesAConnectionRegisteredJustNow()
        {
            string url = "opc.tcp://127.0.0.1:" + TestSupport.FreePort();
            RealTimeConnectionManagerViewModel connection = RealTimeConnectionManagerViewModel.FindOrCreate("cleanSession", "127.0.0.1", "CleanApp", url);

            RealTimeConnectionManagerViewModel.CleanDeadConnections(false);
            Assert.Same(connection, RealTimeConnectionManagerViewModel.Find("cleanSession", "127.0.0.1", "CleanApp", url));

            RealTimeConnectionManagerViewModel.CleanDeadConnections(true);
            Assert.Null(RealTimeConnectionManagerViewModel.Find("cleanSession", "127.0.0.1", "CleanApp", url));
            Assert.DoesNotContain(connection, RealTimeConnectionManagerViewModel.listActiveRealTimeConnectionManagers);
        }

        [Fact]
        public void ASecondManagerOfTheSameNameIsRefusedAndNotListed()
        {
            string url = "opc.tcp://127.0.0.1:" + TestSupport.FreePort();
            RealTimeConnectionManagerViewModel connection = new RealTimeConnectionManagerViewModel("twinSession", "127.0.0.1", "TwinApp", url);
            try
            {
                Assert.Throws<System.ArgumentException>(() => new RealTimeConnectionManagerViewModel("twinSession", "127.0.0.1", "TwinApp", url));
                Assert.Single(RealTimeConnectionManagerViewModel.listActiveRealTimeConnectionManagers, m => m.AppName == "TwinApp");
            }
            finally
            {
                connection.Dispose();
            }
        }

        [Fact]
        public void ALostServerIsReplacedByItsBackupAndTheItemsInUseFollow()
        {
            using (TestServer backup = new TestServer("RedApp"))
            {
                SessionSettings settings = new SessionSettings { PublishingInterval = 100, FastSamplingInterval = 50 };
                settings.MapAppNameSettings.Add("RedApp", new AppNameSettings(settings) { BackupHostName = backup.HostWithPort });
                RealTimeConnectionManagerViewModel.AddSessionSettings("redSession", settings);
                TestServer primary = new TestServer("RedApp");
                RealTimeConnectionManagerViewModel connection = RealTimeConnectionManagerViewModel.FindOrCreate("redSession", "127.0.0.1", "RedApp", primary.Url, false);
                OPCUAEntityReference reference = new OPCUAEntityReference("127.0.0.1", "RedApp", primary.Url, null, VariableIds.Server_ServiceLevel, "ServiceLevel", null, null, true);
                OPCUAEntityReference screen = new OPCUAEntityReference(null, "RedApp", primary.Url, "Screen1", null, "Screen1", null, null, true);
                try
                {
                    Assert.True(TestSupport.WaitFor(() => connection.SessionViewModel != null && connection.SessionViewModel.Connected));
                    reference.Resolve("redSession", null);
                    reference.SetInUse(screen, true);
                    primary.ServiceLevel = 100;
                    Assert.True(TestSupport.WaitFor(() => reference.MonitoredItemViewModel?.DataValue?.Value is byte level && level == 100));

                    primary.Dispose();

                    Assert.True(TestSupport.WaitFor(() => connection.HostName == backup.HostWithPort && connection.SessionViewModel.Connected));
                    backup.ServiceLevel = 50;
                    Assert.True(TestSupport.WaitFor(() => reference.MonitoredItemViewModel?.DataValue?.Value is byte level && level == 50));
                }
                finally
                {
                    connection.Dispose();
                    primary.Dispose();
                }
            }
        }
    }
}
