// Settings of the licence editor (which options it shows). The licence runtime is not part of
// this tree and no option is licensed, so no setting is defined.
namespace MSZ.Properties
{
    public sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());
    }
}
