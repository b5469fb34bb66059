using System.ComponentModel;
using DevExpress.Xpo;

namespace DriverCodeBase
{
    /// <summary>
    /// The persistent settings of one channel of a driver, owning its stations' settings. Editors
    /// validate a property through IDataErrorInfo, which asks PerformValidation.
    /// </summary>
    public class ChannelSettings : XPObject, IDataErrorInfo
    {
        private string name;
        private int waitTime;
        private int timeout;
        private DriverSettings driverSettings;

        public ChannelSettings(Session session)
            : base(session)
        {
        }

        protected ChannelSettings()
        {
        }

        public string Name
        {
            get { return name; }
            set { SetPropertyValue(nameof(Name), ref name, value); }
        }

        /// <summary>Pause of the channel's worker between two polling passes, in ms.</summary>
        public int WaitTime
        {
            get { return waitTime; }
            set { SetPropertyValue(nameof(WaitTime), ref waitTime, value); }
        }

        /// <summary>How long the channel waits for a device reply, in ms.</summary>
        public int Timeout
        {
            get { return timeout; }
            set { SetPropertyValue(nameof(Timeout), ref timeout, value); }
        }

        [Association("DriverSettings-ChannelSettings")]
        public DriverSettings DriverSettings
        {
            get { return driverSettings; }
            set { SetPropertyValue(nameof(DriverSettings), ref driverSettings, value); }
        }

        [Association("ChannelSettings-StationSettings"), Aggregated]
        public XPCollection<StationSettings> StationSettings
        {
            get { return GetCollection<StationSettings>(nameof(StationSettings)); }
        }

        public void CopyProperties(ChannelSettings ch)
        {
            Name = ch.Name;
            WaitTime = ch.WaitTime;
            Timeout = ch.Timeout;
        }

        public void DefaultSettings()
        {
            name = string.Empty;
            waitTime = 100;
            timeout = 5000;
        }

        /// <summary>Error text for the property, or null when it is valid.</summary>
        protected virtual string PerformValidation(string propertyName)
        {
            return null;
        }

        string IDataErrorInfo.this[string columnName] => PerformValidation(columnName);

        string IDataErrorInfo.Error => null;
    }
}
