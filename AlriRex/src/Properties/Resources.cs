namespace AlriRex.Properties
{
    /// <summary>
    /// The log source and messages of the historian and event loggers.
    /// </summary>
    internal static class Resources
    {
        internal static string LoggerSource => "Historian";

        internal static string ErrorStartingDeleteTool => "The delete tool {0} could not be started for {1}: {2}";

        internal static string FailedCreateDataLayer => "Failed to open the history database {0}: {1}";

        internal static string FailedDeleteEntities => "Failed to delete old history entries of {1} in {0}: {2}";

        internal static string FailedUpdateDatabase => "Failed to update the history database {0}: {1}";

        /// <summary>The search pattern of files with the given extension.</summary>
        internal static string FileExtensionFormatUpper => "*{0}";

        internal static string FlushDataSafely => "{1} history entries were written to the safe files {0}.";

        internal static string FlushDataSafelyCacheExceeded => "The safe-file cache is full ({0} entries): new history entries are discarded.";

        internal static string MaxPendingEntitiesEntered => "More than {0} history entries are pending: new entries go to the safe files.";

        internal static string MaxPendingEntitiesStopped => "Fewer than {0} history entries are pending: entries go to the database again.";

        /// <summary>The DeleteHistoryData arguments: connection, maximum age, batch size, node id,
        /// calling process id.</summary>
        internal static string ParamsDeleteHistoryTool => "\"-CSTR:{0}\" -AGE:{1} -TAKE:{2} \"-TID:{3}\" -PID:{4}";

        internal static string ReadLastHistoryValueFailed => "Failed to read the last history value of {0}: {1}";

        internal static string SafelyFilesRemoved => "The oldest safe files in {0} were removed to keep the folder under its size limit.";

        internal static string UpdateHistoryDataFailed => "Failed to update the history data log of {0}: {1}";
    }
}
