namespace DataLoggerManager.Properties
{
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("DataLoggerData")]
        public string DataLoggerFlushFolderName => (string)this["DataLoggerFlushFolderName"];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue(".xml")]
        public string DataLoggerFlushFileExt => (string)this["DataLoggerFlushFileExt"];
    }
}
