namespace DorsaNex.Properties
{
    /// <summary>The strings of Resources.resx.</summary>
    internal static class Resources
    {
        private static readonly global::System.Resources.ResourceManager resourceManager =
            new global::System.Resources.ResourceManager("DorsaNex.Properties.Resources", typeof(Resources).Assembly);

        private static string Get(string name) { return resourceManager.GetString(name); }

        internal static string Alarm => Get(nameof(Alarm));
        internal static string AlarmChangedQuality => Get(nameof(AlarmChangedQuality));
        internal static string AlarmChangedState => Get(nameof(AlarmChangedState));
        internal static string AlarmChangedStatus => Get(nameof(AlarmChangedStatus));
        internal static string AlarmModule => Get(nameof(AlarmModule));
        internal static string ChannelFault => Get(nameof(ChannelFault));
        internal static string DialogMessageActivated => Get(nameof(DialogMessageActivated));
        internal static string DialogMessageDeactivated => Get(nameof(DialogMessageDeactivated));
        internal static string DialogName => Get(nameof(DialogName));
        internal static string DialogPromptMessage => Get(nameof(DialogPromptMessage));
        internal static string ErrorCreatingDataLayer => Get(nameof(ErrorCreatingDataLayer));
        internal static string ErrorOnLoading => Get(nameof(ErrorOnLoading));
        internal static string ErrorOnSaving => Get(nameof(ErrorOnSaving));
        internal static string Server => Get(nameof(Server));
        internal static string ZonesOnOffChange => Get(nameof(ZonesOnOffChange));
    }
}
