using System.Configuration;
using System.IO;

namespace ADServerInfo
{
    /// <summary>
    /// Where the alarm dispatcher service keeps its files.
    /// </summary>
    public class ADServerInfo
    {
        /// <summary>
        /// The list of the plug-ins installed with the service, beside this assembly:
        /// &lt;plugins&gt;&lt;plugin name="..." pluginclass="..." file="..." /&gt;&lt;/plugins&gt;.
        /// </summary>
        public static string GetPluginListFile()
        {
            return Path.Combine(Path.GetDirectoryName(typeof(ADServerInfo).Assembly.Location), Settings.Default.PluginListFile);
        }

        private sealed class Settings : ApplicationSettingsBase
        {
            public static Settings Default { get; } = (Settings)Synchronized(new Settings());

            [ApplicationScopedSetting]
            [DefaultSettingValue("ADPlugins.xml")]
            public string PluginListFile => (string)this[nameof(PluginListFile)];
        }
    }

    /// <summary>
    /// A plug-in of the plug-in list: its name, class and assembly file.
    /// </summary>
    public class pluginDesc
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string AssemblyName { get; set; }
    }
}
