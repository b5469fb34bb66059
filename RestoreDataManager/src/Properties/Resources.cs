namespace RestoreDataManager.Properties
{
    /// <summary>
    /// The messages the restore helper logs.
    /// </summary>
    internal static class Resources
    {
        internal static string ErrorRemovingRestoreFile => "Error removing a restored file: {0}";

        internal static string ErrorRunningRestoreTool => "The restore tool {0} failed restoring {1}: {2}";

        internal static string RestoreToolInfoMessage => "Restore tool {0} ({1}): {2}";

        internal static string ErrorStartingRestoreTool => "The restore tool {0} could not be started for {1}: {2}";
    }
}
