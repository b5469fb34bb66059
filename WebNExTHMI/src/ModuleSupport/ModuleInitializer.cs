/*
 * Supplies an Initialize entry point that returns at once without touching any state.
 */
using System.Runtime.CompilerServices;
namespace ModuleSupport
{
    internal class ModuleInitializer
    {
        private static bool initialized;
        internal static void Initialize()
        {
            return;
        }
    }
}
