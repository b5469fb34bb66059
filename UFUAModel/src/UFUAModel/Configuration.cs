using System;
using DevExpress.Xpo;

namespace UFUAModel
{
    /// <summary>
    /// Server settings kept in the project database: identity shown in the server status,
    /// default access of anonymous users, connections and limits of the historian, event and
    /// audit loggers. Null limits are filled by EnsureDefaultSettings.
    /// </summary>
    [NonPersistent]
    public abstract class ConfigurationBase : UFUABaseObject
    {
        protected ConfigurationBase(Session session) : base(session) { }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            ConfigurationId = Guid.NewGuid();
        }

        public Guid ConfigurationId { get => GetPropertyValue<Guid>(nameof(ConfigurationId)); set => SetPropertyValue(nameof(ConfigurationId), value); }
        public string ApplicationName { get => GetPropertyValue<string>(nameof(ApplicationName)); set => SetPropertyValue(nameof(ApplicationName), value); }
        public string ParentApplicationName { get => GetPropertyValue<string>(nameof(ParentApplicationName)); set => SetPropertyValue(nameof(ParentApplicationName), value); }
        public string ManufacturerName { get => GetPropertyValue<string>(nameof(ManufacturerName)); set => SetPropertyValue(nameof(ManufacturerName), value); }
        public string ProductName { get => GetPropertyValue<string>(nameof(ProductName)); set => SetPropertyValue(nameof(ProductName), value); }
        public string ProductUri { get => GetPropertyValue<string>(nameof(ProductUri)); set => SetPropertyValue(nameof(ProductUri), value); }
        public string SoftwareVersion { get => GetPropertyValue<string>(nameof(SoftwareVersion)); set => SetPropertyValue(nameof(SoftwareVersion), value); }
        public string BuildNumber { get => GetPropertyValue<string>(nameof(BuildNumber)); set => SetPropertyValue(nameof(BuildNumber), value); }
        public DateTime BuildDate { get => GetPropertyValue<DateTime>(nameof(BuildDate)); set => SetPropertyValue(nameof(BuildDate), value); }

        /// <summary>Access mask and level of sessions whose user has none of their own.</summary>
        public int DefaultAccessMask { get => GetPropertyValue<int>(nameof(DefaultAccessMask)); set => SetPropertyValue(nameof(DefaultAccessMask), value); }
        public int DefaultAccessLevel { get => GetPropertyValue<int>(nameof(DefaultAccessLevel)); set => SetPropertyValue(nameof(DefaultAccessLevel), value); }

        /// <summary>Polling time of driver tags that name none, in milliseconds.</summary>
        public int DefaultDataIOSamplingInterval { get => GetPropertyValue<int>(nameof(DefaultDataIOSamplingInterval)); set => SetPropertyValue(nameof(DefaultDataIOSamplingInterval), value); }

        [Size(SizeAttribute.Unlimited)]
        public string HistorianDefaultConnection { get => GetPropertyValue<string>(nameof(HistorianDefaultConnection)); set => SetPropertyValue(nameof(HistorianDefaultConnection), value); }
        [Size(SizeAttribute.Unlimited)]
        public string EventDefaultConnection { get => GetPropertyValue<string>(nameof(EventDefaultConnection)); set => SetPropertyValue(nameof(EventDefaultConnection), value); }
        [Size(SizeAttribute.Unlimited)]
        public string AuditTraceDefaultConnection { get => GetPropertyValue<string>(nameof(AuditTraceDefaultConnection)); set => SetPropertyValue(nameof(AuditTraceDefaultConnection), value); }
        public bool EnableEventDataProtection { get => GetPropertyValue<bool>(nameof(EnableEventDataProtection)); set => SetPropertyValue(nameof(EnableEventDataProtection), value); }
        public TimeSpan EventMaxAge { get => GetPropertyValue<TimeSpan>(nameof(EventMaxAge)); set => SetPropertyValue(nameof(EventMaxAge), value); }

        public int? MaxHistoryAlarmsBranches { get => GetPropertyValue<int?>(nameof(MaxHistoryAlarmsBranches)); set => SetPropertyValue(nameof(MaxHistoryAlarmsBranches), value); }
        public int? RedundancyMaxSyncEntities { get => GetPropertyValue<int?>(nameof(RedundancyMaxSyncEntities)); set => SetPropertyValue(nameof(RedundancyMaxSyncEntities), value); }
        public int? MaxConcurrentHistoricalAccess { get => GetPropertyValue<int?>(nameof(MaxConcurrentHistoricalAccess)); set => SetPropertyValue(nameof(MaxConcurrentHistoricalAccess), value); }
        /// <summary>Seconds to wait before retrying a failed history write.</summary>
        public int? WaitHistoryRetryTime { get => GetPropertyValue<int?>(nameof(WaitHistoryRetryTime)); set => SetPropertyValue(nameof(WaitHistoryRetryTime), value); }
        public int? MaxHistoryErrorBeforeFlush { get => GetPropertyValue<int?>(nameof(MaxHistoryErrorBeforeFlush)); set => SetPropertyValue(nameof(MaxHistoryErrorBeforeFlush), value); }
        public int? MaxHistoryErrorCacheSize { get => GetPropertyValue<int?>(nameof(MaxHistoryErrorCacheSize)); set => SetPropertyValue(nameof(MaxHistoryErrorCacheSize), value); }
        public int? MaxHistoryDeletingEntities { get => GetPropertyValue<int?>(nameof(MaxHistoryDeletingEntities)); set => SetPropertyValue(nameof(MaxHistoryDeletingEntities), value); }
        public int? MinHistoryPendingEntities { get => GetPropertyValue<int?>(nameof(MinHistoryPendingEntities)); set => SetPropertyValue(nameof(MinHistoryPendingEntities), value); }
        public int? MaxHistoryPendingEntities { get => GetPropertyValue<int?>(nameof(MaxHistoryPendingEntities)); set => SetPropertyValue(nameof(MaxHistoryPendingEntities), value); }
        public int? MaxHistoryDeleteProcess { get => GetPropertyValue<int?>(nameof(MaxHistoryDeleteProcess)); set => SetPropertyValue(nameof(MaxHistoryDeleteProcess), value); }
        /// <summary>Threads restoring "safely" files; below zero, one per logical processor.</summary>
        public int? MaxHistoryRestoreProcess { get => GetPropertyValue<int?>(nameof(MaxHistoryRestoreProcess)); set => SetPropertyValue(nameof(MaxHistoryRestoreProcess), value); }
        /// <summary>Bytes the "safely" files may take before the oldest are dropped.</summary>
        public long? MaxHistoryTotalSafelyFilesSize { get => GetPropertyValue<long?>(nameof(MaxHistoryTotalSafelyFilesSize)); set => SetPropertyValue(nameof(MaxHistoryTotalSafelyFilesSize), value); }

        /// <summary>
        /// Gives an empty application name the one passed in and every unset limit its default,
        /// so the server and its loggers can read the limits' values without checks.
        /// </summary>
        public virtual void EnsureDefaultSettings(string applicationName)
        {
            if (string.IsNullOrEmpty(ApplicationName))
                ApplicationName = applicationName;
            if (DefaultDataIOSamplingInterval <= 0)
                DefaultDataIOSamplingInterval = 1000;
            if (EventMaxAge <= TimeSpan.Zero)
                EventMaxAge = TimeSpan.FromDays(365);
            MaxHistoryAlarmsBranches = MaxHistoryAlarmsBranches ?? 100;
            RedundancyMaxSyncEntities = RedundancyMaxSyncEntities ?? 1000;
            MaxConcurrentHistoricalAccess = MaxConcurrentHistoricalAccess ?? 10;
            WaitHistoryRetryTime = WaitHistoryRetryTime ?? 30;
            MaxHistoryErrorBeforeFlush = MaxHistoryErrorBeforeFlush ?? 10;
            MaxHistoryErrorCacheSize = MaxHistoryErrorCacheSize ?? 10000;
            MaxHistoryDeletingEntities = MaxHistoryDeletingEntities ?? 1000;
            MinHistoryPendingEntities = MinHistoryPendingEntities ?? 100;
            MaxHistoryPendingEntities = MaxHistoryPendingEntities ?? 100000;
            MaxHistoryDeleteProcess = MaxHistoryDeleteProcess ?? 1;
            MaxHistoryRestoreProcess = MaxHistoryRestoreProcess ?? -1;
            MaxHistoryTotalSafelyFilesSize = MaxHistoryTotalSafelyFilesSize ?? 1024L * 1024 * 1024;
        }
    }

    /// <summary>The server's configuration row; its drivers and base addresses hang off it.</summary>
    public class UFUAConfiguration : ConfigurationBase
    {
        public UFUAConfiguration(Session session) : base(session) { }

        /// <summary>Redundant servers, ';'-separated; empty when the server runs alone.</summary>
        public string ListRedundancyServers { get => GetPropertyValue<string>(nameof(ListRedundancyServers)); set => SetPropertyValue(nameof(ListRedundancyServers), value); }

        /// <summary>Driver list: the plug-ins the server loads at start.</summary>
        [Association("UFUAConfiguration-ComunicationDrivers"), Aggregated]
        public XPCollection<UFUACommunicationDriver> ComunicationDrivers => GetCollection<UFUACommunicationDriver>(nameof(ComunicationDrivers));

        [Association("UFUAConfiguration-BaseAddresses"), Aggregated]
        public XPCollection<AddressBase> BaseAddresses => GetCollection<AddressBase>(nameof(BaseAddresses));
    }

    /// <summary>A driver of the driver list: its assembly, beside the server, and its names.</summary>
    public class UFUACommunicationDriver : UFUABaseObject
    {
        public UFUACommunicationDriver(Session session) : base(session) { }

        public string FriendlyName { get => GetPropertyValue<string>(nameof(FriendlyName)); set => SetPropertyValue(nameof(FriendlyName), value); }
        public string AssemblyName { get => GetPropertyValue<string>(nameof(AssemblyName)); set => SetPropertyValue(nameof(AssemblyName), value); }

        [Association("UFUAConfiguration-ComunicationDrivers")]
        public UFUAConfiguration Configuration { get => GetPropertyValue<UFUAConfiguration>(nameof(Configuration)); set => SetPropertyValue(nameof(Configuration), value); }
    }

    /// <summary>An endpoint address of the server (e.g. opc.tcp://host:port) and its transport.</summary>
    public class AddressBase : XPObject
    {
        public AddressBase(Session session) : base(session) { }

        public string Path { get => GetPropertyValue<string>(nameof(Path)); set => SetPropertyValue(nameof(Path), value); }
        public string Transport { get => GetPropertyValue<string>(nameof(Transport)); set => SetPropertyValue(nameof(Transport), value); }
        public bool Enabled { get => GetPropertyValue<bool>(nameof(Enabled)); set => SetPropertyValue(nameof(Enabled), value); }

        [Association("UFUAConfiguration-BaseAddresses")]
        public UFUAConfiguration Configuration { get => GetPropertyValue<UFUAConfiguration>(nameof(Configuration)); set => SetPropertyValue(nameof(Configuration), value); }
    }
}
