// Stand-in for the decoder of the recipe executer's hidden strings. It decodes nothing: the number
// it is given comes back as text.
namespace CryptoServices
{
    public static class CryptoHelper
    {
        public static string GetResourceString(int id)
        {
            return id.ToString();
        }
    }
}
