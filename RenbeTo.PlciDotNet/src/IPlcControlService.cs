namespace RenbeTo.PlciDotNet
{
    /// <summary>
    /// The interface for the device control services.
    /// </summary>
    public interface IPlcControlService : System.IDisposable
    {
        /// <summary>
        /// Stops the PLC.
        /// </summary>
        void StopPlc();

        /// <summary>
        /// Starts the PLC.
        /// </summary>
        /// <param name="mode">The mode in which the PLC will be started:
        /// Code= 1..Cold Start, 2..Warm Start or 3..Hot Start.
        /// </param>
        void StartPlc(StartMode mode);

        /// <summary>
        /// Resets the PLC clearing the user variables and program images.
        /// </summary>
        void Reset();

        /// <summary>
        /// Activates the boot project.
        /// </summary>
        void ActivateBootProject();

        /// <summary>
        /// Deletes the boot project.
        /// </summary>
        void DeleteBootProject();
    }
}
