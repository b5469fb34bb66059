using System.Collections.Generic;
using Opc.Ua;

namespace OPCUAUtilities
{
    /// <summary>
    /// A named set of variables that the client side publishes (its system variables, such as the
    /// connection error state). The last value of each is kept.
    /// </summary>
    public class DataSinkInterface
    {
        private readonly Dictionary<string, DataValue> variables = new Dictionary<string, DataValue>();

        public DataSinkInterface(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public void UpdateVariable(string name, DataValue value)
        {
            lock (variables)
                variables[name] = value;
        }

        /// <summary>
        /// The last value given for a variable; null if it was never updated.
        /// </summary>
        public DataValue GetVariable(string name)
        {
            lock (variables)
                return variables.TryGetValue(name, out DataValue value) ? value : null;
        }
    }
}
