using System;
using DevExpress.Xpo;

namespace TempVariablesModel
{
    /// <summary>
    /// A folder of temp variables; folders nest, and a folder with no parent Folder is at the root.
    /// </summary>
    public class Folder : XPObject
    {
        private string name;
        private Guid nodeId = Guid.NewGuid();
        private Folder parentFolder;

        public Folder(Session session) : base(session)
        {
        }

        public string Name
        {
            get { return name; }
            set { SetPropertyValue(nameof(Name), ref name, value); }
        }

        /// <summary>The identity of the folder in the address space.</summary>
        public Guid NodeId
        {
            get { return nodeId; }
            set { SetPropertyValue(nameof(NodeId), ref nodeId, value); }
        }

        /// <summary>The folder that holds this one, or null at the root.</summary>
        [Association("Folder-Folders")]
        public Folder ParentFolder
        {
            get { return parentFolder; }
            set { SetPropertyValue(nameof(ParentFolder), ref parentFolder, value); }
        }

        [Association("Folder-Folders"), Aggregated]
        public XPCollection<Folder> Folders
        {
            get { return GetCollection<Folder>(nameof(Folders)); }
        }

        [Association("Folder-Variables"), Aggregated]
        public XPCollection<Variable> Variables
        {
            get { return GetCollection<Variable>(nameof(Variables)); }
        }
    }
}
