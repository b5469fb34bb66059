using System;

namespace DataLoggerManager
{
    /// <summary>Rows of a data logger written to a safely file (ErrorMessage set when that failed).</summary>
    public class FlushedDataSafelyEventArgs : EventArgs
    {
        public string DataLoggerName { get; set; }
        public int RecordsCounter { get; set; }
        public string FilePath { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>A data logger went into or out of its error state.</summary>
    public class ErrorStateChangedEventArgs : EventArgs
    {
        public string DataLoggerName { get; set; }
        public bool bErrorState { get; set; }
        public string ErrorMessage { get; set; }
    }

    internal static class SettingsNameConstants
    {
        /// <summary>Folder, subfolder, separator: the safely files folder with a trailing separator.</summary>
        internal const string PATH_FORMAT = "{0}{2}{1}{2}";
        internal const string THREAD_POOL_NAME = "DataLoggerManager";
        /// <summary>Table and a new GUID: the name an invalid table is renamed to.</summary>
        internal const string OLD_SCHEMA_INVALID_FORMAT = "{0}_{1:N}";
        internal const string SAFELY_FILES_SEARCH_PATTERN_FORMAT = "*{0}";
        /// <summary>Provider and connection: the key of the checks of one database.</summary>
        internal const string DLC_WRITING_FORMAT = "{0}|{1}";
    }
}
