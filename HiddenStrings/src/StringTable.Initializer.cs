// Stand-in for the decoder of the screen settings' hidden strings. It decodes nothing: the number
// it is given comes back as text.
namespace StringTable
{
    public static class Initializer
    {
        public static string y3clw3LGu(int id)
        {
            return id.ToString();
        }
    }
}
