using System;

namespace AlriRex
{
    /// <summary>The settings the server hands to its historian and event loggers.</summary>
    public class UFUAHistorianConfiguration
    {
        public string DefaultSettings { get; set; }
        public string SafelySettings { get; set; }
        public int RedundancyServerId { get; set; }
        public int RedundancyHistoryThreadPool { get; set; }
        public int RedundancyMaxSyncEntities { get; set; }
        public int MaxConcurrentAccess { get; set; }
        public TimeSpan ErrorTimeInterval { get; set; }
        public TimeSpan defaultMaxAge { get; set; }
        public int MaxErrorBeforeFlush { get; set; }
        public int MaxErrorCacheSize { get; set; }
        public int MaxDeletingEntities { get; set; }
        public int MinPendingEntities { get; set; }
        public int MaxPendingEntities { get; set; }
        public int MaxDeleteProcess { get; set; }
        public int MaxRestoreProcess { get; set; }
        public long MaxTotalSafelyFilesSize { get; set; }
        public bool EnableEventDataProtection { get; set; }
    }
}
