using OPCUAViewModel;

namespace SysVariablesManager
{
    /// <summary>
    /// The system variables of the HMI client (date, time, user, ...), kept in their data sink.
    /// </summary>
    public class SysVariables
    {
        static readonly SysVariables current = new SysVariables();

        public static SysVariables GetCurrentSysVariables()
        {
            return current;
        }

        /// <summary>Opens the sink that keeps the system variables' values, unless it is open.</summary>
        public void Initialize()
        {
            if (OPCUAEntityReference.GetDataSinkInterface(global::SysVariables.SysNames.dataSynkName) == null)
                OPCUAEntityReference.StartDataSinkInterfaces();
        }
    }
}
