// Stand-in for the decoder of the scheduler settings' hidden strings. It decodes nothing: the number
// it is given comes back as text.
namespace Resources2
{
    public static class ResourceKeyTable
    {
        public static string BaBZr6cspf(int id)
        {
            return id.ToString();
        }

        /// <summary>Prepares the string table; there is nothing to prepare.</summary>
        public static void i4XZZQcEBJ()
        {
        }
    }
}
