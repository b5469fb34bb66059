namespace DataLoggerManager.Properties
{
    /// <summary>
    /// The log name and messages of the data logger engine.
    /// </summary>
    internal static class Resources
    {
        internal static string DataLoggerLogName => "DataLogger";

        internal static string FailedToAddDataLoggerEntry => "Failed to add an entry to the data logger {0}: {1}";

        internal static string FailedToChangeDataLoggerSchema => "The table of the data logger did not match its columns ({0}).\nThe table {1} was renamed {2} and a new one created.";

        internal static string FailedToCleanDataLogger => "Failed to delete the old rows of the data logger: {0}";

        internal static string FailedToResetDataLogger => "Failed to reset the data logger: {0}";

        internal static string FailedToVerifyDataLogger => "Failed to check the database of the data logger: {0}";

        internal static string FailedToWriteDataLoggerEntries => "Failed to write the data logger rows: {0}";

        internal static string ResumeFromErrorState => "The data logger writes to its database again.";

        internal static string SafelyFilesRemoved => "The oldest safely files in {0} were removed to keep the folder under its size limit.";

        internal static string UriFlushDataSafelyIsEmpty => "No folder is set for the data logger's safely files: the rows are lost.";
    }
}
