using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DevExpress.Xpo.DB;
using DorsaNex;
using Opc.Ua;
using Opc.Ua.Client;
using Opc.Ua.Server;
using UFUAModel;
using Xunit;
using Session = Opc.Ua.Client.Session;
using AccessLevels = Opc.Ua.AccessLevels;
using Subscription = Opc.Ua.Client.Subscription;
using MonitoredItem = Opc.Ua.Client.MonitoredItem;
using Platform.Tests;

namespace Alarms.Tests
{
    /// <summary>
    /// An alarm source in an OPC UA server, set up as 062 sets one up (CreateAlarmSource,
    /// ApplyAlarmThreshold, a tag whose changes are passed to UpdateAlarmStatus), reached by a
    /// client over the stand-in's loopback protocol. (062 itself adds no threshold while the
    /// licence refuses: its alarm count limit is the licensed quantity, 0.)
    /// </summary>
    sealed class AlarmServer : StandardServer
    {
        public sealed class Manager : CustomNodeManager2
        {
            private readonly string folder;
            public SourceState Source;
            public AlarmConditionState Condition;
            public BaseDataVariableState<double> Tag;

            public Manager(IServerInternal server, ApplicationConfiguration configuration, string folder) : base(server, configuration, "urn:alarms-test")
            {
                this.folder = folder;
            }

            public override void CreateAddressSpace(IDictionary<NodeId, IList<IReference>> externalReferences)
            {
                lock (Lock)
                {
                    var area = new FolderState(null) { NodeId = new NodeId("Area", NamespaceIndex), BrowseName = new QualifiedName("Area", NamespaceIndex), DisplayName = new LocalizedText("Area") };
                    area.AddReference(ReferenceTypeIds.Organizes, true, ObjectIds.ObjectsFolder);
                    AddPredefinedNode(SystemContext, area);

                    Tag = new BaseDataVariableState<double>(area) { NodeId = new NodeId("Temperature", NamespaceIndex), BrowseName = new QualifiedName("Temperature", NamespaceIndex), AccessLevel = AccessLevels.CurrentReadOrWrite, UserAccessLevel = AccessLevels.CurrentReadOrWrite };
                    area.AddChild(Tag);
                    AddPredefinedNode(SystemContext, Tag);

                    Source = new SourceState(area, "Line1", "Area/Line1", new NodeId("Line1", NamespaceIndex), SystemContext);
                    Source.AddNotifier(SystemContext, ReferenceTypeIds.HasEventSource, true, area);
                    area.AddNotifier(SystemContext, ReferenceTypeIds.HasEventSource, false, Source);
                    Source.EventNotifier |= EventNotifiers.SubscribeToEvents | EventNotifiers.HistoryRead;
                    AddPredefinedNode(SystemContext, Source);
                    Source.Init(InMemoryDataStore.GetConnectionString(Path.Combine(folder, "Retentive.xml")), 5);

                    AlarmStatus temperature = AlarmSource.Threshold("Temperature", AlarmType.ExclusiveLevel);
                    temperature.nodeId = new NodeId("Line1/Temperature", NamespaceIndex);
                    temperature.Limits[1] = 80;
                    Condition = Source.GetOrCreateAlarmConditionState(temperature, null, "Temperature");
                    Condition.AddReference(ReferenceTypeIds.HasCondition, true, Tag.NodeId);
                    AddPredefinedNode(SystemContext, Condition);
                    Source.LoadAlarmStatus(temperature, DateTime.MinValue);

                    Tag.StateChanged += (context, node, changes) =>
                    {
                        var value = new DataValue();
                        node.ReadAttribute(context, Attributes.Value, NumericRange.Empty, null, value);
                        Source.UpdateAlarmStatus(temperature, value);
                    };
                }
            }
        }

        private readonly string folder;
        public Manager Alarms { get; private set; }

        public AlarmServer(string folder)
        {
            this.folder = folder;
            int port = TestSupport.FreePort();
            Start(new ApplicationConfiguration
            {
                ApplicationName = "AlarmsTest",
                ServerConfiguration = new ServerConfiguration { BaseAddresses = { "opc.tcp://127.0.0.1:" + port } }
            });
        }

        protected override MasterNodeManager CreateMasterNodeManager(IServerInternal server, ApplicationConfiguration configuration)
        {
            Alarms = new Manager(server, configuration, folder);
            return new MasterNodeManager(server, configuration, null, Alarms);
        }

        public Session Connect()
        {
            var configuration = new ApplicationConfiguration { ApplicationName = "AlarmsClient" };
            var endpoint = new ConfiguredEndpoint(null, new EndpointDescription(GetEndpoints()[0].EndpointUrl), EndpointConfiguration.Create(configuration));
            return Session.Create(configuration, endpoint, false, "alarms", 60000, null, null);
        }
    }

    public class ClientTests
    {
        // The event fields the client selects, in this order.
        private static readonly string[] Fields = { "EventId", "ConditionName", "Severity", "ActiveState/Id", "AckedState/Id", "Comment" };

        [Fact]
        public void AClientSeesTheAlarmAcknowledgesItAndGetsItBackOnConditionRefresh()
        {
            string folder = Path.Combine(Path.GetTempPath(), "alarms-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            using (var server = new AlarmServer(folder))
            using (Session session = server.Connect())
            {
                NodeId source = new NodeId("Line1", server.Alarms.NamespaceIndex);
                NodeId tag = new NodeId("Temperature", server.Alarms.NamespaceIndex);
                var events = new List<VariantCollection>();
                var subscription = new Subscription { PublishingInterval = 100 };
                session.AddSubscription(subscription);
                subscription.Create();
                var filter = new EventFilter();
                foreach (string field in Fields)
                    filter.AddSelectClause(ObjectTypeIds.AlarmConditionType, field, Attributes.Value);
                var item = new MonitoredItem { StartNodeId = source, AttributeId = Attributes.EventNotifier, Filter = filter, QueueSize = 100 };
                item.Notification += (monitored, e) => { lock (events) events.Add(((EventFieldList)e.NotificationValue).EventFields); };
                subscription.AddItem(item);
                subscription.ApplyChanges();

                // The tag goes past its High limit: the alarm comes with its severity.
                Write(session, tag, 95d);
                VariantCollection raised = WaitFor(events, f => Equals(f[3].Value, true));
                Assert.Equal("Temperature", raised[1].Value);
                Assert.Equal((ushort)EventSeverity.High, raised[2].Value);
                Assert.Equal(false, raised[4].Value);

                // An unknown event id is refused; the current one acknowledges it.
                NodeId conditionId = server.Alarms.Condition.NodeId;
                var refused = Assert.Throws<ServiceResultException>(() => session.Call(conditionId, MethodIds.AcknowledgeableConditionType_Acknowledge, Guid.NewGuid().ToByteArray(), new LocalizedText("x")));
                Assert.Equal(StatusCodes.BadEventIdUnknown, refused.StatusCode);
                session.Call(conditionId, MethodIds.AcknowledgeableConditionType_Acknowledge, (byte[])raised[0].Value, new LocalizedText("seen"));
                VariantCollection acked = WaitFor(events, f => Equals(f[4].Value, true));
                Assert.Equal("seen", ((LocalizedText)acked[5].Value).Text);

                // Still active: a refresh sends it again.
                int before;
                lock (events) before = events.Count;
                session.Call(ObjectTypeIds.ConditionType, MethodIds.ConditionType_ConditionRefresh, subscription.Id);
                VariantCollection refreshed = WaitFor(events, f => "Temperature".Equals(f[1].Value), before);
                Assert.Equal(true, refreshed[3].Value);
                Assert.Equal(true, refreshed[4].Value);

                // Back inside the limits: cleared.
                Write(session, tag, 20d);
                WaitFor(events, f => Equals(f[3].Value, false) && "Temperature".Equals(f[1].Value));
                server.Alarms.Source.Dispose();
            }
        }

        private static void Write(Session session, NodeId node, double value)
        {
            StatusCodeCollection results;
            DiagnosticInfoCollection diagnostics;
            session.Write(null, new WriteValueCollection { new WriteValue { NodeId = node, AttributeId = Attributes.Value, Value = new DataValue(new Variant(value)) } }, out results, out diagnostics);
            Assert.True(StatusCode.IsGood(results[0]));
        }

        private static VariantCollection WaitFor(List<VariantCollection> events, Func<VariantCollection, bool> match, int from = 0)
        {
            DateTime until = DateTime.UtcNow.AddSeconds(10);
            while (DateTime.UtcNow < until)
            {
                lock (events)
                {
                    VariantCollection found = events.Skip(from).FirstOrDefault(match);
                    if (found != null)
                        return found;
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException("No matching event.");
        }
    }
}
