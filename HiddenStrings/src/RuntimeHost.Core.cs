// Stand-in for the decoder of the temp variables manager's hidden strings. It decodes nothing: the number
// it is given comes back as text.
namespace RuntimeHost
{
    public static class Core
    {
        public static string GetString(int id)
        {
            return id.ToString();
        }

        /// <summary>Prepares the string table; there is nothing to prepare.</summary>
        public static void Initialize()
        {
        }
    }
}
