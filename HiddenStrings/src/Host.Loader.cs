// Stand-in for the decoder of the SVG helper's hidden strings. It decodes nothing: the number
// it is given comes back as text.
namespace Host
{
    public static class Loader
    {
        public static string X1u6pNQsDH(int id)
        {
            return id.ToString();
        }
    }
}
