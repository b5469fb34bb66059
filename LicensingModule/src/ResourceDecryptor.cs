// Stand-in for the decoder of the server's hidden strings (namespace Licensing.Payloads). It
// decodes nothing: the number it is given comes back as text.
namespace Licensing.Payloads
{
    public static class ResourceDecryptor
    {
        public static string GetResourceString(int id)
        {
            return id.ToString();
        }
    }
}
