namespace RenbeTo.PlciDotNet
{
    /// <summary>
    /// The information of the requested PLC start.
    /// </summary>
    public enum StartMode
    {
        /// <summary>
        /// Cold start is initiated.
        /// </summary>
        ColdStart = 1,
        
        /// <summary>
        /// Warm start is initiated.
        /// </summary>
        WarmStart = 2,
        
        /// <summary>
        /// Hot start is initiated.
        /// </summary>
        HotStart = 3
    }
}
