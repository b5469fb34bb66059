using DevExpress.Xpo;

namespace DriverCodeBase
{
    /// <summary>
    /// A stored protocol change of a tag (CommunicationDriver.LoadChangeSettings); each driver's
    /// change-tag class holds its own fields.
    /// </summary>
    public class ChangeTag : XPObject
    {
        public ChangeTag(Session session)
            : base(session)
        {
        }

        protected ChangeTag()
        {
        }
    }
}
