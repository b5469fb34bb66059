// Stand-in for the decoder of the server's hidden strings. It decodes nothing: the number
// it is given comes back as text.
namespace RuntimeInitializer
{
    public static class Strings
    {
        public static string GetResourceString(int id)
        {
            return id.ToString();
        }
    }
}
