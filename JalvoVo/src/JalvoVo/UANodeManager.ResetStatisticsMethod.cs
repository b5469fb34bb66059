/*
 * Builds one callable OPC UA method node under baseFolderTags whose calls go to OnResetStatistics,
 * and records the node and its input-argument array in two lookup maps keyed by the method's
 * NodeId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Opc.Ua;
using Opc.Ua.Server;
using UFInterfaces;
using Utilities;
using UFUAModel;

namespace JalvoVo {
    public partial class UANodeManager:CustomNodeManager2 {

        private void AddResetStatisticsMethod() {
            string sFolderNamefunction = "TagFolders";

            // Browse, display and symbolic names all come from sFolderNamefunction, so the method
            // appears as TagFolders.
            MethodState func = new MethodState(baseFolderTags);
            func.ReferenceTypeId = ReferenceTypeIds.HasComponent;
            func.BrowseName = new QualifiedName(sFolderNamefunction, NamespaceIndex);
            func.DisplayName = func.BrowseName.Name;
            func.SymbolicName = func.BrowseName.Name;
            func.UserExecutable = true;
            func.Executable = true;
            func.Create(SystemContext, func.NodeId, new QualifiedName(sFolderNamefunction, NamespaceIndex), null, true);

            // create the input arguments for the method.
            func.InputArguments = new PropertyState<Argument[]>(func);
            // With the standard InputArguments browse name, this yields a string NodeId of
            // TagFolders_InputArguments.
            func.InputArguments.NodeId = new NodeId(String.Format("{0}_{1}", sFolderNamefunction, BrowseNames.InputArguments), NamespaceIndex);
            func.InputArguments.BrowseName = BrowseNames.InputArguments;
            func.InputArguments.DisplayName = func.InputArguments.BrowseName.Name;
            func.InputArguments.TypeDefinitionId = VariableTypeIds.PropertyType;
            func.InputArguments.ReferenceTypeId = ReferenceTypeIds.HasProperty;
            func.InputArguments.DataType = DataTypeIds.Argument;
            func.InputArguments.ValueRank = ValueRanks.OneDimension;

            var inputArguments = new List<Argument>();
            // A single scalar NodeId argument; a ValueRank of -1 means scalar in OPC UA.
            inputArguments.Add(new Argument {
                Name = "NodeId",
                DataType = Opc.Ua.DataTypeIds.NodeId,
                ValueRank = -1,
                ArrayDimensions = null
            });

            // set the input argument values.
            func.InputArguments.Value = inputArguments.ToArray();

            // bind a handler to the method.
            func.OnCallMethod = new GenericMethodCalledEventHandler(OnResetStatistics);

            // save the method.
            baseFolderTags.AddChild(func);

            // Dictionary.Add throws on an existing key, so running this setup twice for the same
            // NodeId fails here.
            mapNodeIdToNodeState.Add(func.NodeId, func);
            mapNodeIdToInputArgs.Add(func.NodeId, func.InputArguments.Value);
        }
    }
}
