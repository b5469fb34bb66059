#if NETFRAMEWORK
using System.Runtime.CompilerServices;
using System.Threading;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}

namespace Platform.Tests
{
    /// <summary>
    /// After the last test, xunit's runner queues a Task.Delay and returns from Main. Where that
    /// delay is the process's first timer, Mono 6.8 runs the timer scheduler's type initializer
    /// while it shuts down, aborts it, and dies on an assertion (exit 134), which loses the run's
    /// results. A timer made at load time has that initializer run before any test.
    /// </summary>
    static class MonoExit
    {
        [ModuleInitializer]
        internal static void StartTimerScheduler()
        {
            new Timer(delegate { }, null, Timeout.Infinite, Timeout.Infinite).Dispose();
        }
    }
}
#endif
