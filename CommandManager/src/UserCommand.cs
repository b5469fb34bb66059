/*
 * Defines a serializable command carrying only a user command type, which is stored in a
 * data-member field and exposed through a property.
 */
using System.Runtime.Serialization;

namespace CommandManager
{
    [DataContract(Name = "UserCommand", Namespace = "http://zalsabex.com")]
    public class UserCommand : CommandManager
    {
        private bool bInitialized;
        [DataMember] private UserCommandType commandType;

        public UserCommandType CommandType
        {
            get => commandType;
            set
            {
                if (value != commandType) commandType = value;
            }
        }

        /// <summary>
        /// The display name comes from resources, not from the command type.
        /// </summary>
        public override string Name => Properties.Resources.UserCommandName;
    }
}
