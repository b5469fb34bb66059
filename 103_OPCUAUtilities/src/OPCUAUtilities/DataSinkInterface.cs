using System;
using System.Collections.Generic;
using System.Linq;
using Opc.Ua;

namespace OPCUAUtilities
{
    /// <summary>
    /// A named set of variables that the client side publishes (its system variables, such as the
    /// connection error state). Each update is kept and reported to the listeners; Refresh reports
    /// every kept value again.
    /// </summary>
    public class DataSinkInterface
    {
        private readonly Dictionary<string, DataValue> variables = new Dictionary<string, DataValue>();

        public DataSinkInterface(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// Raised for each variable that is updated or refreshed, outside the sink's lock.
        /// </summary>
        public event EventHandler<DataSinkVariableEventArgs> VariableUpdated;

        public void UpdateVariable(string name, DataValue value)
        {
            lock (variables)
                variables[name] = value;
            VariableUpdated?.Invoke(this, new DataSinkVariableEventArgs(name, value));
        }

        /// <summary>
        /// The last value given for a variable; null if it was never updated.
        /// </summary>
        public DataValue GetVariable(string name)
        {
            lock (variables)
                return variables.TryGetValue(name, out DataValue value) ? value : null;
        }

        public void Refresh()
        {
            List<KeyValuePair<string, DataValue>> all;
            lock (variables)
                all = variables.ToList();
            all.ForEach(v => VariableUpdated?.Invoke(this, new DataSinkVariableEventArgs(v.Key, v.Value)));
        }
    }

    public class DataSinkVariableEventArgs : EventArgs
    {
        public DataSinkVariableEventArgs(string name, DataValue value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public DataValue Value { get; }
    }
}
