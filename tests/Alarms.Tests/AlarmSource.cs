using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DevExpress.Xpo.DB;
using DorsaNex;
using Opc.Ua;
using UFUAModel;

namespace Alarms.Tests
{
    /// <summary>
    /// An alarm source as the server (062) builds one: a SourceState under an area folder, its
    /// alarm stores beside a file-based retentive store in <see cref="Folder"/>, the events it
    /// reports and the entries it hands to the event log collected.
    /// </summary>
    sealed class AlarmSource : IDisposable
    {
        private sealed class GuidIds : INodeIdFactory
        {
            public NodeId New(ISystemContext context, NodeState node) => new NodeId(Guid.NewGuid(), 2);
        }

        public readonly string Folder;
        public readonly SystemContext Context = new SystemContext { NodeIdFactory = new GuidIds(), UserIdentity = new UserIdentity("operator", "secret") };
        public readonly SourceState Source;
        private readonly List<IFilterTarget> events = new List<IFilterTarget>();
        public readonly List<UpdatedStatusEventArgs> Logged = new List<UpdatedStatusEventArgs>();

        public AlarmSource(string folder = null)
        {
            Folder = folder ?? Path.Combine(Path.GetTempPath(), "alarms-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            var area = new FolderState(null) { NodeId = new NodeId("Area", 2), BrowseName = new QualifiedName("Area", 2) };
            Source = new SourceState(area, "Line1", "Area/Line1", new NodeId("Line1", 2), Context);
            Source.Init(InMemoryDataStore.GetConnectionString(Path.Combine(Folder, "Retentive.xml")), 5);
            Source.AreEventsMonitored = true;
            Source.OnReportEvent = (context, node, e) => { lock (events) events.Add(e); };
            Source.UpdatedStatusEvent += (sender, e) => { lock (Logged) Logged.Add(e); };
        }

        /// <summary>A threshold as 062's ApplyAlarmThreshold fills it (limits left to the test).</summary>
        public static AlarmStatus Threshold(string name, AlarmType type) => new AlarmStatus
        {
            nodeId = new NodeId("Line1/" + name, 2),
            Name = name,
            Message = name + " alarm",
            type = type,
            Limits = new double?[4],
            LimitsQuality = new uint?[4],
            Severity = EventSeverity.High,
            SaveEventsLog = true,
            SupportAck = true,
            CreateAlrMemberAckedState = true,
            CreateAlrMemberConfirmedState = true,
            CreateAlrMemberConfirm = true,
            CreateAlrMemberSuppressedState = true,
            CreateAlrMemberShelvingState = true,
            CreateAlrMemberEnabledState = true,
            CreateAlrMemberActiveState = true,
            CreateAlrMemberQuality = true,
            CreateAlrMemberLocalTime = true,
        };

        /// <summary>Registers a threshold as 062 does: its condition first, then its stored state.</summary>
        public AlarmConditionState Add(AlarmStatus status)
        {
            AlarmConditionState condition = Source.GetOrCreateAlarmConditionState(status, null, status.Name);
            Source.LoadAlarmStatus(status, DateTime.MinValue);
            return condition;
        }

        public bool Read(AlarmStatus status, double value)
        {
            return Source.UpdateAlarmStatus(status, new DataValue(new Variant(value)));
        }

        public int Mark()
        {
            lock (events) return events.Count;
        }

        /// <summary>The first event of <paramref name="condition"/> reported after <paramref name="mark"/> that matches, or null after the timeout.</summary>
        public IFilterTarget Event(int mark, string condition, Func<IFilterTarget, bool> match, int timeoutMs = 5000)
        {
            DateTime until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            do
            {
                lock (events)
                {
                    IFilterTarget found = events.Skip(mark).FirstOrDefault(e => (string)Field(e, "ConditionName") == condition && match(e));
                    if (found != null)
                        return found;
                }
                Thread.Sleep(20);
            } while (DateTime.UtcNow < until);
            return null;
        }

        /// <summary>The number of event-log entries once <paramref name="expected"/> have come (or after the timeout), a moment later.</summary>
        public int WaitLogged(int expected, int timeoutMs = 5000)
        {
            DateTime until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (DateTime.UtcNow < until)
            {
                lock (Logged)
                    if (Logged.Count >= expected)
                        break;
                Thread.Sleep(20);
            }
            Thread.Sleep(100);
            lock (Logged)
                return Logged.Count;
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

        public void Dispose()
        {
            Source.Dispose();
        }
    }
}
