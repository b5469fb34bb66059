/*
 * Declares three process states, numbered from zero upward.
 */
namespace DeployServer.Processes
{
    public enum ProcessStatus
    {
        /// <summary>
        /// Zero, so a default-initialized status value reads as Stopped.
        /// </summary>
        Stopped = 0,
        Starting = 1,
        Running = 2
    }
}
