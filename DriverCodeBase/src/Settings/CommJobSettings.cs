using DevExpress.Xpo;
using DriverCodeBase.Enumerators;

namespace DriverCodeBase
{
    /// <summary>
    /// The stored settings of a communication job (Station.CreateJobSettings); a driver's job
    /// settings class adds its protocol fields.
    /// </summary>
    public class CommJobSettings : XPObject
    {
        private LinkType type;

        public CommJobSettings(Session session)
            : base(session)
        {
        }

        public CommJobSettings(Session session, CommJob job)
            : base(session)
        {
            type = job.Type;
        }

        protected CommJobSettings()
        {
        }

        public LinkType Type
        {
            get { return type; }
            set { SetPropertyValue(nameof(Type), ref type, value); }
        }
    }
}
