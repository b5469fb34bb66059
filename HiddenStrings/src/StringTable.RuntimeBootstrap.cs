// Stand-in for the decoder of the historian's hidden strings. It decodes nothing: the number
// it is given comes back as text.
namespace StringTable
{
    public static class RuntimeBootstrap
    {
        public static string MEeIWi8MHc(int id)
        {
            return id.ToString();
        }
    }
}
