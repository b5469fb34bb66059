// Licence check of the product's modules (namespace MSZ). The licence runtime is not part of this
// tree: this class is written to refuse, so no module or option is ever licensed.
namespace MSZ
{
    public static class MSZView
    {
        /// <summary>
        /// Whether a module (and, when given, one of its options) is licensed. No licence is
        /// installed here, so the answer is always no.
        /// </summary>
        public static bool GetModules(string module, string option)
        {
            return false;
        }
    }
}
