using OPCUAUtilities;
using OPCUAViewModel;

namespace TempVariablesManager
{
    /// <summary>
    /// The temp (local) variables of the HMI: values that live only in the client, kept in a data
    /// sink of their own beside the one of the system variables.
    /// </summary>
    public class TempVariables
    {
        public const string dataSynkName = "TempVariables";

        static readonly TempVariables current = new TempVariables();

        public static TempVariables GetTempVariables()
        {
            return current;
        }

        /// <summary>
        /// Opens the sink that keeps the temp variables' values, unless it is open.
        /// </summary>
        public void Initialize()
        {
            if (OPCUAEntityReference.GetDataSinkInterface(dataSynkName) == null)
                OPCUAEntityReference.AddDataSinkInterface(new DataSinkInterface(dataSynkName));
        }
    }
}
