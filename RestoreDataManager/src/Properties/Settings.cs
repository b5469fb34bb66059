namespace RestoreDataManager.Properties
{
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>The restore tool (a dotnet program, RestoreDataManager's RestoreData); [CURRENTFOLDER] is
        /// the program's folder.</summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("[CURRENTFOLDER]RestoreData/RestoreData.dll")]
        public string RestoreToolName => (string)this["RestoreToolName"];
    }
}
