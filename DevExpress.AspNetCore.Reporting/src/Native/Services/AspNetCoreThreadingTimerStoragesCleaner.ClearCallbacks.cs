namespace DevExpress.AspNetCore.Reporting.Native.Services {
    public sealed partial class AspNetCoreThreadingTimerStoragesCleaner {
        /// <summary>Removes the reports, documents and exported documents older than their time to live.</summary>
        void Clear() {
            ClearCore("report", reportStorage.Clean, storageSettings.ReportTimeToLive);
            ClearCore("document", documentStorage.Clean, storageSettings.DocumentTimeToLive);
            ClearCore("exported document", exportedDocumnetsStorage.Clean, storageSettings.ExportedDocumentTimeToLive);
        }

        /// <summary>Removes the cached report sources older than their time to live.</summary>
        void ClearCache() {
            ClearCore("cache", reportManagementService.ClearCache, cacheSettings.StorageTimeToLive);
        }
    }
}
