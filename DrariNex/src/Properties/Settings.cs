namespace DrariNex.Properties
{
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>The folder of the retained tags' files, beside the retentive store.</summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("Retentive")]
        public string TypeLabel => (string)this["TypeLabel"];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue(".xml")]
        public string DefaultFileExt => (string)this["DefaultFileExt"];

        /// <summary>Milliseconds between two saves of one tag.</summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("1000")]
        public int DelaySavePersistence => (int)this["DelaySavePersistence"];
    }
}
