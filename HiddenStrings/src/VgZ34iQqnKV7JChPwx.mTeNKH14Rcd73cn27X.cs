// Stand-in for the decoder of the IEC 60870-5-104 driver's hidden strings. It decodes nothing: the number
// it is given comes back as text.
namespace VgZ34iQqnKV7JChPwx
{
    public static class mTeNKH14Rcd73cn27X
    {
        public static string ovZslmZB3s(int id)
        {
            return id.ToString();
        }

        /// <summary>Prepares the string table; there is nothing to prepare.</summary>
        public static void uBZZHCn9Cu()
        {
        }
    }
}
