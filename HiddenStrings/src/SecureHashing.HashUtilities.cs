// Stand-in for the decoder of the MPI PC adapter driver's hidden strings. It decodes nothing: the number
// it is given comes back as text.
namespace SecureHashing
{
    public static class HashUtilities
    {
        public static string LoadStringResource(int id)
        {
            return id.ToString();
        }
    }
}
