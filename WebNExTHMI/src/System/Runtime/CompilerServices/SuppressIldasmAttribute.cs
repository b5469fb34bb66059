/*
 * Assembly- or module-level attribute whose constructor runs two setup calls in order: first
 * InitializeRuntime, then InitializeModule, which passes straight on to
 * ModuleInitializer.Initialize. A static instance field backs the IsInstanceMissing and
 * GetInstance accessors.
 */
using System;
using System.Runtime.CompilerServices;
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module)]
    public sealed class SuppressIldasmAttribute : Attribute
    {
        /// <summary>
        /// One value shared by every use of the attribute, read only by IsInstanceMissing and
        /// GetInstance, and null until something assigns it.
        /// </summary>
        internal static SuppressIldasmAttribute instance;
        public SuppressIldasmAttribute()
        {
            InitializeRuntime();
            InitializeModule();
        }
        internal static void InitializeRuntime()
        {
            global::UWnwWZYeU0XWY0e2jE.VmcJdQhwpmoA767OiN.G2KY6W3dKj();
        }
        internal static void InitializeModule()
        {
            global::ModuleSupport.ModuleInitializer.Initialize();
        }
        internal static bool IsInstanceMissing()
        {
            return instance == null;
        }
        internal static SuppressIldasmAttribute GetInstance()
        {
            return instance;
        }
    }
}
