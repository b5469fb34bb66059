using System.Collections.Generic;

namespace OPCUAViewModel
{
    /// <summary>
    /// The connection options a document (project, screen, recipe, report) registers for its
    /// session with RealTimeConnectionManagerViewModel.AddSessionSettings: publishing and sampling
    /// rates, clean-up of unused items, security, and per-application overrides.
    /// </summary>
    public class SessionSettings
    {
        /// <summary>
        /// The text put back between a renamed server and the rest of a data source, so
        /// "SRV\SQLEXPRESS" renamed to "SRV2" gives "SRV2\SQLEXPRESS".
        /// </summary>
        public const string UASchemeDelimiter = "\\";

        public SessionSettings()
        {
            MapAppNameSettings = new Dictionary<string, AppNameSettings>();
            PublishingInterval = 1000;
            FastSamplingInterval = 500;
            SlowSamplingInterval = 5000;
            RemoveDisabledItemAfterSecs = 30;
            MaxCleanCount = 2;
            DisableWhenNotUsed = true;
        }

        /// <summary>The title of the parent document, whose settings serve when these have no
        /// per-application entries.</summary>
        public string ParentTitle { get; set; }

        public string AppName { get; set; }

        public string AddressSpaceName { get; set; }

        public int PublishingInterval { get; set; }

        /// <summary>The sampling interval of items in use.</summary>
        public int FastSamplingInterval { get; set; }

        /// <summary>The sampling interval of items nobody uses any longer.</summary>
        public int SlowSamplingInterval { get; set; }

        /// <summary>Zero or less turns the clean-up of disabled and unused items off.</summary>
        public int RemoveDisabledItemAfterSecs { get; set; }

        /// <summary>The most items removed in one clean-up pass.</summary>
        public int MaxCleanCount { get; set; }

        /// <summary>An item whose last user lets it go stops being monitored.</summary>
        public bool DisableWhenNotUsed { get; set; }

        public bool UseAlwaysSecureConnections { get; set; }

        public bool ConnectItemsAtStartup { get; set; }

        /// <summary>The servers (application names) of a redundant set.</summary>
        public string[] ServerArray { get; set; }

        /// <summary>Per-application overrides, keyed by application name.</summary>
        public Dictionary<string, AppNameSettings> MapAppNameSettings { get; set; }
    }

    /// <summary>
    /// The options of one application (server) of a session: renames, backup server, security
    /// and rates. Built from the session's settings, then overridden.
    /// </summary>
    public class AppNameSettings
    {
        public AppNameSettings()
            : this(new SessionSettings())
        {
        }

        public AppNameSettings(SessionSettings settings)
        {
            AppName = settings.AppName;
            AddressSpaceName = settings.AddressSpaceName;
            PublishingInterval = settings.PublishingInterval;
            FastSamplingInterval = settings.FastSamplingInterval;
            SlowSamplingInterval = settings.SlowSamplingInterval;
            RemoveDisabledItemAfterSecs = settings.RemoveDisabledItemAfterSecs;
            MaxCleanCount = settings.MaxCleanCount;
            UseAlwaysSecureConnections = settings.UseAlwaysSecureConnections;
        }

        public string AppName { get; set; }

        public string AddressSpaceName { get; set; }

        /// <summary>The host that serves this application instead of the one configured.</summary>
        public string HostNameRenamed { get; set; }

        public string AppNameRenamed { get; set; }

        public string EndpointRenamed { get; set; }

        /// <summary>The application and host tried when the configured one cannot be reached.</summary>
        public string BackupAppName { get; set; }

        public string BackupHostName { get; set; }

        public bool AlwaysDiscoverEndpoint { get; set; }

        public bool UseAlwaysSecureConnections { get; set; }

        public bool UseSecurityWhenNotLocal { get; set; }

        public bool UsePollingRead { get; set; }

        public int PublishingInterval { get; set; }

        public int FastSamplingInterval { get; set; }

        public int SlowSamplingInterval { get; set; }

        public int RemoveDisabledItemAfterSecs { get; set; }

        public int MaxCleanCount { get; set; }
    }
}
