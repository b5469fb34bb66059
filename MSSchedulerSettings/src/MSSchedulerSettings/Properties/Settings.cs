using System.Configuration;

namespace MSSchedulerSettings.Properties
{
    /// <summary>
    /// Where a project keeps its scheduler settings ("&lt;project&gt;/SchedulerServer/SchedulerServer.MSServer")
    /// and how the runtime copy of the store is named.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [ApplicationScopedSetting]
        [DefaultSettingValue("SchedulerServer")]
        public string TypeLabel => (string)this[nameof(TypeLabel)];

        [ApplicationScopedSetting]
        [DefaultSettingValue("SchedulerServer")]
        public string DefaultProjectName => (string)this[nameof(DefaultProjectName)];

        [ApplicationScopedSetting]
        [DefaultSettingValue(".MSServer")]
        public string DefaultFileExt => (string)this[nameof(DefaultFileExt)];

        [ApplicationScopedSetting]
        [DefaultSettingValue("Scheduler")]
        public string AppNameSuffix => (string)this[nameof(AppNameSuffix)];

        /// <summary>The connection-string part naming the store file of an XML store.</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("Data Source")]
        public string RuntimeDBFiledBase => (string)this[nameof(RuntimeDBFiledBase)];

        /// <summary>The connection-string part naming the store of an in-memory store.</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("Data Source")]
        public string RuntimeDBConnString => (string)this[nameof(RuntimeDBConnString)];

        /// <summary>Appended to the design store's name to name the runtime store.</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue(".runtime")]
        public string RuntimeDBExt => (string)this[nameof(RuntimeDBExt)];
    }
}
