// Stand-in for the decoder of the OPC UA client view model's hidden strings. It decodes nothing:
// the number it is given comes back as text.
namespace OPCUAViewModel
{
    public static class StringLookup
    {
        public static class DiagnosticsLog
        {
            public static string Decode(int id)
            {
                return id.ToString();
            }

            public static string GetString(int id)
            {
                return id.ToString();
            }

            public static string Rxy4bEMnad(int id)
            {
                return id.ToString();
            }
        }
    }
}
