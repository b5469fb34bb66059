using System.Diagnostics.CodeAnalysis;

namespace RenbeTo.PlciDotNet.Exception
{
    /// <summary>
    ///     This class provide access to the specialized Plc exception <c>"BadAllocException"</c>:
    ///     the bridge could not allocate memory.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1064:ExceptionsShouldBePublic")]
    public class BadAllocPlciException : PlciException
    {
        internal BadAllocPlciException(PlciExceptionData data)
            : base(data)
        {
        }
    }
}
