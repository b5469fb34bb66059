namespace RenbeTo.PlciDotNet.Exception
{
    /// <summary>
    /// Texts of the error codes of the bridge (PlciError), of the runtime's communication layer
    /// (StdComError) and of file transfers (FileError). The bridge's code tables are not in the
    /// tree, so no code has a text here: callers fall back to a message that names the number.
    /// </summary>
    internal static class PlciErrorStrings
    {
        public static string GetErrorInformation(ErrorSource source, int code)
        {
            return null;
        }
    }
}
