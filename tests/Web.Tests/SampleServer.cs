using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Opc.Ua;
using Opc.Ua.Server;
using WebNExTHMI.PlatformComponents;
using Xunit;
using Platform.Tests;

namespace Web.Tests
{
    /// <summary>
    /// The stand-in's OPC UA server with the sample project's tags: Temperature (double, writable)
    /// and Line1/Pump (bool, read-only), by the node ids the sample screen binds.
    /// </summary>
    public sealed class SampleServer : StandardServer
    {
        public static readonly Guid Temperature = new Guid("f0000000-0000-0000-0000-000000000001");
        public static readonly Guid Pump = new Guid("f0000000-0000-0000-0000-000000000002");

        sealed class Manager : CustomNodeManager2
        {
            public readonly Dictionary<Guid, BaseVariableState> Tags = new Dictionary<Guid, BaseVariableState>();

            public Manager(IServerInternal server, ApplicationConfiguration configuration) : base(server, configuration, "urn:web-tests") { }

            public override void CreateAddressSpace(IDictionary<NodeId, IList<IReference>> externalReferences)
            {
                lock (Lock)
                {
                    var folder = new FolderState(null) { NodeId = new NodeId("Tags", NamespaceIndex), BrowseName = new QualifiedName("Tags", NamespaceIndex), DisplayName = new LocalizedText("Tags") };
                    folder.AddReference(ReferenceTypeIds.Organizes, true, ObjectIds.ObjectsFolder);
                    AddPredefinedNode(SystemContext, folder);
                    Add(folder, new BaseDataVariableState<double>(folder) { Value = 21.5 }, Temperature, "Temperature", AccessLevels.CurrentReadOrWrite);
                    Add(folder, new BaseDataVariableState<bool>(folder) { Value = true }, Pump, "Pump", AccessLevels.CurrentRead);
                }
            }

            void Add(FolderState folder, BaseVariableState tag, Guid id, string name, byte access)
            {
                tag.NodeId = new NodeId(id, NamespaceIndex);
                tag.BrowseName = new QualifiedName(name, NamespaceIndex);
                tag.DisplayName = new LocalizedText(name);
                tag.AccessLevel = tag.UserAccessLevel = access;
                folder.AddChild(tag);
                AddPredefinedNode(SystemContext, tag);
                Tags[id] = tag;
            }
        }

        Manager tags;

        public SampleServer()
        {
            Start(new ApplicationConfiguration
            {
                ApplicationName = "SampleServer",
                ServerConfiguration = new ServerConfiguration { BaseAddresses = { "opc.tcp://127.0.0.1:" + TestSupport.FreePort() + "/SampleServer" } }
            });
            Url = GetEndpoints()[0].EndpointUrl;
        }

        public string Url { get; }

        public ushort NamespaceIndex => tags.NamespaceIndex;

        protected override MasterNodeManager CreateMasterNodeManager(IServerInternal server, ApplicationConfiguration configuration)
        {
            tags = new Manager(server, configuration);
            return new MasterNodeManager(server, configuration, null, tags);
        }

        public object this[Guid tag]
        {
            get { lock (tags.Lock) return tags.Tags[tag].Value; }
            set
            {
                lock (tags.Lock)
                {
                    tags.Tags[tag].Value = value;
                    tags.Tags[tag].ClearChangeMasks(tags.SystemContext, false);
                }
            }
        }
    }

    /// <summary>What the hub would send a client: each message with its arguments.</summary>
    public sealed class RecordingClient : IClientProxy
    {
        public readonly ConcurrentQueue<(string Method, object[] Args)> Messages = new ConcurrentQueue<(string, object[])>();

        public Task SendCoreAsync(string method, object[] args, CancellationToken cancellationToken = default)
        {
            Messages.Enqueue((method, args));
            return Task.CompletedTask;
        }

        /// <summary>The values pushed for a binding id so far, latest last.</summary>
        public List<PushedData> Values(int id)
        {
            var values = new List<PushedData>();
            foreach (var message in Messages)
                if (message.Method == "UpdateValues")
                    foreach (PushedData data in (List<PushedData>)message.Args[1])
                        if (data.id == id)
                            values.Add(data);
            return values;
        }
    }

    /// <summary>
    /// The web HMI's components as its Startup sets them up (Init, then the project opened), on a
    /// copy of the sample project whose tags live on a SampleServer. One per test run: the
    /// components are static.
    /// </summary>
    public sealed class HmiFixture : IDisposable
    {
        public HmiFixture()
        {
            Server = new SampleServer();
            Sample = new Samples(Server.Url, Server.NamespaceIndex);
            WebNExTHMI.PlatformComponents.PlatformComponents.Init();
            WebNExTHMI.PlatformComponents.PlatformComponents.OpenProject(Sample.Project);
        }

        public SampleServer Server { get; }

        public Samples Sample { get; }

        public void Dispose()
        {
            Server.Stop();
            Server.Dispose();
            Sample.Dispose();
        }
    }

    [CollectionDefinition("Hmi")]
    public class HmiCollection : ICollectionFixture<HmiFixture>
    {
    }
}
