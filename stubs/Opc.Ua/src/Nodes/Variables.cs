// Stand-in for the OPC UA .NET stack: variable and method nodes. A variable keeps its value,
// status code and source timestamp; reads go through OnReadValue when a handler is set, writes
// check access level and data type and go through OnWriteValue/OnSimpleWriteValue; a method
// checks its arguments and calls OnCallMethod.
using System;
using System.Collections.Generic;

namespace Opc.Ua
{
    public delegate ServiceResult NodeAttributeEventHandler<T>(ISystemContext context, NodeState node, ref T value);
    public delegate ServiceResult GenericMethodCalledEventHandler(ISystemContext context, MethodState method, IList<object> inputArguments, IList<object> outputArguments);
    public delegate ServiceResult GenericMethodCalledEventHandler2(ISystemContext context, MethodState method, NodeId objectId, IList<object> inputArguments, IList<object> outputArguments);

    public class BaseVariableState : BaseInstanceState
    {
        private object value;
        private StatusCode statusCode = StatusCodes.Good;
        private DateTime timestamp;

        public BaseVariableState(NodeState parent) : base(NodeClass.Variable, parent)
        {
            DataType = DataTypeIds.BaseDataType;
            ValueRank = ValueRanks.Any;
            AccessLevel = AccessLevels.CurrentRead;
            UserAccessLevel = AccessLevels.CurrentRead;
            MinimumSamplingInterval = -1;
        }

        public object Value
        {
            get => value;
            set
            {
                this.value = value;
                UpdateChangeMasks(NodeStateChangeMasks.Value);
            }
        }

        public Variant WrappedValue
        {
            get => new Variant(value);
            set => Value = value.Value;
        }

        public StatusCode StatusCode
        {
            get => statusCode;
            set
            {
                statusCode = value;
                UpdateChangeMasks(NodeStateChangeMasks.StatusCode);
            }
        }

        public DateTime Timestamp
        {
            get => timestamp;
            set
            {
                timestamp = value;
                UpdateChangeMasks(NodeStateChangeMasks.Value);
            }
        }

        public NodeId DataType { get; set; }
        public int ValueRank { get; set; }
        public IList<uint> ArrayDimensions { get; set; }
        public byte AccessLevel { get; set; }
        public byte UserAccessLevel { get; set; }
        public double MinimumSamplingInterval { get; set; }
        public bool Historizing { get; set; }

        public NodeValueEventHandler OnReadValue;
        public NodeValueSimpleEventHandler OnSimpleReadValue;
        public NodeValueEventHandler OnWriteValue;
        public NodeValueSimpleEventHandler OnSimpleWriteValue;
        public NodeAttributeEventHandler<byte> OnReadUserAccessLevel;

        /// <summary>The user access level, as the OnReadUserAccessLevel handler gives it when set.</summary>
        internal byte GetUserAccessLevel(ISystemContext context)
        {
            byte level = UserAccessLevel;
            OnReadUserAccessLevel?.Invoke(context, this, ref level);
            return level;
        }

        /// <summary>A request from a session (not the server itself) is checked against the user access level.</summary>
        private static bool IsUserRequest(ISystemContext context) => context != null && (context.UserIdentity != null || !NodeId.IsNull(context.SessionId));

        /// <summary>Selects the index range of an array or string value; a data encoding is not supported.</summary>
        public static ServiceResult ApplyIndexRangeAndDataEncoding(ISystemContext context, NumericRange indexRange, QualifiedName dataEncoding, ref object value)
        {
            if (!QualifiedName.IsNull(dataEncoding))
                return StatusCodes.BadDataEncodingUnsupported;
            if (indexRange == NumericRange.Empty || value == null)
                return ServiceResult.Good;
            if (value is string text)
            {
                if (indexRange.Begin >= text.Length)
                    return StatusCodes.BadIndexRangeNoData;
                value = text.Substring(indexRange.Begin, Math.Min(indexRange.Count, text.Length - indexRange.Begin));
                return ServiceResult.Good;
            }
            Array array = value as Array;
            if (array == null || array.Rank != 1)
                return StatusCodes.BadIndexRangeInvalid;
            if (indexRange.Begin >= array.Length)
                return StatusCodes.BadIndexRangeNoData;
            int count = Math.Min(indexRange.Count, array.Length - indexRange.Begin);
            Array part = Array.CreateInstance(array.GetType().GetElementType(), count);
            Array.Copy(array, indexRange.Begin, part, 0, count);
            value = part;
            return ServiceResult.Good;
        }

        protected override ServiceResult ReadAttributeValue(ISystemContext context, uint attributeId, NumericRange indexRange, ref object value, ref StatusCode statusCode, ref DateTime timestamp)
        {
            switch (attributeId)
            {
                case Attributes.Value:
                    if ((AccessLevel & AccessLevels.CurrentRead) == 0)
                        return StatusCodes.BadNotReadable;
                    if (IsUserRequest(context) && (GetUserAccessLevel(context) & AccessLevels.CurrentRead) == 0)
                        return StatusCodes.BadUserAccessDenied;
                    value = this.value;
                    statusCode = this.statusCode;
                    timestamp = this.timestamp;
                    if (OnReadValue != null)
                        return OnReadValue(context, this, indexRange, null, ref value, ref statusCode, ref timestamp) ?? ServiceResult.Good;
                    if (OnSimpleReadValue != null)
                    {
                        ServiceResult result = OnSimpleReadValue(context, this, ref value);
                        if (ServiceResult.IsBad(result))
                            return result;
                    }
                    value = Utils.Clone(value);
                    return ApplyIndexRangeAndDataEncoding(context, indexRange, null, ref value);
                case Attributes.DataType: value = DataType; return ServiceResult.Good;
                case Attributes.ValueRank: value = ValueRank; return ServiceResult.Good;
                case Attributes.ArrayDimensions:
                    if (ArrayDimensions == null) return StatusCodes.BadAttributeIdInvalid;
                    value = new List<uint>(ArrayDimensions).ToArray(); return ServiceResult.Good;
                case Attributes.AccessLevel: value = AccessLevel; return ServiceResult.Good;
                case Attributes.UserAccessLevel: value = GetUserAccessLevel(context); return ServiceResult.Good;
                case Attributes.MinimumSamplingInterval: value = MinimumSamplingInterval; return ServiceResult.Good;
                case Attributes.Historizing: value = Historizing; return ServiceResult.Good;
            }
            return base.ReadAttributeValue(context, attributeId, indexRange, ref value, ref statusCode, ref timestamp);
        }

        protected override ServiceResult WriteAttributeValue(ISystemContext context, uint attributeId, NumericRange indexRange, DataValue dataValue)
        {
            if (attributeId != Attributes.Value)
            {
                switch (attributeId)
                {
                    case Attributes.Historizing:
                        if (!(dataValue.Value is bool historizing)) return StatusCodes.BadTypeMismatch;
                        Historizing = historizing;
                        UpdateChangeMasks(NodeStateChangeMasks.NonValue);
                        return ServiceResult.Good;
                    case Attributes.AccessLevel:
                    case Attributes.UserAccessLevel:
                    case Attributes.DataType:
                    case Attributes.ValueRank:
                    case Attributes.MinimumSamplingInterval:
                        return StatusCodes.BadNotWritable;
                }
                return base.WriteAttributeValue(context, attributeId, indexRange, dataValue);
            }
            if ((AccessLevel & AccessLevels.CurrentWrite) == 0)
                return StatusCodes.BadNotWritable;
            if (IsUserRequest(context) && (GetUserAccessLevel(context) & AccessLevels.CurrentWrite) == 0)
                return StatusCodes.BadUserAccessDenied;

            object newValue = dataValue.Value;
            if (newValue != null && indexRange == NumericRange.Empty)
            {
                TypeInfo typeInfo = TypeInfo.IsInstanceOfDataType(newValue, DataType, ValueRank, context?.NamespaceUris, context?.TypeTable);
                if (typeInfo == null && TypeInfo.Construct(newValue).BuiltInType != BuiltInType.Null)
                    return StatusCodes.BadTypeMismatch;
            }
            if (indexRange != NumericRange.Empty)
            {
                object target = Utils.Clone(value);
                ServiceResult updated = indexRange.UpdateRange(ref target, newValue);
                if (ServiceResult.IsBad(updated))
                    return updated;
                newValue = target;
            }
            StatusCode newStatus = dataValue.StatusCode;
            DateTime newTimestamp = dataValue.SourceTimestamp == DateTime.MinValue ? DateTime.UtcNow : dataValue.SourceTimestamp;
            if (OnWriteValue != null)
            {
                ServiceResult result = OnWriteValue(context, this, indexRange, null, ref newValue, ref newStatus, ref newTimestamp);
                if (ServiceResult.IsBad(result))
                    return result;
            }
            else if (OnSimpleWriteValue != null)
            {
                ServiceResult result = OnSimpleWriteValue(context, this, ref newValue);
                if (ServiceResult.IsBad(result))
                    return result;
            }
            Value = newValue;
            StatusCode = newStatus;
            Timestamp = newTimestamp;
            return ServiceResult.Good;
        }

        /// <summary>The value converted to T; the type's default when it is of another type.</summary>
        protected static T Cast<T>(object value)
        {
            if (value is T typed)
                return typed;
            if (value is Variant variant && variant.Value is T inner)
                return inner;
            return default(T);
        }

        /// <summary>The data type id and value rank of a .NET value type.</summary>
        protected void SetTypeOf(Type type)
        {
            NodeId dataType = TypeInfo.GetDataTypeId(type);
            if (NodeId.IsNull(dataType))
            {
                Type element = type.IsArray ? type.GetElementType() : type;
                if (element == typeof(Argument)) dataType = DataTypeIds.Argument;
                else if (element == typeof(Range)) dataType = DataTypeIds.Range;
                else if (element == typeof(EUInformation)) dataType = DataTypeIds.EUInformation;
                else if (element == typeof(TimeZoneDataType)) dataType = DataTypeIds.TimeZoneDataType;
                else if (element.IsEnum) dataType = DataTypeIds.Enumeration;
                else dataType = DataTypeIds.BaseDataType;
            }
            DataType = dataType;
            ValueRank = type.IsArray && type != typeof(byte[]) ? ValueRanks.OneDimension : ValueRanks.Scalar;
        }
    }

    public class BaseDataVariableState : BaseVariableState
    {
        public BaseDataVariableState(NodeState parent) : base(parent) { TypeDefinitionId = VariableTypeIds.BaseDataVariableType; }
    }

    public class BaseDataVariableState<T> : BaseDataVariableState
    {
        public BaseDataVariableState(NodeState parent) : base(parent)
        {
            SetTypeOf(typeof(T));
            base.Value = default(T);
        }

        public new T Value
        {
            get => Cast<T>(base.Value);
            set => base.Value = value;
        }
    }

    public class PropertyState : BaseVariableState
    {
        public PropertyState(NodeState parent) : base(parent)
        {
            TypeDefinitionId = VariableTypeIds.PropertyType;
            ReferenceTypeId = ReferenceTypeIds.HasProperty;
        }
    }

    public class PropertyState<T> : PropertyState
    {
        public PropertyState(NodeState parent) : base(parent)
        {
            SetTypeOf(typeof(T));
            base.Value = default(T);
        }

        public new T Value
        {
            get => Cast<T>(base.Value);
            set => base.Value = value;
        }
    }

    public class DataItemState : BaseDataVariableState
    {
        public DataItemState(NodeState parent) : base(parent) { TypeDefinitionId = VariableTypeIds.DataItemType; }

        public PropertyState<string> Definition { get => GetSlot<PropertyState<string>>("Definition"); set => SetSlot("Definition", value); }
        public PropertyState<double> ValuePrecision { get => GetSlot<PropertyState<double>>("ValuePrecision"); set => SetSlot("ValuePrecision", value); }
    }

    public class DataItemState<T> : DataItemState
    {
        public DataItemState(NodeState parent) : base(parent)
        {
            SetTypeOf(typeof(T));
            base.Value = default(T);
        }

        public new T Value
        {
            get => Cast<T>(base.Value);
            set => base.Value = value;
        }
    }

    public class AnalogItemState : DataItemState
    {
        public AnalogItemState(NodeState parent) : base(parent) { TypeDefinitionId = VariableTypeIds.AnalogItemType; }

        public PropertyState<Range> EURange { get => GetSlot<PropertyState<Range>>("EURange"); set => SetSlot("EURange", value); }
        public PropertyState<Range> InstrumentRange { get => GetSlot<PropertyState<Range>>("InstrumentRange"); set => SetSlot("InstrumentRange", value); }
        public PropertyState<EUInformation> EngineeringUnits { get => GetSlot<PropertyState<EUInformation>>("EngineeringUnits"); set => SetSlot("EngineeringUnits", value); }
    }

    public class AnalogItemState<T> : AnalogItemState
    {
        public AnalogItemState(NodeState parent) : base(parent)
        {
            SetTypeOf(typeof(T));
            base.Value = default(T);
        }

        public new T Value
        {
            get => Cast<T>(base.Value);
            set => base.Value = value;
        }
    }

    public class DiscreteItemState : DataItemState
    {
        public DiscreteItemState(NodeState parent) : base(parent) { }
    }

    public class TwoStateDiscreteState : DiscreteItemState
    {
        public TwoStateDiscreteState(NodeState parent) : base(parent)
        {
            TypeDefinitionId = VariableTypeIds.TwoStateDiscreteType;
            DataType = DataTypeIds.Boolean;
            ValueRank = ValueRanks.Scalar;
        }

        public PropertyState<LocalizedText> TrueState { get => GetSlot<PropertyState<LocalizedText>>("TrueState"); set => SetSlot("TrueState", value); }
        public PropertyState<LocalizedText> FalseState { get => GetSlot<PropertyState<LocalizedText>>("FalseState"); set => SetSlot("FalseState", value); }
    }

    public class MultiStateDiscreteState : DiscreteItemState
    {
        public MultiStateDiscreteState(NodeState parent) : base(parent)
        {
            TypeDefinitionId = VariableTypeIds.MultiStateDiscreteType;
            DataType = DataTypeIds.UInteger;
            ValueRank = ValueRanks.Scalar;
        }

        public PropertyState<LocalizedText[]> EnumStrings { get => GetSlot<PropertyState<LocalizedText[]>>("EnumStrings"); set => SetSlot("EnumStrings", value); }
    }

    /// <summary>A state variable (its value is the state's display text) with an Id child.</summary>
    public class StateVariableState : BaseDataVariableState<LocalizedText>
    {
        public StateVariableState(NodeState parent) : base(parent) { TypeDefinitionId = VariableTypeIds.StateVariableType; }

        public PropertyState<NodeId> Id { get => GetSlot<PropertyState<NodeId>>("Id"); set => SetSlot("Id", value); }

        protected override void OnCreateChildren(ISystemContext context)
        {
            if (Id == null)
                Id = new PropertyState<NodeId>(this);
        }
    }

    public class FiniteStateVariableState : StateVariableState
    {
        public FiniteStateVariableState(NodeState parent) : base(parent) { TypeDefinitionId = VariableTypeIds.FiniteStateVariableType; }
    }

    public class TransitionVariableState : BaseDataVariableState<LocalizedText>
    {
        public TransitionVariableState(NodeState parent) : base(parent) { TypeDefinitionId = VariableTypeIds.TransitionVariableType; }

        public PropertyState<NodeId> Id { get => GetSlot<PropertyState<NodeId>>("Id"); set => SetSlot("Id", value); }
        public PropertyState<DateTime> TransitionTime { get => GetSlot<PropertyState<DateTime>>("TransitionTime"); set => SetSlot("TransitionTime", value); }

        protected override void OnCreateChildren(ISystemContext context)
        {
            if (Id == null)
                Id = new PropertyState<NodeId>(this);
        }
    }

    public class FiniteTransitionVariableState : TransitionVariableState
    {
        public FiniteTransitionVariableState(NodeState parent) : base(parent) { TypeDefinitionId = VariableTypeIds.FiniteTransitionVariableType; }
    }

    /// <summary>A two-state variable (Enabled/Active/Acked...): Id is the boolean state, the value its text.</summary>
    public class TwoStateVariableState : StateVariableState
    {
        public TwoStateVariableState(NodeState parent) : base(parent) { TypeDefinitionId = VariableTypeIds.TwoStateVariableType; }

        public new PropertyState<bool> Id { get => GetSlot<PropertyState<bool>>("Id"); set => SetSlot("Id", value); }
        public PropertyState<DateTime> TransitionTime { get => GetSlot<PropertyState<DateTime>>("TransitionTime"); set => SetSlot("TransitionTime", value); }
        public PropertyState<DateTime> EffectiveTransitionTime { get => GetSlot<PropertyState<DateTime>>("EffectiveTransitionTime"); set => SetSlot("EffectiveTransitionTime", value); }
        public PropertyState<LocalizedText> TrueState { get => GetSlot<PropertyState<LocalizedText>>("TrueState"); set => SetSlot("TrueState", value); }
        public PropertyState<LocalizedText> FalseState { get => GetSlot<PropertyState<LocalizedText>>("FalseState"); set => SetSlot("FalseState", value); }
        public PropertyState<LocalizedText> EffectiveDisplayName { get => GetSlot<PropertyState<LocalizedText>>("EffectiveDisplayName"); set => SetSlot("EffectiveDisplayName", value); }

        protected override void OnCreateChildren(ISystemContext context)
        {
            if (Id == null)
                Id = new PropertyState<bool>(this);
        }
    }

    public class ConditionVariableState<T> : BaseDataVariableState<T>
    {
        public ConditionVariableState(NodeState parent) : base(parent) { TypeDefinitionId = VariableTypeIds.ConditionVariableType; }

        public PropertyState<DateTime> SourceTimestamp { get => GetSlot<PropertyState<DateTime>>("SourceTimestamp"); set => SetSlot("SourceTimestamp", value); }

        protected override void OnCreateChildren(ISystemContext context)
        {
            if (SourceTimestamp == null)
                SourceTimestamp = new PropertyState<DateTime>(this);
        }
    }

    public class MethodState : BaseInstanceState
    {
        public MethodState(NodeState parent) : base(NodeClass.Method, parent)
        {
            Executable = true;
            UserExecutable = true;
            ReferenceTypeId = ReferenceTypeIds.HasComponent;
        }

        public bool Executable { get; set; }
        public bool UserExecutable { get; set; }
        public NodeId MethodDeclarationId { get; set; }
        public PropertyState<Argument[]> InputArguments { get => GetSlot<PropertyState<Argument[]>>("InputArguments"); set => SetSlot("InputArguments", value); }
        public PropertyState<Argument[]> OutputArguments { get => GetSlot<PropertyState<Argument[]>>("OutputArguments"); set => SetSlot("OutputArguments", value); }

        public GenericMethodCalledEventHandler OnCallMethod;
        public GenericMethodCalledEventHandler2 OnCallMethod2;

        protected override ServiceResult ReadAttributeValue(ISystemContext context, uint attributeId, NumericRange indexRange, ref object value, ref StatusCode statusCode, ref DateTime timestamp)
        {
            switch (attributeId)
            {
                case Attributes.Executable: value = Executable; return ServiceResult.Good;
                case Attributes.UserExecutable: value = UserExecutable; return ServiceResult.Good;
            }
            return base.ReadAttributeValue(context, attributeId, indexRange, ref value, ref statusCode, ref timestamp);
        }

        /// <summary>
        /// Checks the input arguments against the declared ones (count, and type where declared),
        /// calls the handler and returns its outputs.
        /// </summary>
        public virtual ServiceResult Call(ISystemContext context, NodeId objectId, IList<Variant> inputArguments, IList<ServiceResult> argumentErrors, IList<Variant> outputArguments)
        {
            if (!Executable)
                return StatusCodes.BadNotExecutable;
            if (!UserExecutable)
                return StatusCodes.BadUserAccessDenied;
            Argument[] declaredInputs = InputArguments?.Value ?? new Argument[0];
            Argument[] declaredOutputs = OutputArguments?.Value ?? new Argument[0];
            inputArguments = inputArguments ?? new List<Variant>();
            if (inputArguments.Count < declaredInputs.Length)
                return StatusCodes.BadArgumentsMissing;
            if (declaredInputs.Length > 0 && inputArguments.Count > declaredInputs.Length)
                return StatusCodes.BadTooManyArguments;

            bool argumentError = false;
            var inputs = new List<object>();
            for (int i = 0; i < inputArguments.Count; i++)
            {
                ServiceResult error = ServiceResult.Good;
                object input = inputArguments[i].Value;
                if (i < declaredInputs.Length && input != null && declaredInputs[i].DataType != null
                    && TypeInfo.IsInstanceOfDataType(input, declaredInputs[i].DataType, declaredInputs[i].ValueRank, context?.NamespaceUris, context?.TypeTable) == null
                    && TypeInfo.GetBuiltInType(declaredInputs[i].DataType) != BuiltInType.Null)
                {
                    error = StatusCodes.BadTypeMismatch;
                    argumentError = true;
                }
                argumentErrors?.Add(error);
                inputs.Add(input);
            }
            if (argumentError)
                return StatusCodes.BadInvalidArgument;

            var outputs = new List<object>();
            foreach (Argument argument in declaredOutputs)
                outputs.Add(argument.ValueRank >= 0 ? null : TypeInfo.GetDefaultValue(TypeInfo.GetBuiltInType(argument.DataType)));

            ServiceResult result;
            if (OnCallMethod2 != null)
                result = OnCallMethod2(context, this, objectId, inputs, outputs);
            else if (OnCallMethod != null)
                result = OnCallMethod(context, this, inputs, outputs);
            else
                result = StatusCodes.BadNotImplemented;
            if (ServiceResult.IsBad(result))
                return result;
            foreach (object output in outputs)
                outputArguments?.Add(new Variant(output));
            return result ?? ServiceResult.Good;
        }
    }
}
