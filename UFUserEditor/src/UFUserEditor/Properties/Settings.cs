using System.Configuration;

namespace UFUserEditor.Properties
{
    /// <summary>
    /// Where the user document of a project is kept: "&lt;project&gt;/UFUser/User.UFUser", opened
    /// through a runtime copy with CoreExt appended.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [ApplicationScopedSetting]
        [DefaultSettingValue("UFUser/")]
        public string TypeLabel => (string)this[nameof(TypeLabel)];

        [ApplicationScopedSetting]
        [DefaultSettingValue("User")]
        public string DefaultProjectName => (string)this[nameof(DefaultProjectName)];

        [ApplicationScopedSetting]
        [DefaultSettingValue(".UFUser")]
        public string DefaultFileExt => (string)this[nameof(DefaultFileExt)];

        [ApplicationScopedSetting]
        [DefaultSettingValue(".core")]
        public string CoreExt => (string)this[nameof(CoreExt)];
    }
}
