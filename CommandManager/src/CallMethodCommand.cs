/*
 * Holds the input and output argument lists of an OPC UA method call as a command whose display
 * name comes from localized resources. The data contract serializes the two private collection
 * fields directly, so the public properties are only the in-memory way to reach them.
 */
using ViewModelLib;
using System.Runtime.Serialization;
using Opc.Ua;

using OPCUAViewModel;
using UFRecipeExecutionContext;


namespace CommandManager
{
    [DataContract(Name = "CallMethodCommand", Namespace = "http://zalsabex.com")]
    public class CallMethodCommand : CommandManager
    {
        PropertyObserver<OPCUAEntityReference> observer;
        /// <summary>
        /// Serialized through the field itself, so deserialization fills it without running the
        /// InputParameters setter.
        /// </summary>
        [DataMember]
        private VariantCollection inputParameters;
        [DataMember]
        private VariantCollection outputParameters;
        
        public VariantCollection InputParameters
        {
            get
            {
                return inputParameters;
            }
            set
            {
                if (value == inputParameters)
                    return;
                inputParameters = value;
            }
        }
        public VariantCollection OutputParameters
        {
            get
            {
                return outputParameters;
            }
            set
            {
                if (value == outputParameters)
                    return;
                outputParameters = value;
            }
        }

        public override string Name
        {
            get
            {
                // Read from localized resources on each access, so it is never stored or
                // serialized with the command.
                return Properties.Resources.CallMethodName;
            }
        }
        public CallMethodCommand()
        {
        }
    }
}
