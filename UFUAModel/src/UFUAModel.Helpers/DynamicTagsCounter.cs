using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;

namespace UFUAModel.Helpers
{
    /// <summary>Counts the dynamic (driver-addressed) tags of a project against their licence.</summary>
    public static class DynamicTagsCounter
    {
        /// <summary>Each dynamic tag counts once; an object tag counts every member of its prototype.</summary>
        public static uint GetDynamicTagsCounter(Session session, List<UFUATag> dynamicTags)
        {
            uint count = 0;
            foreach (UFUATag tag in dynamicTags)
            {
                UFUATagPrototype prototype = tag.ContainsPrototype()
                    ? session.Query<UFUATagPrototype>().FirstOrDefault(p => p.Name == tag.PrototypeName && p.UFUATagOwner == null)
                    : null;
                count += prototype != null ? (uint)prototype.GetTagMembers(true).Count : 1;
            }
            return count;
        }
    }
}
