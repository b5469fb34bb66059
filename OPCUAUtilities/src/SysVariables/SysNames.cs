namespace SysVariables
{
    /// <summary>
    /// Names of the system variables the client side publishes, and of the data sink that holds
    /// them.
    /// </summary>
    public static class SysNames
    {
        public const string dataSynkName = "SysVariables";

        /// <summary>The host the redundant connections last switched to.</summary>
        public const string LastHostNameUsed = "LastHostNameUsed";

        /// <summary>True while no connection to a server is up.</summary>
        public const string ServerConnectionError = "ServerConnectionError";
    }
}
