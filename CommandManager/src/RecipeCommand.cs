/*
 * Defines a serializable command that names a recipe by Uri and carries a command type, a
 * synchronous flag and a timeout. Each property guards its field with an equality check before
 * assigning, so it acts as plain assignment.
 */
using System;
using System.Runtime.Serialization;
using UFRecipeExecutionContext;

namespace CommandManager
{
    /// <summary>
    /// The contract name and namespace identify serialized instances, so changing either makes
    /// existing serialized data stop matching.
    /// </summary>
    [DataContract(Name = "RecipeCommand", Namespace = "http://zalsabex.com")]
    public class RecipeCommand : CommandManager
    {
        /// <summary>
        /// The data members are the private fields, so the serializer reads and writes them
        /// directly without going through the property setters.
        /// </summary>
        [DataMember]
        private Uri recipeName;
        [DataMember]
        private RecipeCommandType commandType;
        [DataMember]
        private Boolean synchronous;
        [DataMember]
        private int syncTimeout;

        public Uri RecipeName
        {
            get { return recipeName; }
            set
            {
                if (value != recipeName)
                {
                    recipeName = value;

                }
            }
        }

        public RecipeCommandType CommandType
        {
            get
            {
                return commandType;
            }
            set
            {
                if (value == commandType) return;
                commandType = value;

            }

        }
        public Boolean Synchronous
        {
            get
            {
                return synchronous;
            }
            set
            {
                if (synchronous == value) return;
                synchronous = value;

            }
        }

        public int SyncTimeout
        {
            get { return syncTimeout; }
            set
            {
                if (syncTimeout != value)
                {
                    syncTimeout = value;

                }
            }
        }

        public override string Name => Properties.Resources.RecipeCommandName;

        /// <summary>
        /// DataContractSerializer does not run constructors, so this default applies only to
        /// instances created in code; deserialized ones keep the stored timeout.
        /// </summary>
        public RecipeCommand()
        {
            // The default timeout is 10000.
            syncTimeout = 10000;
        }
    }
}
