// Stand-in for the start-up hook of the temp variables manager's string protection. It decodes
// and prepares nothing.
namespace Startup
{
    internal static class Bootstrapper
    {
        internal static void Initialize()
        {
        }
    }
}
