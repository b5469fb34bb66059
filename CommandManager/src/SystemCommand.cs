/*
 * Defines a serializable command holding a system command type, a string parameter and an
 * execution mode. Each property writes its field only when the new value differs, and the
 * command's display name comes from a resource string.
 */
using DocumentManager.ComponentService;
using System.Runtime.Serialization;

namespace CommandManager
{
    /// <summary>
    /// The contract name and namespace identify serialized instances, so renaming them breaks
    /// matching of existing data.
    /// </summary>
    [DataContract(Name = "SystemCommand", Namespace = "http://zalsabex.com")]
    public class SystemCommand : CommandManager
    {

        /// <summary>
        /// Serialization goes through these fields, not through the properties.
        /// </summary>
        [DataMember] private SystemCommandType commandType;
        [DataMember] private string parameter;
        [DataMember] private ExecutionMode executionMode;

        public SystemCommandType CommandType
        {
            get => commandType;
            set
            {
                if (value != commandType) commandType = value;

            }
        }
        public string Parameter
        {
            get => parameter;
            set
            {
                if (value == parameter) return;
                parameter = value;

            }
        }
        public ExecutionMode ExecutionMode
        {
            get => executionMode;
            set
            {
                if (executionMode == value) return;
                executionMode = value;

            }
        }
        public override string Name => Properties.Resources.SystemCommandName;
    }
}
