using System.Configuration;

namespace LandeVo.Properties
{
    /// <summary>
    /// The toolbox subfolder of the screen types folder ("&lt;screen types&gt;\Toolbox\&lt;version&gt;\").
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [ApplicationScopedSetting]
        [DefaultSettingValue("Toolbox")]
        public string ToolBoxFolder => (string)this[nameof(ToolBoxFolder)];
    }
}
