namespace DrariNex.Properties
{
    /// <summary>
    /// The log name and messages of the retentive-tag store.
    /// </summary>
    internal static class Resources
    {
        internal static string Server => "Server";

        internal static string ErrorCreatingDataLayer => "The retained value store of {0} cannot be opened: {1}";

        internal static string TimeStampOnMessage => "{0:G} : {1}";

        internal static string ErrorOnSaving => "The retained value of {0} cannot be saved: {1}";
    }
}
