using System.Collections.Generic;
using System.Linq;
using Opc.Ua;
using UFUAModel;

namespace LanroTix.Helpers
{
    /// <summary>
    /// The namespace index of the server's tags: the first after the standard and server
    /// namespaces of a fresh table.
    /// </summary>
    public static class TagPathHelper
    {
        public static ushort GetNS()
        {
            return (ushort)(new NamespaceTable().Count + 1);
        }
    }

    /// <summary>
    /// The parts of a tag's entity reference: its path and node id under the tags root and the
    /// name shown for it. A tag reached through instance tags (path, nearest first, the top
    /// instance last) is named under the top instance, which is its TagParent.
    /// </summary>
    public static class TagComponentsHelper
    {
        public class UFUATagComponents
        {
            public string RelativePath;
            public NodeId NodeId;
            public string HumanReadable;
            public UFUATag TagParent;
        }

        public static UFUATagComponents GetUFUATagComponents(string applicationName, UFUATag tag, IList<UFUATag> path)
        {
            ushort ns = TagPathHelper.GetNS();
            if (path == null || path.Count == 0)
                return new UFUATagComponents
                {
                    RelativePath = tag.GetRelativePath(ns, false),
                    NodeId = new NodeId(tag.NodeId, ns),
                    HumanReadable = string.Format("{0} ({1})", tag.GetRelativeName(false), applicationName)
                };
            UFUATag instance = path.Last();
            string members = string.Join("\\", path.Reverse().Skip(1).Concat(new[] { tag }).Select(t => t.GetRelativeName(false)));
            return new UFUATagComponents
            {
                RelativePath = string.Format("{0}/{1}", instance.GetRelativePath(ns, false), members.Replace('\\', '/')),
                NodeId = new NodeId(string.Format("ns={0}; i={1}", instance.NodeId, tag.NodeId), ns),
                HumanReadable = string.Format("{0}\\{1} ({2})", instance.GetRelativeName(false), members, applicationName),
                TagParent = instance
            };
        }
    }
}
