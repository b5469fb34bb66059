// Stand-in for the start-up hook of the Omron driver's string protection. It decodes and
// prepares nothing.
namespace Internal.Bootstrap
{
    public static class StartupHelper
    {
        public static void Initialize()
        {
        }
    }
}
