using System.ComponentModel;
using DevExpress.Xpo;

namespace DriverCodeBase
{
    /// <summary>
    /// The persistent settings of one station (device) on a channel. Tags name their station in
    /// their dynamic settings (see DynTagSettings).
    /// </summary>
    public class StationSettings : XPObject, IDataErrorInfo
    {
        private string name;
        private ChannelSettings channelSettings;

        public StationSettings(Session session)
            : base(session)
        {
        }

        protected StationSettings()
        {
        }

        public string Name
        {
            get { return name; }
            set { SetPropertyValue(nameof(Name), ref name, value); }
        }

        [Association("ChannelSettings-StationSettings")]
        public ChannelSettings ChannelSettings
        {
            get { return channelSettings; }
            set { SetPropertyValue(nameof(ChannelSettings), ref channelSettings, value); }
        }

        public void CopyProperties(StationSettings st)
        {
            Name = st.Name;
        }

        public void DefaultSettings()
        {
            name = string.Empty;
        }

        protected virtual string PerformValidation(string propertyName)
        {
            return null;
        }

        string IDataErrorInfo.this[string columnName] => PerformValidation(columnName);

        string IDataErrorInfo.Error => null;
    }
}
