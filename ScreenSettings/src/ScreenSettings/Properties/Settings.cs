using System.Configuration;

namespace ScreenSettings.Properties
{
    /// <summary>
    /// The files kept beside a screen's .xaml (settings, style, layout) and the XAML of a new screen.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [ApplicationScopedSetting]
        [DefaultSettingValue(".set")]
        public string SettingsExt => (string)this[nameof(SettingsExt)];

        [ApplicationScopedSetting]
        [DefaultSettingValue(".style")]
        public string StyleExt => (string)this[nameof(StyleExt)];

        [ApplicationScopedSetting]
        [DefaultSettingValue(".layout")]
        public string LayoutExt => (string)this[nameof(LayoutExt)];

        [ApplicationScopedSetting]
        [DefaultSettingValue("Background")]
        public string BackgroundTag => (string)this[nameof(BackgroundTag)];

        [ApplicationScopedSetting]
        [DefaultSettingValue("<Canvas xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" />")]
        public string WPFDefaultXAML => (string)this[nameof(WPFDefaultXAML)];
    }
}
