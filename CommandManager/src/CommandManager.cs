using System.Runtime.Serialization;

namespace CommandManager
{
    /// <summary>
    /// Base of the HMI commands. Each command names itself; its data members are saved by
    /// DataContract in the same namespace as the commands.
    /// </summary>
    [DataContract(Name = "CommandManager", Namespace = "http://zalsabex.com")]
    public abstract class CommandManager
    {
        public abstract string Name { get; }
    }
}
