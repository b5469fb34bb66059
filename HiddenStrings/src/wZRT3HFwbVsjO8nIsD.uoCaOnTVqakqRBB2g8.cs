// Stand-in for the start-up call of the IEC 60870-5-104 driver's hidden string table. It decodes
// nothing and has nothing to prepare.
namespace wZRT3HFwbVsjO8nIsD
{
    public static class uoCaOnTVqakqRBB2g8
    {
        /// <summary>Prepares the string table; there is nothing to prepare.</summary>
        public static void GwJT5nVFw40fo()
        {
        }
    }
}
