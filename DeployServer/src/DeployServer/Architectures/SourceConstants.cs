namespace DeployServer.Architectures {
    /// <summary>
    /// Setting keys the server reads from its configuration, and the fixed names of its endpoints.
    /// </summary>
    public static class SourceConstants {
        public const string appPath = "AppPath";
        public const string SettingsMaxLength = "SettingsMaxLength";
        public const string UserAdmin = "UserAdmin";
        public const string PasswordAdmin = "PasswordAdmin";
        public const string HubMaximumReceiveMessageSize = "HubMaximumReceiveMessageSize";
        public const string SignalRBufferSize = "SignalRBufferSize";
        public const string TypeConnection = "TypeConnection";
        public const string Sqlite = "Sqlite";
        public const string connectionString = "DefaultConnection";
        public const string DefaultName = "default";
        public const string DefaultPtern = "{controller=Home}/{action=Index}/{id?}";
        public const string HubName = "/deployserverhub";
    }
}
