using System;
using DevExpress.Xpo;

namespace XpoHelpers
{
    /// <summary>
    /// The one row that ties a store to the project that protects it: documents compare its code
    /// with their parent's Id before they open the data (see XpoHelper.GetProtectionCode).
    /// </summary>
    public class ProtectionFile : XPObject
    {
        private Guid protectionCode;

        public ProtectionFile(Session session) : base(session)
        {
        }

        public Guid ProtectionCode
        {
            get { return protectionCode; }
            set { SetPropertyValue(nameof(ProtectionCode), ref protectionCode, value); }
        }
    }
}
