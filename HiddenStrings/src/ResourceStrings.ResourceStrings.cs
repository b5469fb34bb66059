// Stand-in for the decoder of the engineering API's hidden strings. It decodes nothing: the number
// it is given comes back as text.
namespace ResourceStrings
{
    public static class ResourceStrings
    {
        public static string hHR43FIiXQ(int id)
        {
            return id.ToString();
        }
    }
}
