using System.Configuration;

namespace SVGHelper.Properties
{
    /// <summary>
    /// The tags of an SVG screen's symbols and styles, and the extension of the tag-binding file
    /// kept beside a screen ("Main" gives "Main.xml").
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [ApplicationScopedSetting]
        [DefaultSettingValue("projectsymbol")]
        public string ProjectSymbolTag => (string)this[nameof(ProjectSymbolTag)];

        [ApplicationScopedSetting]
        [DefaultSettingValue("symbol")]
        public string SymbolTag => (string)this[nameof(SymbolTag)];

        [ApplicationScopedSetting]
        [DefaultSettingValue("symbolstyle")]
        public string SymbolStyleTag => (string)this[nameof(SymbolStyleTag)];

        [ApplicationScopedSetting]
        [DefaultSettingValue("basestyle")]
        public string BaseStyleTag => (string)this[nameof(BaseStyleTag)];

        [ApplicationScopedSetting]
        [DefaultSettingValue(".xml")]
        public string EntityReferenceExportExtension => (string)this[nameof(EntityReferenceExportExtension)];
    }
}
