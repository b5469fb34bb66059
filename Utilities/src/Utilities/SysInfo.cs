using System;

namespace Utilities
{
    public static class SysInfo
    {
        public static int GetNumberOfLogicalProcessors()
        {
            return Environment.ProcessorCount;
        }
    }
}
