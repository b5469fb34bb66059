using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using XpoHelpers;

namespace UFUAModel.Helpers
{
    /// <summary>
    /// Copies and clears the objects that point at a model object through its non-aggregated
    /// associations (such as a tag's view links), which a clone of the object itself leaves out.
    /// </summary>
    public class AssociationHelper
    {
        private readonly Session session;

        public AssociationHelper(Session session)
        {
            this.session = session;
        }

        /// <summary>Gives target a copy of each object that source's non-aggregated association
        /// lists hold, pointing at target.</summary>
        public void CopyAssociationReferences(IXPSimpleObject source, IXPSimpleObject target)
        {
            var cloner = new CloneIXPSimpleObjectHelper(source.Session, session, false, true, true, true);
            foreach (XPMemberInfo list in AssociationLists(source))
            {
                XPMemberInfo back = session.GetClassInfo(list.CollectionElementType).Members
                    .First(m => m.IsReference && m.AssociationName == list.AssociationName);
                foreach (IXPSimpleObject item in ((IEnumerable)list.GetValue(source)).Cast<IXPSimpleObject>().ToList())
                {
                    IXPSimpleObject copy = cloner.Clone(item, false, null);
                    back.SetValue(copy, target);
                }
            }
        }

        /// <summary>Deletes the objects that the object's non-aggregated association lists hold.</summary>
        public void ClearAssociationReferences(IXPSimpleObject target)
        {
            foreach (XPMemberInfo list in AssociationLists(target))
            {
                foreach (object item in ((IEnumerable)list.GetValue(target)).Cast<object>().ToList())
                    session.Delete(item);
            }
        }

        private static IEnumerable<XPMemberInfo> AssociationLists(IXPSimpleObject obj)
        {
            return obj.ClassInfo.Members.Where(m => m.IsAssociationList && !m.IsAggregated);
        }
    }

    /// <summary>
    /// Keeps a tag's identity and place (NodeId, name, folder path, folder, prototype) across a
    /// copy of another tag's settings into it: they are restored when the scope ends.
    /// </summary>
    public sealed class KeepReadOnlyProperties : IDisposable
    {
        private readonly UFUATag tag;
        private readonly Guid nodeId;
        private readonly string name, folderPath;
        private readonly UFUAFolder parent;
        private readonly UFUATagPrototype prototype;

        public KeepReadOnlyProperties(UFUATag tag)
        {
            this.tag = tag;
            nodeId = tag.NodeId;
            name = tag.Name;
            folderPath = tag.FolderPath;
            parent = tag.Parent;
            prototype = tag.PrototypeReference;
        }

        public void Dispose()
        {
            tag.NodeId = nodeId;
            tag.Name = name;
            tag.FolderPath = folderPath;
            tag.Parent = parent;
            tag.PrototypeReference = prototype;
        }
    }
}
