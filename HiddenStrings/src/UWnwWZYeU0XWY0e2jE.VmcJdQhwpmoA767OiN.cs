// Stand-in for the decoder of the web HMI's hidden strings. It decodes nothing: the number
// it is given comes back as text.
namespace UWnwWZYeU0XWY0e2jE
{
    public static class VmcJdQhwpmoA767OiN
    {
        public static string Xr5YEfQwnU(int id)
        {
            return id.ToString();
        }

        /// <summary>Prepares the string table; there is nothing to prepare.</summary>
        public static void G2KY6W3dKj()
        {
        }
    }
}
