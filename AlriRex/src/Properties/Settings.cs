namespace AlriRex.Properties
{
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>The DeleteHistoryData tool (a dotnet program), beside the program.</summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("DeleteHistoryData/DeleteHistoryData.exe")]
        public string DeleteHistoryDataToolName => (string)this["DeleteHistoryDataToolName"];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("HistorianData")]
        public string HistorianFlushFolderName => (string)this["HistorianFlushFolderName"];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue(".xml")]
        public string HistorianFlushFileExt => (string)this["HistorianFlushFileExt"];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("EventData")]
        public string EventFlushFolderName => (string)this["EventFlushFolderName"];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("Events")]
        public string EventFlushBaseName => (string)this["EventFlushBaseName"];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue(".xml")]
        public string EventFlushFileExt => (string)this["EventFlushFileExt"];

        /// <summary>Milliseconds to pause between the entries written to a safe file.</summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("0")]
        public int FlushDataSleepTime => (int)this["FlushDataSleepTime"];
    }
}
