// Stand-in for the decoder of the recipe settings' hidden strings. It decodes nothing: the number
// it is given comes back as text.
namespace App.Security
{
    public static class ByteCipher
    {
        public static string LoadEncryptedString(int id)
        {
            return id.ToString();
        }
    }
}
