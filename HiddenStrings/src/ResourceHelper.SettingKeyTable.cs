// Stand-in for the decoder of the project manager's hidden strings. It decodes nothing: the number
// it is given comes back as text.
namespace ResourceHelper
{
    public static class SettingKeyTable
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
