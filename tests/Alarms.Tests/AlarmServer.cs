using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DorsaNex;
using JalvoVo;
using Licensing.Payloads;
using Opc.Ua;
using Opc.Ua.Server;
using Platform.Tests;
using UFUAModel;

namespace Alarms.Tests
{
    /// <summary>
    /// The server program started as its host starts it (PlatformNextIOServer's Program.Start on copies of the
    /// shipped configuration and project database, its events in an XML store beside them). The
    /// database holds the alarm area "Area" with the alarm source "Line1", which JalvoVo builds
    /// (CreateAddressSpace, CreateAlarmSource) with its alarm stores beside the database. Building
    /// the tags stops at a setting read under a hidden key, and the licence grants no alarm, so an
    /// alarm is set up from behind those points: its definition and threshold are written to the
    /// database, a tag node is wired to JalvoVo's OnNodeStateChangedAlarm and JalvoVo's AlarmContext
    /// applies the threshold, as the tag build does. The licence lets no client session in, so the
    /// test watches the area's events on the Server object, as an event item on the area would.
    /// </summary>
    public sealed class AlarmServer
    {
        private static readonly Guid AreaId = new Guid("6a1d0c2e-0000-4000-8000-0000000000a0");
        private static readonly Guid SourceId = new Guid("6a1d0c2e-0000-4000-8000-0000000000a1");

        public readonly string Folder;
        public readonly UAServer Server;
        public readonly SourceState Source;
        /// <summary>A request's context as the server makes one for an operator's session.</summary>
        public readonly ServerSystemContext Context;
        private readonly Dictionary<AlarmConditionState, BaseDataVariableState> tags = new Dictionary<AlarmConditionState, BaseDataVariableState>();
        private readonly List<IFilterTarget> events = new List<IFilterTarget>();

        /// <summary>Starts the server on a new copy, or again on the copy in <paramref name="folder"/>.</summary>
        public AlarmServer(string folder = null)
        {
            Folder = folder ?? Path.Combine(Path.GetTempPath(), "alarms-" + Guid.NewGuid().ToString("N"));
            string shipped = AppDomain.CurrentDomain.BaseDirectory, config = Path.Combine(Folder, "Config.xml");
            if (folder == null)
            {
                Directory.CreateDirectory(Folder);
                File.WriteAllText(Path.Combine(Folder, "Server.UFUAServer"), File.ReadAllText(Path.Combine(shipped, "Server.UFUAServer"))
                    .Replace("XpoProvider=MySql;Server=localhost;User ID=platform;Password=platform;Database=platformnextio", InMemoryDataStore.GetConnectionString(Path.Combine(Folder, "Events.xml"))));
                Model(XpoDefault.GetDataLayer(InMemoryDataStore.GetConnectionString(Path.Combine(Folder, "Server.UFUAServer")), AutoCreateOption.DatabaseAndSchema), uow =>
                    new UFUAArea(uow) { Name = "Area", NodeId = AreaId }.DorsaNexSources.Add(new DorsaNexSource(uow) { Name = "Line1", NodeId = SourceId }));
            }
            File.WriteAllText(config, File.ReadAllText(Path.Combine(shipped, "UFUAServer.UAServer.Config.xml")).Replace("opc.tcp://127.0.0.1:48400", "opc.tcp://127.0.0.1:" + TestSupport.FreePort()));
            Server = PlatformNextIOServer.Program.Start(new[] { "-file", Path.Combine(Folder, "Server.UFUAServer"), "-config", config });

            UANodeManager manager = Server.UANodeManager;
            Source = (SourceState)manager.FindNodeInAddressSpace(new NodeId(SourceId, manager.NamespaceIndex));
            manager.FindNodeInAddressSpace(new NodeId(AreaId, manager.NamespaceIndex)).SetAreEventsMonitored(manager.SystemContext, true, true);
            Server.ServerInstance.DiagnosticsNodeManager.FindPredefinedNode(ObjectIds.Server, typeof(ServerObjectState)).OnReportEvent += (context, node, e) => { lock (events) events.Add(e); };
            Context = manager.SystemContext.Copy();
            Context.UserIdentity = new UserIdentity("operator", "secret");
        }

        private static void Model(IDataLayer database, Action<UnitOfWork> change)
        {
            using (var uow = new UnitOfWork(database))
            {
                change(uow);
                uow.CommitChanges();
            }
        }

        /// <summary>
        /// Adds to the project an alarm definition of the source named <paramref name="name"/>
        /// (High severity, acknowledgeable, every condition member) and its threshold on a tag of
        /// that name, then applies it.
        /// </summary>
        public AlarmConditionState Add(string name, AlarmType type, Action<DorsaNexDefinition> settings = null)
        {
            Model(UFUAServer.DefaultDataLayer, uow =>
            {
                var definition = new DorsaNexDefinition(uow)
                {
                    Name = name, DorsaNexDefinitions = uow.Query<DorsaNexSource>().Single(s => s.NodeId == SourceId), AlarmType = type,
                    Severity = (int)EventSeverity.High, ConditionType = TripCondition.Equals, DeviationType = ExceptionDeviationFormat.AbsoluteValue, ActivationValue = 0,
                    SaveEventsLog = true, SupportAck = true, SupportReset = false,
                    CreateAlrMemberAckedState = true, CreateAlrMemberConfirmedState = true, CreateAlrMemberConfirm = true, CreateAlrMemberSuppressedState = true,
                    CreateAlrMemberShelvingState = true, CreateAlrMemberEnabledState = true, CreateAlrMemberActiveState = true, CreateAlrMemberQuality = true, CreateAlrMemberLocalTime = true,
                };
                settings?.Invoke(definition);
                new DorsaNexThreshold(uow) { UFUATagAss = new UFUATag(uow) { Name = name, ModelType = ModelType.AnalogItem }, DorsaNexDefinitionRef = definition, Enabled = true };
            });
            return Apply(name);
        }

        /// <summary>
        /// Applies the project's threshold of the definition <paramref name="name"/> as JalvoVo's tag
        /// build does once the tag's node is made: the node's changes go to OnNodeStateChangedAlarm,
        /// and JalvoVo's AlarmContext, filled as the build fills it, applies the threshold (the
        /// condition is made and its stored state loaded). Gives the threshold's condition.
        /// </summary>
        public AlarmConditionState Apply(string name)
        {
            UANodeManager manager = Server.UANodeManager;
            using (var uow = new UnitOfWork(UFUAServer.DefaultDataLayer))
            {
                DorsaNexThreshold threshold = uow.Query<DorsaNexThreshold>().Single(t => t.DorsaNexDefinitionRef.Name == name);
                UFUATag tag = threshold.UFUATagAss;
                var node = new AnalogItemState(null);
                node.Create(manager.SystemContext, new NodeId(tag.NodeId, manager.NamespaceIndex), new QualifiedName(tag.Name, manager.NamespaceIndex), null, false);
                node.StateChanged += manager.OnNodeStateChangedAlarm;
                new UANodeManager.AlarmContext
                {
                    Binding = new UANodeManager.AnalogItemContext { Item = node, Binding = new UANodeManager.TagVariableScope { tag = tag, manager = manager, variable = node } },
                    Threshold = threshold,
                    AlarmDefinition = threshold.DorsaNexDefinitionRef,
                    AlarmState = node,
                    ConditionId = AlarmStatus.ConstructNodeId((NodeId)tag.NodeId, null, threshold.DorsaNexDefinitionRef, manager.NamespaceIndex, threshold.Expression),
                    MessageBuilder = new StringBuilder().AppendFormat(ResourceDecryptor.GetResourceString(654), ModelUtils.ConstructNameForComponent(node), threshold.DorsaNexDefinitionRef.Name).Append(threshold.GetFriendlyExpressionString()),
                    Source = Source,
                    TagReferences = new List<TagEntityReference>(),
                }.ApplyAlarmThreshold();

                var children = new List<BaseInstanceState>();
                Source.GetChildren(manager.SystemContext, children);
                AlarmConditionState condition = children.OfType<AlarmConditionState>().Single(c => c.ConditionName.Value == name);
                tags[condition] = node;
                return condition;
            }
        }

        /// <summary>The alarm's settings and state, as the source keeps them.</summary>
        public static AlarmStatus Status(AlarmConditionState condition) => (AlarmStatus)condition.Handle;

        /// <summary>A new reading of the condition's tag, published as JalvoVo publishes a node's change (ApplyNodeChangeMasks).</summary>
        public void Read(AlarmConditionState condition, double value)
        {
            BaseDataVariableState tag = tags[condition];
            tag.Value = value;
            tag.UpdateChangeMasks(NodeStateChangeMasks.NonValue);
            tag.ClearChangeMasks(Server.UANodeManager.SystemContext, true);
        }

        public int Mark()
        {
            lock (events) return events.Count;
        }

        /// <summary>The first event of <paramref name="condition"/> that reached the Server object after <paramref name="mark"/> and matches, or null after the timeout.</summary>
        public IFilterTarget Event(int mark, string condition, Func<IFilterTarget, bool> match, int timeoutMs = 5000)
        {
            IFilterTarget found = null;
            TestSupport.WaitFor(() =>
            {
                lock (events)
                    found = events.Skip(mark).FirstOrDefault(e => (string)Field(e, "ConditionName") == condition && match(e));
                return found != null;
            }, timeoutMs);
            return found;
        }

        /// <summary>
        /// The entries JalvoVo's event logger wrote to the event store for <paramref name="condition"/>
        /// (none while the store is written; read without keeping the logger from writing it).
        /// </summary>
        public List<XElement> Logged(string condition)
        {
            return TestSupport.XmlStoreRows(Path.Combine(Folder, "Events.xml")).Where(e => (string)e.Element("EventDetails") == condition).ToList();
        }

        public static bool Active(IFilterTarget e) => Equals(Field(e, "ActiveState", "Id"), true);

        public static object Field(IFilterTarget e, params string[] path)
        {
            return e.GetAttributeValue(null, null, path.Select(p => new QualifiedName(p)).ToList(), Attributes.Value, NumericRange.Empty);
        }

        /// <summary>Calls a method of the condition as a client's Call reaches it.</summary>
        public ServiceResult Call(MethodState method, NodeId conditionId, params object[] arguments)
        {
            return method.Call(Context, conditionId, arguments.Select(a => new Variant(a)).ToList(), new List<ServiceResult>(), new List<Variant>());
        }
    }

    /// <summary>
    /// Starts the tests' servers and stops them all once the tests are done: a server that stops
    /// shuts down the worker pool that every alarm source of the process shares
    /// (SourceState.ExitPendingThreads), after which no alarm change is carried out in any server.
    /// </summary>
    public sealed class AlarmServers : IDisposable
    {
        private readonly List<AlarmServer> started = new List<AlarmServer>();

        public AlarmServer Start(string folder = null)
        {
            var server = new AlarmServer(folder);
            started.Add(server);
            return server;
        }

        public void Dispose()
        {
            foreach (AlarmServer server in started)
            {
                server.Server.Stop();
                server.Server.Dispose();
            }
            foreach (string folder in started.Select(s => s.Folder).Distinct())
                try { Directory.Delete(folder, true); } catch (IOException) { }
        }
    }
}
