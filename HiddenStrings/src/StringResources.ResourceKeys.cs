// Stand-in for the decoder of the user editor's hidden strings. It decodes nothing: the number
// it is given comes back as text.
namespace StringResources
{
    public static class ResourceKeys
    {
        public static string GetString(int id)
        {
            return id.ToString();
        }
    }
}
