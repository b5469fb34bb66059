namespace RenbeTo.PlciDotNet
{
    /// <summary>
    /// The information of the device state concerning the Automation Runtime execution.
    /// </summary>
    public enum PlcState
    {
        /// <summary>
        /// Stopped. The Automation Runtime is not executing any active program or task.
        /// </summary>
        PlcOn = 0,
        
        /// <summary>
        /// The loading of the project has been started.
        /// </summary>
        PlcLoading = 1,
        
        /// <summary>
        /// The startup procedure is active.
        /// </summary>
        PlcStarting = 2,
        
        /// <summary>
        /// The Automation Runtime is executing the task(s). The StdCom process is active. 
        /// </summary>
        PlcRunning = 3,
        
        /// <summary>
        /// A breakpoint has been reached on the PLC.
        /// </summary>
        PlcHaltRequested = 4,
        
        /// <summary>
        /// Stopped. The Automation Runtime has stopped the execution of the current program or task.
        /// </summary>
        PlcHalt = 5,
        
        /// <summary>
        /// The PLC is in stopping process.
        /// </summary>
        PlcStopping = 6,
        
        /// <summary>
        /// The load of the project has finished and the PLC is in stop state.
        /// </summary>
        PlcStop = 7,
        
        /// <summary>
        /// The PLC is in resetting process.
        /// </summary>
        PlcResetting = 8
    }
}
