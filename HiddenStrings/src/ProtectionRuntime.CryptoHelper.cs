// Stand-in for the decoder of the alarm sources' hidden strings. It decodes nothing: the number
// it is given comes back as text.
namespace ProtectionRuntime
{
    public static class CryptoHelper
    {
        public static string GetResourceString(int id)
        {
            return id.ToString();
        }
    }
}
