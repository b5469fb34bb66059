/*
 * Keeps the alarm bookkeeping for one OPC UA alarm source node and raises change events about it.
 * It holds per-instance condition maps, timers and status queues, plus static machinery shared by
 * every source: a worker pool, an activation timer, a save timer and a list of sources queued for
 * processing. An instance is built with the constructor, and Init must then be called to create
 * the dialog and store the connection string and branch limit. At server exit, ExitPendingThreads
 * shuts down the pool and both timers, then drains the queued sources. OnAlarmStateChanged records
 * each alarm's latest state under syncLock and reports the old and new state to subscribers.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Reflection;
using Opc.Ua;
using DevExpress.Xpo;
using DorsaNex.Properties;
using Amib.Threading;

namespace DorsaNex
{
    public partial class SourceState : BaseObjectState
    {
        private readonly ISystemContext             systemContext;                // the system context.
        private readonly Dictionary<NodeId, AlarmConditionState> mainConditions;
        /// <summary>
        /// Unlike the two NodeId-keyed condition maps beside it, this one is keyed by a string.
        /// </summary>
        private readonly Dictionary<string, AlarmConditionState> activeConditions;
        private readonly Dictionary<NodeId, AlarmConditionState> branchConditions;
        private readonly Dictionary<NodeId, Timer> pendingTimers;                 // the update timer for pending alarm.
        private readonly Dictionary<NodeId, Timer> m_awaitTimers;                   // the update timer for await alarm.
        private readonly List<AlarmStatus> pendingAlarms;
        private readonly Dictionary<NodeId, AlarmStatus> m_dictAwaitAlarms;
        /// <summary>
        /// Not readonly and not set by the constructor; OnAlarmStateChanged creates it on first
        /// use, under syncLock.
        /// </summary>
        private Dictionary<NodeId, AlarmState> alarmStates;
        private readonly Dictionary<NodeId, DateTime> lastSaveTimes;
        private readonly List<string> pendingDeletePaths;
        private readonly List<AlarmStatus> timeOnPendingAlarms;
        private readonly Dictionary<NodeId, AlarmStatus> lastChangesToPersist;   // the statuses waiting to be saved.
        private readonly Dictionary<NodeId, Timer> rateOfChangeTimers;            // the end of the rate-of-change window.
        private DialogConditionState ActiveDialog;
        /// <summary>
        /// In the shown code, this guards alarmStates, so reads and writes of recorded alarm states
        /// from different threads do not interleave.
        /// </summary>
        private readonly object syncLock;
        /// <summary>
        /// Serves both as the queue of sources that ExitPendingThreads drains and as the lock
        /// object for saveTimer.
        /// </summary>
        private static List<SourceState> pendingSources;
        private static Timer saveTimer;
        private static bool savePassRunning = false;
        private static object StaticLock = new object();
        private static List<SourceState> trackedSources;
        private static Dictionary<NodeId, DateTime> activationDueTimes;
        private static double nextDueSeconds = 0.0;
        private static Timer activationTimer;
        /// <summary>
        /// The logger name comes from Resources.Server, within the entry assembly's logging
        /// repository.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(Assembly.GetEntryAssembly(), Resources.Server);
        private string                              sourceName;
        private string                              connectionKey;
        private int                                 m_maxAlarmBranches;
        private static SmartThreadPool workerPool;
        private LocalizedText[] localizedLabels;
        private bool IsShutdown;

        /// <summary>
        /// Runs once before first use of the type, so the pool and pending list exist before any
        /// instance or static method touches them.
        /// </summary>
        static SourceState()
        {
            int nWorkThreads;
            int nIoThreads;
            ThreadPool.GetMaxThreads(out nWorkThreads, out nIoThreads);
            // The pool gets a quarter of the runtime's maximum worker threads: a maximum of 32767
            // gives 8191 threads. Math.Max keeps at least one thread when that maximum is below 4.
            workerPool = new SmartThreadPool(new STPStartInfo() { ThreadPoolName = "DorsaNex.SourceState", MaxWorkerThreads = Math.Max(1, nWorkThreads / 4) });
            pendingSources = new List<SourceState>();
        }

        /// <summary>
        /// Call once at server exit. Order matters: pool first, then the activation timer, then the
        /// save timer, then the pending sources.
        /// </summary>
        public static void ExitPendingThreads()
        {
            AutoResetEvent autoEvent = null;

            if (workerPool != null)
            {
                // WaitForIdle lets work items already queued finish before Shutdown stops the
                // pool.
                workerPool.WaitForIdle();
                workerPool.Shutdown();
            }

            lock (StaticLock)
            {
                if (activationTimer != null)
                {
                    autoEvent = new AutoResetEvent(false);
                    activationTimer.Change(0, Timeout.Infinite);        // cancel all timers.
                    // Dispose(WaitHandle) signals autoEvent only after any running callback has
                    // finished. The wait happens after the lock is released, so a callback needing
                    // StaticLock is not blocked by this thread.
                    activationTimer.Dispose(autoEvent);
                }
            }

            if (autoEvent != null)
            {
                autoEvent.WaitOne();
                autoEvent.Dispose();
                autoEvent = null;
            }

            // The save timer is guarded by pendingSources, not StaticLock, so its callback and
            // this shutdown path agree on one lock.
            lock (pendingSources)
            {
                if (saveTimer != null)
                {
                    autoEvent = new AutoResetEvent(false);
                    saveTimer.Change(0, Timeout.Infinite);        // cancel all timers.
                    saveTimer.Dispose(autoEvent);
                }
            }

            if (autoEvent != null)
            {
                autoEvent.WaitOne();
                autoEvent.Dispose();
                autoEvent = null;
            }

            lock (pendingSources)
            {
                // Each queued source is processed at the head with a zero interval, then removed,
                // until the list is empty. This runs after both timers are disposed, so their
                // callbacks cannot queue more sources during the drain.
                while (pendingSources.Count > 0)
                {
                    pendingSources[0].ProcessAlarmStatuses(TimeSpan.Zero);
                    pendingSources.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Sets up every collection and the three localized labels, calls Initialize on the base
        /// node, then fills in the node's identity. The connection string, branch limit and dialog
        /// stay unset until Init is called.
        /// </summary>
        public SourceState(
            NodeState parent,
            string    name,
            string    path,
            NodeId    nodeid,
            ISystemContext context) : base(parent)
        {
            pendingTimers = new Dictionary<NodeId, Timer>();
            m_awaitTimers = new Dictionary<NodeId, Timer>();
            pendingAlarms = new List<AlarmStatus>();
            m_dictAwaitAlarms = new Dictionary<NodeId, AlarmStatus>();
            lastSaveTimes = new Dictionary<NodeId, DateTime>();
            pendingDeletePaths = new List<string>();
            timeOnPendingAlarms = new List<AlarmStatus>();
            lastChangesToPersist = new Dictionary<NodeId, AlarmStatus>();
            rateOfChangeTimers = new Dictionary<NodeId, Timer>();
            syncLock = new object();
            localizedLabels = new LocalizedText[]{
					new LocalizedText(Resources.Alarm, string.Empty, Resources.Alarm),
					new LocalizedText(Resources.ChannelFault, string.Empty, Resources.ChannelFault),
                    new LocalizedText(Resources.ZonesOnOffChange, string.Empty, Resources.ZonesOnOffChange)
					};
            // Initialize comes before the node properties below are assigned, so those assignments
            // are the final values.
            Initialize(context);
            systemContext = context;
            mainConditions = new Dictionary<NodeId, AlarmConditionState>();
            activeConditions = new Dictionary<string, AlarmConditionState>();
            branchConditions = new Dictionary<NodeId, AlarmConditionState>();
            // sourceName holds the path argument, not the name; the name goes to SymbolicName and,
            // formatted, to BrowseName.
            sourceName = path;

            SymbolicName = name;
            NodeId = nodeid;
            Description = null;
            // BrowseName formats Resources.AlarmModule with the name and uses the supplied node
            // id's namespace index. DisplayName repeats that text with an empty locale.
            BrowseName = new QualifiedName(Utils.Format(Resources.AlarmModule, name), nodeid.NamespaceIndex);
            DisplayName = new LocalizedText(BrowseName.Name, string.Empty, BrowseName.Name);
            TypeDefinitionId = ObjectTypeIds.BaseObjectType;
            ReferenceTypeId = null;
            // EventNotifier 0 sets no event-notifier bits on this node.
            EventNotifier = 0;
        }

        /// <summary>
        /// Must follow the constructor, because ActiveDialog, connectionKey and m_maxAlarmBranches
        /// are only assigned here.
        /// </summary>
        public void Init(string connectionString, int maxBranches)
        {
            ActiveDialog = CreateDialog(Resources.DialogName);
            connectionKey = connectionString;
            m_maxAlarmBranches = maxBranches;
        }

        public event EventHandler<UpdatedStatusEventArgs> UpdatedStatusEvent;

        /// <summary>
        /// Raises the UpdatedStatusEvent.
        /// </summary>
        public virtual void OnUpdatedStatusEvent(UpdatedStatusEventArgs ea)
        {
            // Copying the delegate first means a subscriber leaving between the null check and the
            // call cannot cause a null invocation.
            EventHandler<UpdatedStatusEventArgs> handler = UpdatedStatusEvent;
            if (handler != null)
                handler(this, ea);
        }

        #region Pending and Await Alarms, Expiry Alarms Notification Event
        /// <summary>
        /// Notifies subscribers that the status of alarms of this source changed.
        /// </summary>
        public event EventHandler<ChangedAlarmsArgs> AlarmsStatusChanged;

        /// <summary>
        /// Send details of update data of pending alarms, await alarms, and expiry alarms.
        /// </summary>
        /// <param name="listChanged"></param>
        public virtual void OnAlarmsStatusChanged(List<AlarmStatus> listChanged)
        {
            EventHandler<ChangedAlarmsArgs> handler = AlarmsStatusChanged;
            if (handler != null)
            {
                // The event carries this source's NodeId, and the list is passed on without
                // copying.
                handler(this, new ChangedAlarmsArgs { nodeId = NodeId, alarmsStatus = listChanged });
            }
        }
        #endregion
        #region Alarm State Notification Event

        /// <summary>
        /// Notifies subscribers that the state of an alarm changed.
        /// </summary>
        public event EventHandler<AlarmStateChangedArgs> AlarmStateChanged;

        /// <summary>
        /// Records the new state of an alarm and sends its old and new state to subscribers.
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="newState"></param>
        /// <param name="isMessage"></param>
        /// <param name="canPlay"></param>
        /// <param name="canAck"></param>
        /// <param name="canReset"></param>
        public virtual void OnAlarmStateChanged(NodeId nodeId, AlarmState newState, bool isMessage, bool canPlay, bool canAck, bool canReset)
        {
            // An alarm not seen before is reported with Undefined as its old state.
            AlarmState oldState = AlarmState.Undefined;
            lock (syncLock)
            {
                if (alarmStates == null)
                    alarmStates = new Dictionary<NodeId, AlarmState>();
                if (alarmStates.ContainsKey(nodeId))
                {
                    oldState = alarmStates[nodeId];
                }
                // The indexer overwrites any earlier entry, so only the most recent state per
                // NodeId is kept.
                alarmStates[nodeId] = newState;
            }

            // The event is raised after the lock is released, so subscribers never run while
            // holding syncLock.
            EventHandler<AlarmStateChangedArgs> handler = AlarmStateChanged;
            if (handler != null)
                handler(this, new AlarmStateChangedArgs { nodeId = nodeId, oldState = oldState, newState = newState, isMessage = isMessage, canPlay = canPlay, canAck = canAck, canReset = canReset});
        }
        #endregion
    }

}
