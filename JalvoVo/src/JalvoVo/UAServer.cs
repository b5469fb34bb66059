/*
 * Hosts the OPC UA server on top of the SDK's StandardServer and drives its startup, state
 * reporting and teardown. During startup the SDK calls CreateMasterNodeManager, which loads the
 * stored configuration and builds the single UANodeManager, then OnServerStarting, which sizes the
 * thread pool, checks the license and builds the certificate validator, and finally
 * OnServerStarted, which wires session callbacks, license monitoring and the published capability
 * flags. State changes go through UpdateServerState or SetSecondsAndReason, which edit the Server
 * node's status and then flush its change masks so subscribed clients see the update.
 * OnServerStopping and Dispose share lockObject to signal and then release the stop event, watcher
 * and data layer.
 */
using DevExpress.Xpo;
using DriverBaseInterfaces;
using LicensingModule;
using Opc.Ua;
using Opc.Ua.Server;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IdentityModel.Selectors;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using UFUAModel;
using UFUAServerInfo;
using JalvoVo.Properties;
using Utilities.Logger;
using Microsoft.Win32;

namespace JalvoVo
{
    public partial class UAServer: StandardServer
    {
        #region Fields
        protected string ParentApplicationName;
        protected int defaultAccessMask;
        protected int defaultAccessLevel;
        protected readonly List<String> serverListTempFile = new List<string>();
        protected Guid id;
        protected bool isProtected;
        FileSystemWatcher configWatcher;
        string connectionString;
        readonly Dictionary<string, string> sessionUserNames = new Dictionary<string, string>();
        bool isStarted;
        System.Threading.ManualResetEvent stopEvent;
        /// <summary>
        /// Guards stopEvent, configWatcher, dataLayer, serverListTempFile and sessionUserNames, so
        /// OnServerStopping cannot call Set on a stop event that Dispose is releasing at the same
        /// moment.
        /// </summary>
        object lockObject = new object(); // 对象锁
        System.Threading.Timer housekeepingTimer;
        /// <summary>
        /// When true, EndVirtualDisk still returns false for a missing module but writes no warning
        /// and shows no balloon.
        /// </summary>
        bool isLicenceValid;
        readonly static string ConnectionStringPartName;
        IDataLayer dataLayer;
        bool userManagerChecked;
        bool userManagerEnabled;
        bool isLicenceChecked;
        readonly object driverLock = new object();
        X509CertificateValidator certificateValidator;
        Dictionary<string, ICommunicationDriver> activeDrivers;
        Dictionary<string, ICommunicationDriver> disabledDrivers;
        Dictionary<string, ICommunicationDriver> faultedCommDriverMap;
        List<SystemEventArgs> pendingSystemEvents;
        ConfigurationBase configuration;
        /// <summary>
        /// Assigned in CreateMasterNodeManager, which the SDK runs before OnServerStarted, so
        /// OnServerStarted can read its historianLogger.
        /// </summary>
        protected UANodeManager uaNodeManager;
        string activeConnectionString;
        string safeDataConnectionString;
        bool credentialsValid;
        #endregion
        #region Events
        event EventHandler<BalloonEventArgs> BalloonRaised;
        internal event EventHandler<string> StatusMessageRaised;
        /// <summary>
        /// Raised when the server state changes.
        /// </summary>
        internal event EventHandler<ServerStateChangedEventArgs> ServerStateChanged;

        /// <summary>
        /// Raised when the state of a session changes.
        /// </summary>
        internal event EventHandler<SessionStateEventArgs> SessionStateChanged;
        #endregion
        #region Constructors
        /// <summary>
        /// Creates only the driver maps and the pending-event list; every other field stays null or
        /// false until the startup overrides or later calls set it.
        /// </summary>
        public UAServer()
        {
            activeDrivers = new Dictionary<string, ICommunicationDriver>();
            disabledDrivers = new Dictionary<string, ICommunicationDriver>();
            faultedCommDriverMap = new Dictionary<string, ICommunicationDriver>();
            pendingSystemEvents = new List<SystemEventArgs>();
        }

        /// <summary>
        /// 服务器实例
        /// </summary>
        public IServerInternal ServerInstance
        {
            get
            {
                return ServerInternal;
            }
        }

        /// <summary>
        /// 更新服务器当前状态
        /// </summary>
        /// <param name="newstate">服务器状态</param>
        public void UpdateServerState(ServerState newstate)
        {
            // 服务器状态信息集为空
            if (ServerInternal.Status == null)
            {
                // Status is null before the server is fully started, so a state change requested
                // then is dropped rather than throwing.
                return;
            }

            // 新旧状态一致
            if (ServerInternal.CurrentState == newstate)
            {
                // Returning on an unchanged state keeps handlers and subscribers from receiving a
                // change that did not happen.
                return;
            }

            // 收集服务器状态变量信息
            OnServerStateChangeEvent(ServerInternal.CurrentState, newstate);

            // 更新节点状态
            SetServerState(newstate);

            // The Server node belongs to the diagnostics node manager.
            ServerObjectState serverNode =
                (ServerObjectState)ServerInternal.DiagnosticsNodeManager
                    .FindPredefinedNode(
                    ObjectIds.Server, typeof(ServerObjectState));

            // 服务器状态信息为空
            if (serverNode == null)
            {
                // With no Server node there are no change masks to flush, but the state set above
                // stays in place.
                return;
            }

            // 记录服务器状态改变标志
            serverNode.ServerStatus.State.UpdateChangeMasks(
                NodeStateChangeMasks.NonValue);

            // 清除节点状态改变标志
            serverNode.ServerStatus.State.ClearChangeMasks(
                ServerInternal.DefaultSystemContext,
                true);
        }

        public ServerState GetServerState()
        {
            if (ServerInternal.Status == null)
            {
                // Unknown stands for the time before a status object exists, and it is never
                // stored in CurrentState.
                return ServerState.Unknown;
            }
            return ServerInternal.CurrentState;
        }

        /// <summary>
        /// Unlike UpdateServerState, this writes the shutdown reason and countdown and forces
        /// CurrentState to Shutdown directly, so it does not raise OnServerStateChangeEvent.
        /// </summary>
        public void SetSecondsAndReason(uint seconds, string reason)
        {
            // Any exception, for example from a half-built status tree while the server is
            // stopping, is swallowed and leaves the values as far as they got.
            try
            {
                if (ServerInternal.Status != null)
                {
                    ServerInternal.Status.Value.ShutdownReason = reason;
                    ServerInternal.Status.Value.SecondsTillShutdown = seconds;
                    ServerInternal.CurrentState = ServerState.Shutdown;
                    ServerObjectState serverNode =
                        (ServerObjectState)ServerInternal.DiagnosticsNodeManager
                            .FindPredefinedNode(
                            ObjectIds.Server, typeof(ServerObjectState));
                    if (serverNode != null)
                    {
                        serverNode.ServerStatus.State
                            .UpdateChangeMasks(
                            NodeStateChangeMasks.NonValue);
                        serverNode.ServerStatus.State
                            .ClearChangeMasks(
                            ServerInternal.DefaultSystemContext,
                            true);
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// 更新服务器可用等级
        /// </summary>
        /// <param name="value">可用等级Value</param>
        public void UpdateServiceLevel(byte value)
        {
            // The diagnostics node manager is null until the server has started, so calls made
            // earlier do nothing.
            if (ServerInternal.DiagnosticsNodeManager == null)
                return;

            ServerObjectState serverNode =
                (ServerObjectState)ServerInternal.DiagnosticsNodeManager
                    .FindPredefinedNode(
                    ObjectIds.Server, typeof(ServerObjectState));
            if (serverNode != null)
            {
                // Only the node's value is assigned; no change masks are flushed here.
                serverNode.ServiceLevel.Value = value;
            }
        }
        #endregion
        #region Overridden Methods
        /// <exclude />
        protected override void OnServerStarting(
            ApplicationConfiguration configuration)
        {
            Logger.WriteToEventLog(Resources.LoggerSource, Resources.ServerIsStarting, EventLogEntryType.Information, LoggerDestination.EventLog);

            // 获取最小工作线程数和异步I/O线程数,设置新的线程数
            ThreadPool.GetMinThreads(out int minWorkerThreads, out _);
            // The worker cap is derived from the minimum, and the completion-port cap keeps its
            // current maximum: a minimum of 8 workers gives a cap of 8 * 16 = 128.
            ThreadPool.GetMaxThreads(out _, out int maxCompletionPortThreads);
            ThreadPool.SetMaxThreads(minWorkerThreads * 16, maxCompletionPortThreads);

            // check application state
            LicenseView.CheckState(true, false);

            // The certificate validator is built only after the base class has processed the
            // configuration.
            base.OnServerStarting(configuration);

            CreateCertificateValidator(configuration);
        }

        /// <summary>
        /// 关闭服务器
        /// </summary>
        protected override void OnServerStopping()
        {
            // Always reports Running to Shutdown, whatever state the server was actually in.
            OnServerStateChangeEvent(ServerState.Running, ServerState.Shutdown);

            lock (lockObject)
            {
                if (stopEvent != null)
                {
                    stopEvent.Set();
                }
            }

            base.OnServerStopping();
        }

        /// <exclude />
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // The timer is released outside the lock.
            if (housekeepingTimer != null)
            {
                housekeepingTimer.Dispose();
                housekeepingTimer = null;
            }

			lock (lockObject)
			{
                // 释放资源
                if (configWatcher != null)
                {
                    // Events are switched off before disposal so that no change notification fires
                    // during teardown.
                    configWatcher.EnableRaisingEvents = false;
                    configWatcher.Dispose();
                    configWatcher = null;
                }
                // 释放资源
                if (dataLayer != null)
                {
                    dataLayer.Dispose();
                    dataLayer = null;
                }
                // 释放资源
                if (stopEvent != null)
                {
                    stopEvent.Dispose();
                    stopEvent = null;
                }
                // File.Delete does not throw for a file that no longer exists, but it does throw
                // for an invalid path or a locked file, and that would skip clearing sessionUserNames.
                serverListTempFile.ForEach(File.Delete);
                // 清除缓存
                sessionUserNames.Clear();
            }
        }

        /// <exclude />
        protected override void OnServerStarted(IServerInternal server)
        {
            ServerObjectState serverNode;
            PropertyState property;
            BaseObjectState historyCapabilitiesNode;
            // The checker gets a back-reference to this server so that its license handler can act
            // on it.
            DemoModeChecker checker = new DemoModeChecker { Server = this };
            {
                // The base start comes first because server.SessionManager, used below, is only
                // available from here on.
                base.OnServerStarted(server);

                // 时间改变事件处理
                SystemEvents.TimeChanged += (sender, e) => CultureInfo.CurrentCulture.ClearCachedData();

                // request notifications when the user identity is changed.
                server.SessionManager.ImpersonateUser += SessionManager_ImpersonateUser;

                // 设置活动会话回调函数
                server.SessionManager.SessionActivated += OnSessionStateChanged;
                // 会话结束回调函数
                server.SessionManager.SessionClosing += OnSessionStateChanged;

                // The historian logger exists only when the node manager created one, and it is
                // switched on only after the server has started.
                if (uaNodeManager.historianLogger != null)
                {
                    uaNodeManager.historianLogger.Enabled = true;
                }
            }

            // 更新服务器状态
            OnServerStateChangeEvent(ServerState.Shutdown, ServerState.Running);

            // The checker starts unblocked, marked as suspended and with a failure count of zero.
            checker.isLicenseBlocked = false;
            checker.wasSuspended = true;
            checker.failedCheckCount = 0;
            // The handler is attached before LicenseView.Read runs, so the checker is already
            // registered when the license is read.
            LicenseView.KeyChangeEvent += checker.OnLicenseStatusChanged;

            LicenseView.Read();

            serverNode = (ServerObjectState)ServerInternal.DiagnosticsNodeManager
                .FindPredefinedNode(ObjectIds.Server, typeof(ServerObjectState));
            if (serverNode != null)
            {
                // 审计
                serverNode.Auditing.Value = true;
                // 冗余
                serverNode.ServerRedundancy.RedundancySupport.Value = RedundancySupport.None;
            }
            // Each history capability property is looked up by browse name and set to true only
            // when it exists, so a missing node or property is skipped quietly.
            historyCapabilitiesNode = (BaseObjectState)ServerInternal.DiagnosticsNodeManager
                .FindPredefinedNode(ObjectIds.HistoryServerCapabilities, typeof(BaseObjectState));
            if (historyCapabilitiesNode != null)
            {
                property = historyCapabilitiesNode
                    .FindChild(server.DefaultSystemContext,
                    new QualifiedName("ReadProcessedDataCapability")) as PropertyState;
                if (property != null)
                {
                    ((BaseVariableState)property).Value = true;
                }
                property = historyCapabilitiesNode
                    .FindChild(server.DefaultSystemContext,
                    new QualifiedName("AnnotationCapability")) as PropertyState;
                if (property != null)
                {
                    ((BaseVariableState)property).Value = true;
                }
                property = historyCapabilitiesNode
                    .FindChild(server.DefaultSystemContext,
                    new QualifiedName("UpdateHistoryCapability")) as PropertyState;
                if (property != null)
                {
                    ((BaseVariableState)property).Value = true;
                }
                property = historyCapabilitiesNode
                    .FindChild(server.DefaultSystemContext,
                    new QualifiedName("<history-capability>")) as PropertyState;
                if (property != null)
                {
                    ((BaseVariableState)property).Value = true;
                }
            }
            isStarted = true;
        }

        /// <summary>
        /// 验证软件授权模块
        /// </summary>
        protected virtual bool EndVirtualDisk()
        {
            // Walks through the license checks: a missing server module makes the result false. A
            // missing runtime module leaves the result unchanged. A granted runtime module keeps
            // the result only when the framework description starts with the expected prefix.
            bool result = true;
            if (!LicenseView.GetModules("<server-module>", null))
            {
                result = false;
                if (!isLicenceValid)
                {
                    Logger.WriteToEventLog(Resources.LoggerSource, Resources.NoSvrLicence, EventLogEntryType.Warning, LoggerDestination.EventLog | LoggerDestination.File);
                    OnBalloonEvent(Resources.NoSvrLicence, ToolTipIcon.Warning);
                }
            }
            if (!LicenseView.GetModules("<runtime-module>", null))
            {
                // Without the runtime module no framework condition applies, so the result from
                // the server-module check stands.
                return result;
            }
            if (RuntimeInformation.FrameworkDescription.StartsWith("<framework-prefix>"))
            {
                return result;
            }
            // Reached only when the runtime module is granted but the framework description does
            // not match, so the method returns false even if the server module was granted.
            result = false;
            if (!isLicenceValid)
            {
                Logger.WriteToEventLog(Resources.LoggerSource, Resources.OnlyNetCoreLicence, EventLogEntryType.Warning, LoggerDestination.EventLog | LoggerDestination.File);
                OnBalloonEvent(Resources.OnlyNetCoreLicence, ToolTipIcon.Warning);
            }
            return result;
        }

        protected override MasterNodeManager CreateMasterNodeManager(
            IServerInternal server,
            ApplicationConfiguration configuration)
        {
            Logger.WriteToEventLog(Resources.LoggerSource, Resources.CreatingNodeManagers, EventLogEntryType.Information, LoggerDestination.EventLog);

            // The unit of work is opened on the shared DefaultDataLayer and is disposed after the
            // query.
            using (UnitOfWork unitOfWork = new UnitOfWork(UFUAServer.DefaultDataLayer))
            {
                List<UFUAConfiguration> configurations = new XPQuery<UFUAConfiguration>(unitOfWork)
                    .AsParallel()
                    .Select(item => item)
                    .ToList();
                // Only the first stored configuration row is used; with zero rows the
                // UFUAConfiguration property keeps whatever value it already had.
                if (configurations.Count > 0)
                {
                    UFUAConfiguration = configurations[0];
                }
            }

            List<INodeManager> nodeManagers = new List<INodeManager>();

            // The node manager receives this server, the SDK's internal server and the application
            // configuration.
            uaNodeManager = new UANodeManager(this, server, configuration);

            nodeManagers.Add(uaNodeManager);

            // Null is passed as the dynamic namespace URI, and uaNodeManager is the only custom
            // node manager registered with the master.
            return new MasterNodeManager(server, configuration, null, nodeManagers.ToArray());
        }
        #endregion
    }
}
