/*
 * Stores SNMP station settings through XPO in the parent StationSettings table. The session
 * constructor updates the schema for this type, and copying and defaults are handled entirely by
 * the base class.
 */
using DevExpress.Xpo;
using DriverCodeBase;

namespace SNMP
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class SNMPStationSettings : StationSettings
    {
        #region Constructors

        public SNMPStationSettings(Session session) : base(session)
        {
            session.UpdateSchema(typeof(SNMPStationSettings));
        }

        protected SNMPStationSettings() : base()
        {
        }

        #endregion

        public void CopyProperties(SNMPStationSettings st)
        {
            base.CopyProperties(st);
        }

        public new void DefaultSettings()
        {
            base.DefaultSettings();
        }
    }
}
