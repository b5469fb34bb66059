using System.Configuration;

namespace ScreenManager.Properties
{
    /// <summary>
    /// Where a project keeps its screens ("&lt;project&gt;/Screens/Main.xaml", settings beside it)
    /// and the name a new screen gets.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [ApplicationScopedSetting]
        [DefaultSettingValue("Screens")]
        public string TypeLabel => (string)this[nameof(TypeLabel)];

        [ApplicationScopedSetting]
        [DefaultSettingValue(".xaml")]
        public string DefaultFileExt => (string)this[nameof(DefaultFileExt)];

        [ApplicationScopedSetting]
        [DefaultSettingValue("Screen")]
        public string DefaultScreenName => (string)this[nameof(DefaultScreenName)];
    }
}
