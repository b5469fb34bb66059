// Stand-in for the start-up hook of the scheduler settings' string protection. It decodes and
// prepares nothing.
namespace Startup
{
    internal static class StartupHelper
    {
        internal static void Initialize()
        {
        }
    }
}
