using System;
using DevExpress.Xpo;

namespace TempVariablesModel
{
    /// <summary>
    /// A temp variable; one with no Folder is at the root.
    /// </summary>
    public class Variable : XPObject
    {
        private string name;
        private Guid nodeId = Guid.NewGuid();
        private Folder folder;

        public Variable(Session session) : base(session)
        {
        }

        public string Name
        {
            get { return name; }
            set { SetPropertyValue(nameof(Name), ref name, value); }
        }

        /// <summary>The identity of the variable in the address space.</summary>
        public Guid NodeId
        {
            get { return nodeId; }
            set { SetPropertyValue(nameof(NodeId), ref nodeId, value); }
        }

        [Association("Folder-Variables")]
        public Folder Folder
        {
            get { return folder; }
            set { SetPropertyValue(nameof(Folder), ref folder, value); }
        }
    }
}
