namespace DataLoggerModel
{
    /// <summary>How the server runs its data loggers: the default database (an XPO connection
    /// string), the store beside which the "safely" files are written, and the restore limits.</summary>
    public class DataLoggerConfiguration
    {
        public string xpoDataConnectionString;
        public string xpoSafeDataConnectionString;
        public int redundancyServerId;
        public int redundancyHistoryThreadPool;
        public int redundancyMaxSyncRecords;
        public int MaxRestoreProcess;
        public long MaxTotalSafelyFilesSize;
    }

    /// <summary>Why a row was recorded.</summary>
    public enum DataLoggerRecordingType
    {
        /// <summary>On a change of a column's value (after the hysteresis time).</summary>
        Instantly,
        /// <summary>On the recording time interval.</summary>
        Periodic,
        /// <summary>When the logger's recording tag is set.</summary>
        intervalRecord
    }

    /// <summary>How the server drives a data logger from its tags.</summary>
    public enum RecordingType
    {
        Periodic,
        OnChange
    }
}
