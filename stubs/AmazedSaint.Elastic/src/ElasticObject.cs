// Stand-in for AmazedSaint.Elastic (the ElasticObject library): an XML element seen as a dynamic
// object, as LandeVo ScreenContainer reads a symbol library's description.
using System.Dynamic;
using System.Linq;
using System.Xml.Linq;

namespace AmazedSaint.Elastic
{
    public static class DynamicExtensions
    {
        /// <summary>The element as a dynamic object.</summary>
        public static dynamic ToElastic(this XElement element)
        {
            return new ElasticObject(element);
        }
    }

    /// <summary>
    /// An XML element as a dynamic object: a member is the attribute of that name (its text), else
    /// the first child element of that name (an ElasticObject); any other member is unknown.
    /// </summary>
    public class ElasticObject : DynamicObject
    {
        private readonly XElement element;

        public ElasticObject(XElement element)
        {
            this.element = element;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            XAttribute attribute = element.Attributes().FirstOrDefault(a => a.Name.LocalName == binder.Name);
            XElement child = element.Elements().FirstOrDefault(e => e.Name.LocalName == binder.Name);
            result = attribute != null ? attribute.Value : child != null ? new ElasticObject(child) : null;
            return attribute != null || child != null;
        }

        public override string ToString()
        {
            return element.Value;
        }
    }
}
