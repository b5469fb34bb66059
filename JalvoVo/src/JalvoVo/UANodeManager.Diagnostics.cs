/*
 * Builds the OPC UA diagnostics subtree for one communication driver, and provides the helpers
 * that create its folders, method nodes, variables and properties. BuildDiagnosticsNodes creates a
 * folder for the driver and fills it with the driver's own diagnostic variables. It then adds
 * folders holding per-channel and per-station variables, and a folder of three methods that call
 * the resume, suspend and reset handlers. Each created folder, method and variable is recorded in
 * mapNodeIdToNodeState under its NodeId. Folders are also registered as predefined nodes, and
 * variables get RegisterNodeName.
 */
using DriverBaseInterfaces;
using Licensing.Payloads;
using Opc.Ua;
using AccessLevels = Opc.Ua.AccessLevels;
using System;
using Opc.Ua.Server;
using UFUAModel;

namespace JalvoVo
{
	public partial class UANodeManager : CustomNodeManager2
	{

		/// <summary>
		/// Adds a read-only scalar property named name under variable, typed with the variable's
		/// own DataType, and returns it.
		/// </summary>
		private PropertyState CreateProperty(BaseVariableState variable, string name, object value)
		{
			PropertyState property = new PropertyState(variable)
			{
				ReferenceTypeId = Opc.Ua.ReferenceTypeIds.HasProperty,
				TypeDefinitionId = Opc.Ua.VariableTypeIds.PropertyType,
				SymbolicName = name,
				BrowseName = name,
				Value = value,
				Description = null,
				WriteMask = 0,
				UserWriteMask = 0,
				DataType = variable.DataType,
				ValueRank = ValueRanks.Scalar,
				AccessLevel = AccessLevels.CurrentRead,
				UserAccessLevel = AccessLevels.CurrentRead,
				MinimumSamplingInterval = MinimumSamplingIntervals.Indeterminate,
				Historizing = false
			};

			do
			{
				property.DisplayName = new LocalizedText(name, string.Empty, name);
			} while (false);

			// The NodeId is assigned only after the property has been attached to variable with
			// AddChild.
			variable.AddChild(property);
			property.NodeId = ModelUtils.ConstructIdForComponent(property, NamespaceIndex);
			return property;
		}

		/// <summary>
		/// Hands the driver its diagnostic folder id first, then builds the tree top-down, so each
		/// folder exists before its children are added. If any folder creation returns null, the
		/// method returns null, and nodes already built stay in place.
		/// </summary>
		private BaseInstanceState BuildDiagnosticsNodes(String name, NodeId parent, NodeState parentNode = null)
		{
			server.CommDrivers[name].SetDiagnosticFolder(parent.Identifier.ToString(), NamespaceIndex);

			// The top folder's name comes from a resource format string filled with the driver's
			// reported name. It hangs under parent, or under parentNode when one is given.
			BaseObjectState CommDriver = New_UAObject(String.Format(ResourceDecryptor.GetResourceString(672), server.CommDrivers[name].GetDriverName()), parent, parentNode);
			if (CommDriver == null) return null;

			//Driver
			foreach (StatisicTag diagVar in server.CommDrivers[name].GetDriverDiagVar())
			{
				AddDiagVar(CommDriver, diagVar);
			}

			//Channels
			BaseObjectState Channels = New_UAObject(ResourceDecryptor.GetResourceString(702), CommDriver.NodeId, CommDriver);
			if (Channels == null) return null;

			// Each channel gets its own folder holding the same set of channel variable
			// descriptors. For example, 2 channels and 3 channel descriptors give 6 variables.
			foreach (String c in server.CommDrivers[name].GetChannelsNames())
			{
				BaseObjectState diagChannel = New_UAObject(c, Channels.NodeId, Channels);
				if (diagChannel == null) return null;
				foreach (StatisicTag diagVar in server.CommDrivers[name].GetChannelDiagVar())
				{
					AddDiagVar(diagChannel, diagVar);
				}
			}

			//Stations
			BaseObjectState Stations = New_UAObject(ResourceDecryptor.GetResourceString(722), CommDriver.NodeId, CommDriver);
			if (Stations == null) return null;

			// Stations follow the same pattern as channels, using the station names and the
			// station descriptor list.
			foreach (String s in server.CommDrivers[name].GetStationsNames())
			{
				BaseObjectState diagStat = New_UAObject(s, Stations.NodeId, Stations);
				if (diagStat == null) return null;
				foreach (StatisicTag diagVar in server.CommDrivers[name].GetStationDiagVar())
				{
					AddDiagVar(diagStat, diagVar);
				}
			}

			//Methods
			BaseObjectState Methods = New_UAObject(ResourceDecryptor.GetResourceString(742), CommDriver.NodeId, CommDriver);

			// Each method is bound to the driver name, so the handler can tell which driver the
			// call targets.
			CreateMethod(ResourceDecryptor.GetResourceString(760), new GenericMethodCalledEventHandler(OnResumeDiagnostic), name, Methods.NodeId, Methods);
			CreateMethod(ResourceDecryptor.GetResourceString(796), new GenericMethodCalledEventHandler(OnSuspendDiagnostic), name, Methods.NodeId, Methods);

			CreateMethod(ResourceDecryptor.GetResourceString(834), new GenericMethodCalledEventHandler(OnResetDiagnostic), name, Methods.NodeId, Methods);

			return CommDriver;
		}

		/// <summary>
		/// Creates a FolderState under parentNode when one is given (HasComponent child); otherwise
		/// the folder is linked to parent by an inverse Organizes reference. Every folder is
		/// registered both as a predefined node and in mapNodeIdToNodeState.
		/// </summary>
		private BaseObjectState New_UAObject(String name, NodeId parent, NodeState parentNode = null)
		{
			FolderState Node = new FolderState(parentNode) { BrowseName = new QualifiedName(name, NamespaceIndex) };
			if (Node == null) return null;

			Node.DisplayName = Node.BrowseName.Name;
			Node.SymbolicName = Node.BrowseName.Name;
			Node.ReferenceTypeId = ReferenceTypeIds.HasComponent;
			Node.TypeDefinitionId = ObjectTypeIds.FolderType;
			// The NodeId is generated before the node is linked and registered, so the map key is
			// the node's final id.
			Node.NodeId = New(SystemContext, Node);

			if (parentNode != null)
			{
				// When the parent is an object, its own ReferenceTypeId is set to HasComponent
				// before the child is attached.
				if (parentNode is BaseObjectState)
					(parentNode as BaseObjectState).ReferenceTypeId = ReferenceTypeIds.HasComponent;
				parentNode.AddChild(Node);
			}
			else
			{
				Node.AddReference(ReferenceTypeIds.Organizes, true, parent);
			}
			AddPredefinedNode(SystemContext, Node);
			mapNodeIdToNodeState.Add(Node.NodeId, Node);
			return Node;
		}

		/// <summary>
		/// Creates a method node whose browse, symbolic and display names come from the formatted
		/// name; calls are routed to Event2Call. Linking to parentNode or parent follows the same
		/// rule as New_UAObject.
		/// </summary>
		private BaseInstanceState CreateMethod(String name, GenericMethodCalledEventHandler Event2Call, String instance, NodeId parent, NodeState parentNode = null)
		{
			// The given name is wrapped by a resource format string. The result serves as browse,
			// symbolic and display name alike.
			String methodID = String.Format(ResourceDecryptor.GetResourceString(868), name);
			MethodState method = new MethodState(parentNode);
			method.BrowseName = new QualifiedName(methodID, NamespaceIndex);
			method.SymbolicName = method.BrowseName.Name;

			method.DisplayName = method.BrowseName.Name;
			method.ReferenceTypeId = ReferenceTypeIds.HasComponent;

			method.UserExecutable = true;
			method.Executable = true;

			method.NodeId = New(SystemContext, method);
			// Create is called with no initializer and without assigning NodeIds, which keeps the
			// NodeId set just before.
			method.Create(SystemContext, method.NodeId, new QualifiedName(methodID, NamespaceIndex), null, false);

			if (parentNode != null)
			{
				if (parentNode is BaseObjectState)
					(parentNode as BaseObjectState).ReferenceTypeId = ReferenceTypeIds.HasComponent;
				parentNode.AddChild(method);
			}
			else
			{
				method.AddReference(ReferenceTypeIds.Organizes, true, parent);
			}

			// Attaching the handler here routes every UA Call on this node to Event2Call.
			method.OnCallMethod = Event2Call;

			// Unlike folders, methods are not passed to AddPredefinedNode. They are only mapped
			// and then bound to the driver instance.
			mapNodeIdToNodeState.Add(method.NodeId, method);
			BindDriver(method, instance);

			return method;
		}

		/// <summary>
		/// Adds one read-only scalar diagnostic variable described by diagVar under newbaseObject.
		/// Its UA data type and default value follow from diagVar.DataType.
		/// </summary>
		public void AddDiagVar(BaseObjectState newbaseObject, StatisicTag diagVar)
		{
			BaseDataVariableState datavar = new DataItemState(newbaseObject);

			datavar.SymbolicName = diagVar.Name;
			datavar.ReferenceTypeId = ReferenceTypeIds.HasComponent;
			// Create is called with NodeId assignment enabled, so the variable gets its NodeId
			// here, before it is mapped.
			datavar.Create(SystemContext, datavar.NodeId, new QualifiedName(diagVar.Name, NamespaceIndex), null, true);

			if (newbaseObject != null)
			{
				newbaseObject.ReferenceTypeId = ReferenceTypeIds.HasComponent;
			}
			newbaseObject.AddChild(datavar);
			datavar.Description = diagVar.Description;

			// Maps the model's type onto a UA built-in DataTypeId. CHAR is exposed as String. Any
			// value not listed leaves DataType as it was after Create.
			switch (diagVar.DataType)
			{
				case UFUAModel.DataType.BOOLEAN:
					datavar.DataType = DataTypeIds.Boolean;
					break;
				case UFUAModel.DataType.BYTE:
					datavar.DataType = DataTypeIds.Byte;
					break;
				case UFUAModel.DataType.CHAR:
					datavar.DataType = DataTypeIds.String;
					break;
				case UFUAModel.DataType.DOUBLE:
					datavar.DataType = DataTypeIds.Double;
					break;
				case UFUAModel.DataType.FLOAT:
					datavar.DataType = DataTypeIds.Float;
					break;
				case UFUAModel.DataType.INT:
					datavar.DataType = DataTypeIds.Int32;
					break;
				case UFUAModel.DataType.LONG:
					datavar.DataType = DataTypeIds.Int64;
					break;
				case UFUAModel.DataType.SHORT:
					datavar.DataType = DataTypeIds.Int16;
					break;
				case UFUAModel.DataType.SIGNED_BYTE:
					datavar.DataType = DataTypeIds.SByte;
					break;
				case UFUAModel.DataType.UNSIGNED_INT:
					datavar.DataType = DataTypeIds.UInt32;
					break;
				case UFUAModel.DataType.UNSIGNED_LONG:
					datavar.DataType = DataTypeIds.UInt64;
					break;
				case UFUAModel.DataType.UNSIGNED_SHORT:
					datavar.DataType = DataTypeIds.UInt16;
					break;

				default:
					break;
			}

			// Resolves the built-in type behind the chosen DataTypeId through the server's type
			// tree. For example, DataTypeIds.Int32 resolves to BuiltInType.Int32.
			BuiltInType builtInType = TypeInfo.GetBuiltInType(datavar.DataType, Server.TypeTree);

			datavar.Value = ConvertValue(datavar.Value, builtInType, 0, null, false);

			// The initial value is the type's default. For example, Int32 starts at 0 and Boolean
			// at false.
			datavar.Value = TypeInfo.GetDefaultValue(builtInType);

			datavar.Timestamp = DateTime.UtcNow;
			datavar.ValueRank = ValueRanks.Scalar;
			datavar.ArrayDimensions = null;
			datavar.AccessLevel = AccessLevels.CurrentRead;
			datavar.UserAccessLevel = AccessLevels.CurrentRead;
			// Continuous sampling is declared, and clients can only read the value.
			datavar.MinimumSamplingInterval = MinimumSamplingIntervals.Continuous;
			datavar.Historizing = false;

			mapNodeIdToNodeState.Add(datavar.NodeId, datavar);

			// Name registration is the last step, once the variable has been fully configured and
			// mapped.
			RegisterNodeName(datavar);
		}
	}
}
