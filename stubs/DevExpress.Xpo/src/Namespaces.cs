// Stand-in for DevExpress XPO: namespaces that callers import with a using directive but name no
// type of (DevExpress.Data.Filtering: their queries are LINQ over XPQuery, not criteria). An
// internal marker makes each namespace exist.
namespace DevExpress.Data.Filtering
{
    internal static class NamespaceMarker { }
}

namespace DevExpress.Xpo.Helpers
{
    internal static class NamespaceMarker { }
}

namespace DevExpress.Utils
{
    internal static class NamespaceMarker { }
}
