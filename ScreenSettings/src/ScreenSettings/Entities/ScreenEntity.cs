using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using OPCUAViewModel;

namespace ScreenSettings.Entities
{
    /// <summary>
    /// The settings of one element of a screen: how the user may handle it, the symbol it comes
    /// from, and the tags its properties are bound to.
    /// </summary>
    [DataContract(Name = "ScreenEntity", Namespace = "http://vendor.example")]
    public class ScreenEntity
    {
        [DataMember]
        public bool EnableManipulation { get; set; }

        [DataMember]
        public bool EnableMouseOver { get; set; }

        /// <summary>The context menu of the element, or null for none.</summary>
        [DataMember]
        public string MenuName { get; set; }

        [DataMember]
        public string SourceSymbolProvider { get; set; }

        [DataMember]
        public string SourceSymbolPath { get; set; }

        /// <summary>The tag each bound property of the element shows, by property name.</summary>
        [DataMember]
        public Dictionary<string, OPCUAEntityReference> SourceEntityReferences { get; set; }

        /// <summary>The live element the entry is bound to (in an editor), or null.</summary>
        public object Entity { get; set; }

        public ScreenDocument Document { get; set; }

        public IEnumerable<OPCUAEntityReference> GetAllSourceEntityReferences()
        {
            return SourceEntityReferences != null ? SourceEntityReferences.Values.Where(reference => reference != null) : Enumerable.Empty<OPCUAEntityReference>();
        }

        /// <summary>True when some property of the element is bound to a tag.</summary>
        public bool IsDynamicEntity()
        {
            return GetAllSourceEntityReferences().Any();
        }
    }
}
