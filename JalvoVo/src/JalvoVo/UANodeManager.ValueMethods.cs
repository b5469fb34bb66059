/*
 * Builds OPC UA method nodes that read and write tag values, and converts values between built-in
 * types. Each creator derives its names from the given method string plus a suffix, creates a
 * MethodState, and attaches InputArguments and OutputArguments property nodes. It records the
 * arguments and the node in this manager's NodeId-keyed maps, then links the node either to a
 * parent NodeId or under a parent NodeState. Finally it sets the call handler (OnReadValues or
 * OnWriteValues) and passes the node and the unsuffixed method string to BindDriver.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Security.Principal;
using System.Collections.Generic;
using UFUAModel;
using Opc.Ua;
using Opc.Ua.Server;
using log4net;

namespace JalvoVo
{
    public partial class UANodeManager : CustomNodeManager2
    {

        #region Private Methods
        /// <summary>
        /// Creates the method node that reads tag values.
        /// </summary>
        private BaseInstanceState CreateReadValuesMethod(string method, NodeId parent, NodeState Parent = null)
        {

            // For method "Pump" this gives "Pump_Call", which is the browse name, display name,
            // symbolic name and string NodeId, so the same method string always yields the same
            // NodeId.
            string fullMethodName = string.Format("{0}_Call", method);

            // create the read method.
            MethodState READ_VALUES = new MethodState(Parent)
            {
                BrowseName = new QualifiedName(fullMethodName, NamespaceIndex),
                DisplayName = new LocalizedText(fullMethodName),
                SymbolicName = fullMethodName,
                ReferenceTypeId = ReferenceTypeIds.HasComponent,
                UserExecutable = true,
                Executable = true,
                NodeId = new NodeId(fullMethodName, NamespaceIndex)
            };

            // Initializes the node in the server's SystemContext under its own NodeId and browse
            // name before the argument properties are attached below.
            READ_VALUES.Create(SystemContext, READ_VALUES.NodeId, new QualifiedName(fullMethodName, NamespaceIndex), null, false);

            // set input arguments.
            READ_VALUES.InputArguments = new PropertyState<Argument[]>(READ_VALUES)
            {
                NodeId = new NodeId(String.Format("{0}_InArgs", fullMethodName), NamespaceIndex),
                BrowseName = Opc.Ua.BrowseNames.InputArguments
            };

            // The argument property reuses its standard browse name ("InputArguments") as its
            // display name, and is typed as a property holding Argument values.
            READ_VALUES.InputArguments.DisplayName = READ_VALUES.InputArguments.BrowseName.Name;
            READ_VALUES.InputArguments.TypeDefinitionId = VariableTypeIds.PropertyType;
            READ_VALUES.InputArguments.ReferenceTypeId = ReferenceTypeIds.HasProperty;
            READ_VALUES.InputArguments.DataType = DataTypeIds.Argument;
            // A ValueRank of 1 marks the property value as a one-dimensional array, which matches
            // the Argument[] assigned below.
            READ_VALUES.InputArguments.ValueRank = 1;

            List<Argument> inputArguments = new List<Argument>();

            // The first argument is a single string, and the second is a one-dimensional array of
            // any data type.
            inputArguments.Add(new Argument() { Name = "tagsToWrite", DataType = DataTypeIds.String, ValueRank = ValueRanks.Scalar, ArrayDimensions = null });
            inputArguments.Add(new Argument() { Name = "readValues", DataType = DataTypeIds.BaseDataType, ValueRank = ValueRanks.OneDimension });

            READ_VALUES.InputArguments.Value = inputArguments.ToArray();

            // Keyed by the method's NodeId, so the call handlers can find the declared inputs for
            // a given method node.
            mapNodeIdToInputArgs.Add(READ_VALUES.NodeId, READ_VALUES.InputArguments.Value);

            // set output arguments.
            READ_VALUES.OutputArguments = new PropertyState<Argument[]>(READ_VALUES)
            {
                NodeId = new NodeId(string.Format("{0}_OutArgs", fullMethodName), NamespaceIndex),
                BrowseName = Opc.Ua.BrowseNames.OutputArguments
            };

            READ_VALUES.OutputArguments.DisplayName = READ_VALUES.OutputArguments.BrowseName.Name;
            READ_VALUES.OutputArguments.TypeDefinitionId = VariableTypeIds.PropertyType;
            READ_VALUES.OutputArguments.ReferenceTypeId = ReferenceTypeIds.HasProperty;
            READ_VALUES.OutputArguments.DataType = DataTypeIds.Argument;
            READ_VALUES.OutputArguments.ValueRank = 1;

            List<Argument> outputArguments = new List<Argument>();

            // The only output is a one-dimensional array of any data type.
            outputArguments.Add(new Argument() { Name = "readValues", DataType = DataTypeIds.BaseDataType, ValueRank = ValueRanks.OneDimension });

            READ_VALUES.OutputArguments.Value = outputArguments.ToArray();

            mapNodeIdToOutputArgs.Add(READ_VALUES.NodeId, READ_VALUES.OutputArguments.Value);

            // With no parent NodeState, the node is linked only by NodeId, and the MethodState
            // constructor above also received a null parent.
            if (Parent == null)
            {
                // The true flag makes this an inverse Organizes reference, so the method appears
                // as organized by the node with NodeId parent.
                READ_VALUES.AddReference(Opc.Ua.ReferenceTypeIds.Organizes, true, parent);
            }
            else if (Parent is BaseObjectState)
            {
                (Parent as BaseObjectState).ReferenceTypeId = ReferenceTypeIds.HasComponent;
                // The method becomes a child of the parent object and is reached through the
                // HasComponent reference type set at construction.
                Parent.AddChild(READ_VALUES);
            }
            else
            {
                Parent.AddChild(READ_VALUES);
            }

            // Client calls on this node are routed to OnReadValues.
            READ_VALUES.OnCallMethod = new GenericMethodCalledEventHandler(OnReadValues);

            // Registers the node so it can be looked up later by NodeId.
            mapNodeIdToNodeState.Add(READ_VALUES.NodeId, READ_VALUES);

            // Passes the original method string, without the "_Call" suffix, so the driver binding
            // uses the base name.
            BindDriver(READ_VALUES, method);

            return READ_VALUES;
        }

        /// <summary>
        /// Creates the method node that writes tag values.
        /// </summary>
        private BaseInstanceState CreateWriteValuesMethod(string method, NodeId parent, NodeState Parent = null)
        {
            // create the write method.
            string fullMethodName = string.Format("{0}_Label", method);

            MethodState WRITE_VALUES = new MethodState(Parent)
            {
                BrowseName = new QualifiedName(fullMethodName, NamespaceIndex),
                DisplayName = new LocalizedText(fullMethodName),
                SymbolicName = fullMethodName,
                ReferenceTypeId = ReferenceTypeIds.HasComponent,
                UserExecutable = true,
                Executable = true,
                NodeId = new NodeId(fullMethodName, NamespaceIndex)
            };

            // As in the read method, the node is initialized in the SystemContext before its
            // argument properties are attached.
            WRITE_VALUES.Create(SystemContext, WRITE_VALUES.NodeId, new QualifiedName(fullMethodName, NamespaceIndex), null, false);

            // set input arguments.
            WRITE_VALUES.InputArguments = new PropertyState<Argument[]>(WRITE_VALUES)
            {
                NodeId = new NodeId(String.Format("{0}_InArgs", fullMethodName), NamespaceIndex),
                BrowseName = Opc.Ua.BrowseNames.InputArguments
            };

            WRITE_VALUES.InputArguments.DisplayName = WRITE_VALUES.InputArguments.BrowseName.Name;
            WRITE_VALUES.InputArguments.TypeDefinitionId = VariableTypeIds.PropertyType;
            WRITE_VALUES.InputArguments.ReferenceTypeId = ReferenceTypeIds.HasProperty;
            WRITE_VALUES.InputArguments.DataType = DataTypeIds.Argument;
            WRITE_VALUES.InputArguments.ValueRank = 1;

            List<Argument> inArgs = new List<Argument>();

            // Declares the same two input arguments as the read method: one string and one
            // one-dimensional array of any type.
            inArgs.Add(new Argument() { Name = "tagsToWrite", DataType = DataTypeIds.String, ValueRank = ValueRanks.Scalar, ArrayDimensions = null });
            inArgs.Add(new Argument() { Name = "readValues", DataType = DataTypeIds.BaseDataType, ValueRank = ValueRanks.OneDimension });

            WRITE_VALUES.InputArguments.Value = inArgs.ToArray();

            // Stored under the write method's own NodeId, so it stays separate from the "_Call"
            // entry for the same base name.
            mapNodeIdToInputArgs.Add(WRITE_VALUES.NodeId, WRITE_VALUES.InputArguments.Value);

            // set output arguments.
            WRITE_VALUES.OutputArguments = new PropertyState<Argument[]>(WRITE_VALUES)
            {
                NodeId = new NodeId(string.Format("{0}_OutArgs", fullMethodName), NamespaceIndex),
                BrowseName = Opc.Ua.BrowseNames.OutputArguments
            };

            WRITE_VALUES.OutputArguments.DisplayName = WRITE_VALUES.OutputArguments.BrowseName.Name;
            WRITE_VALUES.OutputArguments.TypeDefinitionId = VariableTypeIds.PropertyType;
            WRITE_VALUES.OutputArguments.ReferenceTypeId = ReferenceTypeIds.HasProperty;
            WRITE_VALUES.OutputArguments.DataType = DataTypeIds.Argument;
            WRITE_VALUES.OutputArguments.ValueRank = 1;

            WRITE_VALUES.OutputArguments.Value = inArgs.ToArray();

            mapNodeIdToOutputArgs.Add(WRITE_VALUES.NodeId, WRITE_VALUES.OutputArguments.Value);

            // Uses the same attachment rules as the read method: an inverse Organizes reference to
            // a NodeId when there is no parent state, and a child otherwise.
            if (Parent == null)
            {
                WRITE_VALUES.AddReference(Opc.Ua.ReferenceTypeIds.Organizes, true, parent);
            }
            else if (Parent is BaseObjectState)
            {
                (Parent as BaseObjectState).ReferenceTypeId = ReferenceTypeIds.HasComponent;
                Parent.AddChild(WRITE_VALUES);
            }
            else
            {
                Parent.AddChild(WRITE_VALUES);
            }

            // Client calls on this node are routed to OnWriteValues.
            WRITE_VALUES.OnCallMethod = new GenericMethodCalledEventHandler(OnWriteValues);

            mapNodeIdToNodeState.Add(WRITE_VALUES.NodeId, WRITE_VALUES);

            // Binds the driver under the unsuffixed method string, the same name the read method
            // passes for the same base.
            BindDriver(WRITE_VALUES, method);

            return WRITE_VALUES;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Converts the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="sourceType">Type of the source.</param>
        /// <param name="targetType">Type of the target.</param>
        static private object CoerceValue(object value, BuiltInType sourceType, BuiltInType targetType)
        {
            // Converts by target type only, passing fixed values for the remaining ConvertValue
            // parameters.
            return ConvertValue(value, targetType, 0, null, false);
        }
        #endregion
    }
}
