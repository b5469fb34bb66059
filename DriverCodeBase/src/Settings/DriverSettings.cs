using DevExpress.Xpo;

namespace DriverCodeBase
{
    /// <summary>
    /// The persistent settings of a driver: one row per driver (the drivers query it with
    /// Single()), owning its channels' settings. A driver's own settings class derives from it.
    /// </summary>
    public class DriverSettings : XPObject
    {
        public DriverSettings(Session session)
            : base(session)
        {
        }

        protected DriverSettings()
        {
        }

        [Association("DriverSettings-ChannelSettings"), Aggregated]
        public XPCollection<ChannelSettings> ChannelSettings
        {
            get { return GetCollection<ChannelSettings>(nameof(ChannelSettings)); }
        }
    }
}
