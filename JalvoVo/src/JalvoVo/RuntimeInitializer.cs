// Stand-in for the decoder of the server's hidden strings (RuntimeInitializer.Strings). It
// decodes nothing: the number it is given comes back as text.
namespace JalvoVo
{
    internal static class RuntimeInitializer
    {
        internal static class Strings
        {
            internal static string GetResourceString(int id)
            {
                return id.ToString();
            }
        }
    }
}
