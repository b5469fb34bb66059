using System.Configuration;

namespace DorsaNex.Properties
{
    /// <summary>Where and how often the alarm sources store their alarms' state.</summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>Folder of the alarm stores beside the retentive store.</summary>
        [ApplicationScopedSetting, DefaultSettingValue("Alarms")]
        public string TypeLabel => (string)this[nameof(TypeLabel)];

        [ApplicationScopedSetting, DefaultSettingValue(".xml")]
        public string DefaultFileExt => (string)this[nameof(DefaultFileExt)];

        /// <summary>Added to a store file that cannot be opened when it is moved aside.</summary>
        [ApplicationScopedSetting, DefaultSettingValue(".bak")]
        public string UpdateExt => (string)this[nameof(UpdateExt)];

        /// <summary>Milliseconds between a change and its save; changes in between are saved together.</summary>
        [ApplicationScopedSetting, DefaultSettingValue("1000")]
        public int DelaySavePersistence => (int)this[nameof(DelaySavePersistence)];
    }
}
