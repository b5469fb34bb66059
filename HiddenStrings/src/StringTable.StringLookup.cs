// Stand-in for the decoder of the report manager's hidden strings. It decodes nothing: the number
// it is given comes back as text.
namespace StringTable
{
    public static class StringLookup
    {
        public static string GetString(int id)
        {
            return id.ToString();
        }
    }
}
