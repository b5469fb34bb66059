/*
 * Holds the static state of the partial ServiceClient class: backing fields with property wrappers
 * for the security mode, server name and port, suspension flags, timeouts, message size limits and
 * service addresses, plus lock objects, two threads and three wait handles. The string properties
 * in the Access region, along with modulesTag, RequestID and RequestID2, compute a fresh value on
 * every read by chaining helper calls, so nothing is stored between reads. FilePath builds its
 * path from the common application data folder, the optional licensePath pair with fallbacks, and
 * the directory separator. Nothing declared here assigns most fields, so they hold their defaults
 * (null, false, zero) until the class sets them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using NORDEVIAServiceCMS;

namespace App.Remote
{
    public sealed partial class ServiceClient
    {
        /// <summary>
        /// The field starts as the enum's zero value, SecurityMode.None, until it is assigned.
        /// </summary>
        private static System.ServiceModel.SecurityMode securityMode;
        private static string cacheValue;
        private static string serverNetName;
        private static bool suspended;
        private static bool forciblySuspended;
        private static bool remoteRequestEnabled;
        private static string removedLicenseList;
        private static string serverPort;

        /// <summary>
        /// Being static readonly with no initializer here, this reference can only be set in a
        /// static constructor. After type initialization the reference is fixed, but the
        /// dictionary's contents can still change.
        /// </summary>
        private static readonly Dictionary<string, string> cache;

        /// <summary>
        /// Each wrapper below reads and writes its backing field directly, with no validation,
        /// locking or change notification. Several wrappers use different names from their fields,
        /// for example bSuspended over suspended.
        /// </summary>
        private static System.ServiceModel.SecurityMode NetTcpSecurityMode { get => securityMode; set => securityMode = value; }
        private static string InternalCache { get => cacheValue; set => cacheValue = value; }
        private static string ServerNetName { get => serverNetName; set => serverNetName = value; }
        private static bool bSuspended { get => suspended; set => suspended = value; }
        private static bool bForciblySuspended { get => forciblySuspended; set => forciblySuspended = value; }
        private static bool bEnableRemoteRequest { get => remoteRequestEnabled; set => remoteRequestEnabled = value; }
        private static string RemovedLicenses { get => removedLicenseList; set => removedLicenseList = value; }

        /// <summary>
        /// Callers outside the class can read the port, but only this class can change it.
        /// </summary>
        public static string ServerNetPort { get => serverPort; private set => serverPort = value; }

        /// <summary>
        /// Typed by an interface from the imported NORDEVIAServiceCMS namespace; it is null until
        /// assigned.
        /// </summary>
        private static IMSZServiceCMS cmsService;

        private static IMSZWServiceCMS pageChannel;

        #region Access
        /// <summary>
        /// Each getter in this region passes its own fixed integer and TaskSlot.Primary to
        /// TaskSlot.T19SlFLSQ, then passes that result, null and ShardSlot.Primary to
        /// ShardSlot.T19SlFLSQ. The work is redone on every read, so cache the result in a local if
        /// it is needed more than once.
        /// </summary>
        private static string _server { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(1462, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _runtime { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(1514, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _developer { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(1566, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _client { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(1618, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _datalogger { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(1670, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _recipe { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(1722, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _vbnet { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(1774, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _scheduler { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(1826, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _networking { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(1878, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _redundancy { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(1930, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _debug { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(1982, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _modbus { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(2034, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _automation { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(2086, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _telemetry { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(2138, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _facilities { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(2190, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _iot { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(2242, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _linux { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(2294, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _geolocal { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(2346, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string ThreeDModule { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(2398, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _ARealty { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(2450, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _report { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(2502, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _dispatcher { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(2554, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _alarmstat { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(2606, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _opcuaserver { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(2658, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _deploy { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(2710, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _webclient5 { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(2762, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _webclient { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(2814, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _servertag { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(2866, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _clienttag { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(2918, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _drivers { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(2970, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _childs { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(3022, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _screens { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(3074, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _alarms { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(3126, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _net { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(3178, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _proenergy { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(3230, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _prolean { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(3282, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _sinstance { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(3334, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _little { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(3386, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _big { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(3438, TaskSlot.Primary), null, ShardSlot.Primary); }
        /// <summary>
        /// From here through _regCR the getters skip the ShardSlot step and return the
        /// TaskSlot.T19SlFLSQ result unchanged.
        /// </summary>
        private static string _sn { get => TaskSlot.T19SlFLSQ(3490, TaskSlot.Primary); }
        private static string _sitecode { get => TaskSlot.T19SlFLSQ(3670, TaskSlot.Primary); }
        private static string _expiringdate { get => TaskSlot.T19SlFLSQ(3890, TaskSlot.Primary); }
        private static string pgrCode { get => TaskSlot.T19SlFLSQ(4110, TaskSlot.Primary); }
        private static string _regRootCU { get => TaskSlot.T19SlFLSQ(4202, TaskSlot.Primary); }
        private static string _regRootCR { get => TaskSlot.T19SlFLSQ(4294, TaskSlot.Primary); }
        private static string _regCU { get => TaskSlot.T19SlFLSQ(4386, TaskSlot.Primary); }
        private static string _regCR { get => TaskSlot.T19SlFLSQ(4646, TaskSlot.Primary); }
        /// <summary>
        /// These last two return to the two-step TaskSlot-then-ShardSlot form used above.
        /// </summary>
        private static string _modifier { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(4866, TaskSlot.Primary), null, ShardSlot.Primary); }
        private static string _mshobj { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(4918, TaskSlot.Primary), null, ShardSlot.Primary); }
        #endregion
        #region Threads & Events
        /// <summary>
        /// None of these lock objects has an initializer, and C# throws ArgumentNullException when
        /// lock is given null. They must be assigned before any code locks on them.
        /// </summary>
        private static object syncRoot;
        private static object closingSession;
        private static object pendingLock;
        /// <summary>
        /// Field of the nested LicenseState type declared in S1sAJg8dN9KVA9gbph.
        /// </summary>
        private static S1sAJg8dN9KVA9gbph.LicenseState licenseState;
        private static Thread workerThread;
        private static Thread monitorThread;
        private static bool isShuttingDown;
        /// <summary>
        /// An AutoResetEvent releases a single waiting thread and then resets itself, so two Set
        /// calls before any wait count as one.
        /// </summary>
        private static AutoResetEvent requestEvent;
        private static AutoResetEvent reportSignal;
        /// <summary>
        /// Unlike the AutoResetEvent fields, this one stays signaled after Set, releasing every
        /// waiter until Reset is called.
        /// </summary>
        private static ManualResetEvent stopEvent;
        #endregion
        #region Variables
        /// <summary>
        /// These values are exposed read-only through the property block further down, for example
        /// MaxReceivedMessageSize and NetTcpServiceAddress.
        /// </summary>
        private static long maxMessageBytes;
        private static long maxWMessageBytes;
        private static string netTcpServiceUrl;
        private static string netTcpWServiceUrl;
        private static string hostName;
        private static string endpointUri;
        private static string requestIdTemplate;
        private static string baseUrl;
        private static TimeSpan timeoutSpan;
        private static TimeSpan wTimeoutSpan;
        #endregion
        /// <summary>
        /// Backing field for IsRemoved; it defaults to false.
        /// </summary>
        private static bool removed;
        #region Constants
        /// <summary>
        /// Builds a new five-element array on every read. Element 0 comes from aW7pGOgJy3lEjMgbLP
        /// for CommonApplicationData, and element 4 is the boxed separator char. The array then
        /// goes to InstanceHolder12.T19SlFLSQ together with the value TaskSlot.T19SlFLSQ gives for
        /// 6152.
        /// </summary>
        public static string FilePath {
            get {
                object[] parts = new object[5];
                parts[0] = aW7pGOgJy3lEjMgbLP(Environment.SpecialFolder.CommonApplicationData);
                // The ?. followed by ?? falls back to the RowPool value when licensePath is null
                // or when its Item1 is null. For example, a tuple with a non-null Item1 and a null
                // Item2 uses Item1 here and the fallback on the next line.
                parts[1] = licensePath?.Item1 ?? RowPool.T19SlFLSQ(ThemeSlot.T19SlFLSQ(ThemeSlot.Instance), RowPool.Slot10);
                parts[2] = licensePath?.Item2 ?? RowPool.T19SlFLSQ(ThemeSlot.T19SlFLSQ(ThemeSlot.Instance), RowPool.Slot11);
                // Unlike elements 1 and 2, this element has no override and always comes from
                // RowPool.Slot12.
                parts[3] = RowPool.T19SlFLSQ(ThemeSlot.T19SlFLSQ(ThemeSlot.Instance), RowPool.Slot12);
                parts[4] = Path.DirectorySeparatorChar;
                return InstanceHolder12.T19SlFLSQ(TaskSlot.T19SlFLSQ(6152, TaskSlot.Primary), parts, InstanceHolder12.BZJS3VphoB);
            }
        }
        /// <summary>
        /// Null by default, in which case FilePath uses the RowPool fallbacks for both of its
        /// middle elements.
        /// </summary>
        private static Tuple<string, string> licensePath;
        #endregion
        #region Main
        private static string[] stringsA;

        private static string pendingText;

        private static int maxAttempts;

        private static string netStateText;

        /// <summary>
        /// Exposed through the Serial property, which returns this value as a uint.
        /// </summary>
        private static uint resultCode;

        /// <summary>
        /// Readonly without an initializer, so it stays 0 unless a static constructor sets it. It
        /// is read through ScheduleTime.
        /// </summary>
        private static readonly int scheduleMinutes;

        /// <summary>
        /// Exposed under the name Krytp.
        /// </summary>
        private static bool forceCheck;

        /// <summary>
        /// Passes requestIdTemplate and a new four-element array of helper results to
        /// InstanceHolder12.T19SlFLSQ, then passes that result to ShardSlot.T19SlFLSQ with
        /// ShardSlot.Secondary rather than the Primary used by the Access region. It is recomputed
        /// on every read.
        /// </summary>
        private static string RequestID {
            get => ShardSlot.T19SlFLSQ(InstanceHolder12.T19SlFLSQ(requestIdTemplate, new object[] {
                                                                   InstanceHolder82.T19SlFLSQ(InstanceHolder82.Shared82H),
                                                                   RowPool.T19SlFLSQ(CacheSlot.T19SlFLSQ(CacheSlot.Instance), RowPool.IcUSMAC0ER),
                                                                   HeaderPool.T19SlFLSQ(CacheSlot.T19SlFLSQ(CacheSlot.Instance), HeaderPool.RhNS0Ialnk),
                                                                   HeaderPool.T19SlFLSQ(CacheSlot.T19SlFLSQ(CacheSlot.Instance), HeaderPool.Slot02) },
                                                               InstanceHolder12.BZJS3VphoB), null, ShardSlot.Secondary);
        }

        /// <summary>
        /// Combines baseUrl, the Shared82E value and the RowPool.Slot05 lookup through
        /// LockSlot.T19SlFLSQ, then applies the ShardSlot step with Secondary.
        /// </summary>
        private static string RequestID2 {
            get {
                try {
                    string d = RowPool.T19SlFLSQ(PartitionSlot.T19SlFLSQ(PartitionSlot.Instance),
                        RowPool.Slot05);
                    return ShardSlot.T19SlFLSQ(LockSlot.T19SlFLSQ(baseUrl,
                                                                  InstanceHolder82.T19SlFLSQ(
                                                                      InstanceHolder82.Shared82E),
                                                                  d, LockSlot.Instance), null, ShardSlot.Secondary);
                }
                catch (Exception) {
                    return ShardSlot.T19SlFLSQ(InstanceHolder82.T19SlFLSQ(
                        InstanceHolder82.Shared82E), null, ShardSlot.Secondary);
                }
            }
        }

        /// <summary>
        /// Uses the same two-step lookup as the Access region, with its own integer.
        /// </summary>
        private static string modulesTag { get => ShardSlot.T19SlFLSQ(TaskSlot.T19SlFLSQ(1336, TaskSlot.Primary), null, ShardSlot.Primary); }
        #endregion
        #region TimeOuts
        /// <summary>
        /// Both wait values come from readonly fields, so they can only be fixed during type
        /// initialization.
        /// </summary>
        private static int WaitTime { get => waitMillis; }
        private static int WaitWTime { get => waitWMillis; }

        private static TimeSpan Timeout { get => timeoutSpan; }

        private static TimeSpan WTimeout { get => wTimeoutSpan; }

        /// <summary>
        /// Public callers can read this flag, but only this class can set it.
        /// </summary>
        public static bool IsRemoved { get => removed; private set => removed = value; }
        #endregion

        private static string NetState { get => netStateText; }

        /// <summary>
        /// The read-only views below return their fields unchanged. Some names differ from what
        /// they return: WServerPort returns endpointUri, ProcessName returns licenseFileName and
        /// Serial returns resultCode.
        /// </summary>
        private static string NetTcpServiceAddress { get => netTcpServiceUrl; }
        private static string NetTcpWServiceAddress { get => netTcpWServiceUrl; }
        private static long MaxReceivedMessageSize { get => maxMessageBytes; }
        private static long MaxReceivedWMessageSize { get => maxWMessageBytes; }
        private static uint Serial { get => resultCode; }
        private static int ScheduleTime { get => scheduleMinutes; }
        private static bool Krytp { get => forceCheck; }
        private static string ProcessName { get => licenseFileName; }
        private static string WHostName { get => hostName; }
        private static string WServerPort { get => endpointUri; }

        private static string[] stringsB;

        private static readonly int waitMillis;

        private static readonly int waitWMillis;

        /// <summary>
        /// A single static ServiceClient reference shared by all code in the process.
        /// </summary>
        private static ServiceClient current;

        /// <summary>
        /// Multiple handlers can be combined into this field, and a null value means none is
        /// attached.
        /// </summary>
        private static EventHandler<NORDEVIAEventArgs> keyChangeHandler;

        private static object serialSource;

        /// <summary>
        /// Both DateTime fields start at DateTime.MinValue until assigned.
        /// </summary>
        private static DateTime lastCheckTime;
        private static DateTime endedAt;

        /// <summary>
        /// Nullable so that null can mean no result has been stored yet, which is different from a
        /// stored false.
        /// </summary>
        private static bool? cachedLicenseValid;
        private static string licenseFileName;


        /// <summary>
        /// Null until assigned. A Mutex is owned by the thread that acquires it, and only that
        /// thread can release it.
        /// </summary>
        private static Mutex instanceMutex;
    }
}
