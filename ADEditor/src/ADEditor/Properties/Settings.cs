using System.Configuration;

namespace ADEditor.Properties
{
    /// <summary>
    /// Where a project keeps its alarm dispatcher settings
    /// ("&lt;project&gt;/AlarmDispatcher/AlarmDispatcher.ADServer") and how the runtime copy is named.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [ApplicationScopedSetting]
        [DefaultSettingValue("AlarmDispatcher")]
        public string TypeLabel => (string)this[nameof(TypeLabel)];

        [ApplicationScopedSetting]
        [DefaultSettingValue("AlarmDispatcher")]
        public string DefaultProjectName => (string)this[nameof(DefaultProjectName)];

        [ApplicationScopedSetting]
        [DefaultSettingValue(".ADServer")]
        public string DefaultFileExt => (string)this[nameof(DefaultFileExt)];

        /// <summary>Appended to the design file's name to name the copy the service reads.</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue(".runtime")]
        public string RuntimeDBExt => (string)this[nameof(RuntimeDBExt)];
    }
}
