namespace RenbeTo.PlciDotNet.Exception
{
    /// <summary>
    /// Determines which exception type is supposed to be thrown.
    /// </summary>
    internal enum ErrorSource
    {
        /// <summary>
        /// PlciBridge specific errors.
        /// </summary>
        PlciError = 0,
        
        /// <summary>
        /// For further StdCom specific exception details.
        /// </summary>
        StdComError = 1,
        
        /// <summary>
        /// Croped file exception.
        /// </summary>
        FileError = 2
    }
}
