/*
 * Implements the server-side handlers for OPC UA method calls on this node manager, plus the
 * change callback for the alarm-sound node. Most handlers follow the same order. They first log a
 * low-severity system event that names the calling user. Then they check the call against the
 * argument definitions registered in mapNodeIdToInputArgs and mapNodeIdToOutputArgs. Finally they
 * forward the work to the communication drivers that BindDriver attached to the method node or to
 * one of its ancestors, which GetDrivers finds. The audit-write handler also runs a token-based,
 * multi-round authentication exchange before it writes a variable and records who changed it and
 * why.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UFInterfaces;
using Beeper;
using System.Linq;
using System.Reflection;
using TypeInfo = Opc.Ua.TypeInfo;
using System;
using Opc.Ua;
using Opc.Ua.Server;
using JalvoVo.Properties;
using DrariNex;
using System.Timers;
using UFUAHistorianModel;
using DriverBaseInterfaces;
using System.Collections.Concurrent;
using StringModel;
using AlriRex;
using MSZ;
using AuthTokenStore;
using Timer = System.Timers.Timer;

namespace JalvoVo
{
    /// <summary>
    /// A node manager for a server that exposes several variables.
    /// </summary>
    public partial class UANodeManager : CustomNodeManager2
    {
        /// <summary>
        /// Reacts only to value changes on the alarm-sound node. It reads the current boolean,
        /// passes its negation to BeepState.ChangeShelveState, and mirrors the resulting beeping
        /// flag into AlarmsSoundBuzzing.
        /// </summary>
        public void OnAlarmsSoundStateChanged(ISystemContext context, NodeState node, NodeStateChangeMasks changes)
        {
            // Changes to status, references or other masks are ignored, so the beeper is touched
            // only when the value itself changed.
            if ((changes & NodeStateChangeMasks.Value) == 0)
                return;
            // This DataValue is only a receptacle that ReadAttribute fills with the node's current
            // value.
            DataValue dataValue = new DataValue
            {
                Value = null,
                ServerTimestamp = DateTime.UtcNow,
                SourceTimestamp = DateTime.MinValue,
                StatusCode = StatusCodes.Good
            };
            node.ReadAttribute(context, Attributes.Value, NumericRange.Empty, null, dataValue);
            // The node value is inverted before use: a true value on the node calls
            // ChangeShelveState(false), and a false value calls it with true.
            BeepState.ChangeShelveState(!(bool)dataValue.Value);
            bool bIsBeeping = BeepState.IsBeeping;
            // When the buzzing indicator already matches the beeper, nothing is queued, which
            // avoids a redundant change notification.
            if (alarmPanel.AlarmsSoundBuzzing.Value == bIsBeeping)
                return;
            alarmPanel.AlarmsSoundBuzzing.Value = bIsBeeping;
            // The timestamp is refreshed before queuing, so subscribers see when the buzzing state
            // flipped.
            alarmPanel.AlarmsSoundBuzzing.Timestamp = DateTime.UtcNow;
            QueueNodeChange(alarmPanel.AlarmsSoundBuzzing);
        }

        /// <summary>
        /// Resumes diagnostics. After logging, it resolves the drivers for the method node and asks
        /// only the first of them; it returns BadNodeIdInvalid when no driver is bound to the node
        /// or any ancestor.
        /// </summary>
        public virtual ServiceResult OnResumeDiagnostic(ISystemContext context, MethodState method, IList<object> inputArguments, IList<object> outputArguments)
        {
            string sourceNodeLog = string.Format(Resources.SourceNodeLogWithUserName, method, GetUserName(context));
            string eventLog = string.Format(Resources.ResumeDiagnosticEventLog);
            RaiseSystemEvents(null, sourceNodeLog, eventLog, EventSeverity.Low, DateTime.UtcNow, null, true);
            IList<ICommunicationDriver> objDrivers = GetDrivers(method);
            if (objDrivers == null || objDrivers.Count == 0)
                return StatusCodes.BadNodeIdInvalid;
            // Only index 0 is used even if several drivers are bound, whereas OnMethodCall calls
            // every bound driver.
            return objDrivers[0].OnResumeDiagnostic();
        }

        /// <summary>
        /// Same flow as OnResumeDiagnostic, but it forwards the suspend request to the first bound
        /// driver.
        /// </summary>
        public virtual ServiceResult OnSuspendDiagnostic(ISystemContext context, MethodState method, IList<object> inputArguments, IList<object> outputArguments)
        {
            string sourceNodeLog = string.Format(Resources.SourceNodeLogWithUserName, method, GetUserName(context));
            string eventLog = string.Format(Resources.SuspendDiagnosticEventLog);
            RaiseSystemEvents(null, sourceNodeLog, eventLog, EventSeverity.Low, DateTime.UtcNow, null, true);
            IList<ICommunicationDriver> objDrivers = GetDrivers(method);
            if (objDrivers == null || objDrivers.Count == 0)
                return StatusCodes.BadNodeIdInvalid;
            return objDrivers[0].OnSuspendDiagnostic();
        }

        /// <summary>
        /// Same flow as OnResumeDiagnostic, but it forwards the reset request to the first bound
        /// driver.
        /// </summary>
        public virtual ServiceResult OnResetDiagnostic(ISystemContext context, MethodState method,
            IList<object> inputArguments, IList<object> outputArguments)
        {
            string sourceNodeLog = string.Format(Resources.SourceNodeLogWithUserName, method, GetUserName(context));
            string eventLog = string.Format(Resources.ResetDiagnosticEventLog);
            RaiseSystemEvents(null, sourceNodeLog, eventLog, EventSeverity.Low, DateTime.UtcNow, null, true);
            IList<ICommunicationDriver> objDrivers = GetDrivers(method);
            if (objDrivers == null || objDrivers.Count == 0)
                return StatusCodes.BadNodeIdInvalid;
            return objDrivers[0].OnResetDiagnostic();
        }

        /// <summary>
        /// Generic method handler. It validates the registration, the argument count and the type
        /// of each argument against the stored definitions, then passes the call to every bound
        /// driver.
        /// </summary>
        public virtual ServiceResult OnMethodCall(ISystemContext context, MethodState method,
            IList<object> inputArguments, IList<object> outputArguments)
        {
            string sourceNodeLog = string.Format(Resources.SourceNodeLogWithUserName, method, GetUserName(context));
            string eventLog = string.Format(Resources.MethodCallEventLog, inputArguments);
            RaiseSystemEvents(null, sourceNodeLog, eventLog, EventSeverity.Low, DateTime.UtcNow, null, false);
            // A method node that declares input arguments must be registered in the input map, and
            // one that declares output arguments must be registered in the output map; otherwise
            // the result is BadNodeIdInvalid.
            if ((method.InputArguments != null && !mapNodeIdToInputArgs.ContainsKey(method.NodeId))
                || (method.OutputArguments != null && !mapNodeIdToOutputArgs.ContainsKey(method.NodeId)))
                return StatusCodes.BadNodeIdInvalid;

            // Supplying fewer arguments than the registered definitions list gives
            // BadArgumentsMissing; this check does not reject extra arguments.
            if (mapNodeIdToInputArgs.Count > 0 && mapNodeIdToInputArgs.ContainsKey(method.NodeId) && inputArguments.Count < mapNodeIdToInputArgs[method.NodeId].Length)
                return StatusCodes.BadArgumentsMissing;

            int iIndexInputArg = 0;
            // Each supplied argument must match the DataType and ValueRank defined at the same
            // position. For example, an Int32 scalar passed where a String scalar is defined
            // returns BadTypeMismatch.
            foreach (object item in inputArguments)
            {
                if (TypeInfo.GetDataTypeId(item) != mapNodeIdToInputArgs[method.NodeId][iIndexInputArg].DataType ||
                    TypeInfo.GetValueRank(item) != mapNodeIdToInputArgs[method.NodeId][iIndexInputArg].ValueRank)
                    return StatusCodes.BadTypeMismatch;
                ++iIndexInputArg;
            }
            IList<ICommunicationDriver> objDrivers = GetDrivers(method);

            if (objDrivers == null || objDrivers.Count == 0)
                return StatusCodes.BadNodeIdInvalid;
            // The call reaches every driver, and the status kept is the last non-good one. For
            // example, statuses Good, BadTimeout, Good give BadTimeout, and two different bad
            // codes give the second. All drivers share the same outputArguments list.
            uint uiLastStatus = StatusCodes.Good;
            foreach (ICommunicationDriver objDriver in objDrivers)
            {
                // The TagDefinition passed to each driver carries only the method's NodeId.
                uint uiCurStatus = objDriver.OnMethodCall(new TagDefinition { NodeId = method.NodeId, }, inputArguments,
                    outputArguments);
                if (StatusCode.IsNotGood(uiCurStatus))
                    uiLastStatus = uiCurStatus;
            }
            return new ServiceResult(uiLastStatus);
        }

        /// <summary>
        /// Reads values through the first bound driver. The first input argument goes to the driver
        /// as text, and the second argument, when it is a Variant array, seeds the list the driver
        /// works on.
        /// </summary>
        public virtual ServiceResult OnReadValues(ISystemContext context, MethodState method,
            IList<object> inputArguments, IList<object> outputArguments)
        {
            string sourceNodeLog = string.Format(Resources.SourceNodeLogWithUserName, method, GetUserName(context));
            string eventLog = string.Format(Resources.ReadValuesEventLog, inputArguments);
            RaiseSystemEvents(null, sourceNodeLog, eventLog, EventSeverity.Low, DateTime.UtcNow, null, false);
            if ((method.InputArguments != null && !mapNodeIdToInputArgs.ContainsKey(method.NodeId))
                || (method.OutputArguments != null && !mapNodeIdToOutputArgs.ContainsKey(method.NodeId)))
                return StatusCodes.BadNodeIdInvalid;

            if (mapNodeIdToInputArgs.Count > 0 && mapNodeIdToInputArgs.ContainsKey(method.NodeId) && inputArguments.Count < mapNodeIdToInputArgs[method.NodeId].Length)
                return StatusCodes.BadArgumentsMissing;

            IList<ICommunicationDriver> objDrivers = GetDrivers(method);

            if (objDrivers == null || objDrivers.Count == 0)
                return StatusCodes.BadNodeIdInvalid;
            string strInputValue = inputArguments[0].ToString();
            List<object> lstOutputArgs = new List<object>();
            if (inputArguments[1] is Variant[])
                foreach (var item in inputArguments[1] as Variant[])
                    lstOutputArgs.Add(item);
            uint uiLastStatus = objDrivers[0].OnReadValues(strInputValue, lstOutputArgs);
            // Output arguments are replaced by the driver's list only on Good; for any other
            // status they keep what they held before the call.
            if (uiLastStatus == (uint)ServiceResult.Good)
            {
                outputArguments.Clear();
                foreach (var item in lstOutputArgs)
                    outputArguments.Add(item);
            }
            return uiLastStatus;
        }

        /// <summary>
        /// Writes values through the first bound driver, unpacking the arguments the same way as
        /// OnReadValues. It returns the driver's status directly and leaves outputArguments
        /// untouched.
        /// </summary>
        public virtual ServiceResult OnWriteValues(ISystemContext context, MethodState method,
            IList<object> inputArguments, IList<object> outputArguments)
        {
            string sourceNodeLog = string.Format(Resources.SourceNodeLogWithUserName, method, GetUserName(context));
            string eventLog = string.Format(Resources.WriteValuesEventLog, inputArguments);
            RaiseSystemEvents(null, sourceNodeLog, eventLog, EventSeverity.Low, DateTime.UtcNow, null, false);
            if ((method.InputArguments != null && !mapNodeIdToInputArgs.ContainsKey(method.NodeId))
                || (method.OutputArguments != null && !mapNodeIdToOutputArgs.ContainsKey(method.NodeId)))
                return StatusCodes.BadNodeIdInvalid;

            if (mapNodeIdToInputArgs.Count > 0 && mapNodeIdToInputArgs.ContainsKey(method.NodeId) && inputArguments.Count < mapNodeIdToInputArgs[method.NodeId].Length)
                return StatusCodes.BadArgumentsMissing;

            IList<ICommunicationDriver> objDrivers = GetDrivers(method);

            if (objDrivers == null || objDrivers.Count == 0)
                return StatusCodes.BadNodeIdInvalid;
            List<object> lstOutputArgs = new List<object>();
            if (inputArguments[1] is Variant[])
                foreach (var item in inputArguments[1] as Variant[])
                    lstOutputArgs.Add(item);
            return objDrivers[0].OnWriteValues(inputArguments[0].ToString(), lstOutputArgs);
        }

        /// <summary>
        /// Refreshes the alarm states only when called through the alarm panel's own
        /// RuntimeAlarmSettingsUpdateMethod instance, compared by reference. Any other method, or
        /// no alarm panel, gives BadMethodInvalid.
        /// </summary>
        public virtual ServiceResult OnRuntimeAlarmSettingsUpdate(ISystemContext context, MethodState method,
            IList<object> inputArguments, IList<object> outputArguments)
        {
            string sourceNodeLog = string.Format(Resources.SourceNodeLogWithUserName, method, GetUserName(context));
            string eventLog = Resources.RedundancyCallSwitchOfActiveServer;
            RaiseSystemEvents(null, sourceNodeLog, eventLog, EventSeverity.Low, DateTime.UtcNow, null, false);
            if (alarmPanel == null || alarmPanel.RuntimeAlarmSettingsUpdateMethod != method)
                return StatusCodes.BadMethodInvalid;
            return RefreshAlarmStates();
        }

        /// <summary>
        /// Audited write. Inputs are positional: 0 is the target NodeId, 1 the new value as text, 2
        /// the reason, 3 the user name, 4 the password, and 5 the reactivation token when the user
        /// manager is enabled. The token exchange may answer GoodCallAgain with two outputs. Once
        /// it lets the write through, the value is converted, written through the variable's
        /// OnWriteValue, and the audit entry and access-stamp children are updated.
        /// </summary>
        public virtual ServiceResult OnWriteAuditValue(ISystemContext context, MethodState method,
            IList<object> inputArguments, IList<object> outputArguments)
        {
            string sourceNodeLog = string.Format(Resources.SourceNodeLogWithUserName, method, GetUserName(context));
            string eventLog = string.Format(Resources.MethodCallEventLog, inputArguments);
            RaiseSystemEvents(null, sourceNodeLog, eventLog, EventSeverity.Low, DateTime.UtcNow, null, false);
            if ((method.InputArguments != null && !mapNodeIdToInputArgs.ContainsKey(method.NodeId))
                || (method.OutputArguments != null && !mapNodeIdToOutputArgs.ContainsKey(method.NodeId)))
                return StatusCodes.BadNodeIdInvalid;

            if (mapNodeIdToInputArgs.Count > 0 && mapNodeIdToInputArgs.ContainsKey(method.NodeId) && inputArguments.Count < mapNodeIdToInputArgs[method.NodeId].Length)
                return StatusCodes.BadArgumentsMissing;

            int iIndexInputArg = 0;
            foreach (object item in inputArguments)
            {
                if (TypeInfo.GetDataTypeId(item) != mapNodeIdToInputArgs[method.NodeId][iIndexInputArg].DataType ||
                    TypeInfo.GetValueRank(item) != mapNodeIdToInputArgs[method.NodeId][iIndexInputArg].ValueRank)
                    return StatusCodes.BadTypeMismatch;
                ++iIndexInputArg;
            }

            // The arguments are copied into an array so the steps below can index them by
            // position.
            object[] inputs = new object[inputArguments.Count];
            for (int i = 0; i < inputArguments.Count; i++)
                inputs[i] = inputArguments[i];
            NodeId nid = inputs[0] as NodeId;
            // The NodeId must map to a node state, and that node state must have access settings;
            // otherwise the result is BadNodeIdUnknown.
            if (!mapNodeIdToNodeState.ContainsKey(nid) || !mapNodeStateToAccessSettings.ContainsKey(mapNodeIdToNodeState[nid]))
                return StatusCodes.BadNodeIdUnknown;
            BaseVariableState variableState = mapNodeIdToNodeState[nid] as BaseVariableState;
            AccessSettings accessSet = mapNodeStateToAccessSettings[variableState];
            if (variableState == null)
                return StatusCodes.BadNodeIdRejected;
            // Audit writes are accepted only when both audit trace and comment-on-audit are
            // enabled; if either is off, the result is BadNodeIdRejected.
            if (!accessSet.IsAuditTraceEnabled)
                return StatusCodes.BadNodeIdRejected;
            if (!accessSet.IsCommentRequiredOnAudit)
                return StatusCodes.BadNodeIdRejected;
            // a comment must be provided
            string strReason = inputs[2].ToString();
            if (string.IsNullOrWhiteSpace(strReason))
                return StatusCodes.BadInvalidArgument;
            string strUserName = inputs[3].ToString();
            string strPassword = inputs[4].ToString();
            // The outputs are cleared first, so a GoodCallAgain reply carries only the two values
            // added below.
            outputArguments.Clear();

            if (server.IsUserManagerEnabled())
            {
                string strReactivationToken = inputs[5].ToString();
                UserToken userToken = UserToken.FromString(strReactivationToken);
                if (userToken == null)
                    return StatusCodes.BadInvalidArgument;
                // A new token (StateId 0) with an empty user name is moved straight to
                // InitialState, so it skips the password step in the branches below.
                if (string.IsNullOrEmpty(strUserName) && userToken.StateId == 0)
                    userToken.StateId = TokenState.InitialState;
                server.AuthenticateUser(strUserName, strPassword);
                // The token's stored credentials are overwritten except in PasswordState. As a
                // result, a follow-up call in that state is compared against the user name and
                // password from the earlier round.
                if (userToken.StateId != TokenState.PasswordState)
                {
                    userToken.UserName = strUserName;
                    userToken.Password = strPassword;
                }
                int userAccessMask = 0;
                int userAccessLevel = 0;

                // Access rights are loaded only when a minimum level is configured, and a failed
                // load rejects the identity. When no minimum is set, userAccessLevel stays 0.
                if (accessSet.MinAccessLevelRequiredOnAudit > 0)
                    if (!server.TryLoadUserAccess(strUserName, ref userAccessMask, ref userAccessLevel))
                        return StatusCodes.BadIdentityTokenRejected;

                // State transitions work as follows. State 0 moves to PasswordState when a
                // password is required, to RequiredState when the level is too low, and otherwise
                // stays 0 and goes on to the write. InitialState, and PasswordState after matching
                // credentials, move to RequiredState or AcknowledgedState. RequiredState fails if
                // the level is still too low, else becomes acknowledged. Example: with minimum 3,
                // a user at level 2 gets RequiredState, and a retry with a level-3 user is
                // acknowledged.
                if (userToken.StateId == 0)
                {
                    if (accessSet.IsPasswordRequiredOnAudit)
                        userToken.StateId = TokenState.PasswordState;
                    else if (accessSet.MinAccessLevelRequiredOnAudit > 0 && accessSet.MinAccessLevelRequiredOnAudit > userAccessLevel)
                        userToken.StateId = TokenState.RequiredState;
                }
                else if (userToken.StateId == TokenState.InitialState)
                {
                    if (accessSet.MinAccessLevelRequiredOnAudit > 0 && accessSet.MinAccessLevelRequiredOnAudit > userAccessLevel)
                        userToken.StateId = TokenState.RequiredState;
                    else
                        userToken.StateId = TokenState.AcknowledgedState;
                }
                else if (userToken.StateId == TokenState.PasswordState)
                {
                    if (userToken.UserName != strUserName || userToken.Password != strPassword)
                        return StatusCodes.BadIdentityTokenRejected;
                    if (accessSet.MinAccessLevelRequiredOnAudit > 0 && accessSet.MinAccessLevelRequiredOnAudit > userAccessLevel)
                        userToken.StateId = TokenState.RequiredState;
                    else
                        userToken.StateId = TokenState.AcknowledgedState;
                }
                else if (userToken.StateId == TokenState.RequiredState)
                {
                    if (accessSet.MinAccessLevelRequiredOnAudit > userAccessLevel)
                        return StatusCodes.BadIdentityTokenRejected;
                    userToken.StateId = TokenState.AcknowledgedState;
                }

                // A password round replies with the stored user name and 0 under GoodCallAgain,
                // and nothing is written yet.
                if (userToken.StateId == TokenState.PasswordState)
                {
                    outputArguments.Add(userToken.UserName);
                    outputArguments.Add(0);
                    return StatusCodes.GoodCallAgain;
                }
                // An access-level round replies with an empty user name and the required minimum
                // level under GoodCallAgain, and nothing is written yet.
                if (userToken.StateId == TokenState.RequiredState)
                {
                    outputArguments.Add(string.Empty);
                    outputArguments.Add(accessSet.MinAccessLevelRequiredOnAudit);
                    return StatusCodes.GoodCallAgain;
                }
                // The token is removed once the exchange reaches a state that permits the write.
                UserToken.RemoveByString(strReactivationToken);
            }

            // A variable without a write handler ends the call with BadNoEntryExists; by this
            // point the token may already have been removed.
            if (variableState.OnWriteValue != null)
            {
                string strInputValue = inputs[1].ToString();
                uint uiNumberOfElements = 0;
                // For arrays the element count comes from the first dimension; scalars, and arrays
                // without dimensions, pass 0.
                if (variableState.ValueRank != ValueRanks.Scalar && variableState.ArrayDimensions != null)
                {
                    uiNumberOfElements = variableState.ArrayDimensions[0];
                }
                // The invariant culture makes parsing independent of the server locale; for
                // example, "1.5" always uses a dot as the decimal separator.
                NumberFormatInfo nInfo = CultureInfo.InvariantCulture.NumberFormat;
                object objNewValue = ConvertValue(strInputValue, TypeInfo.GetBuiltInType(variableState.DataType), uiNumberOfElements, nInfo, false);
                StatusCode tagState = variableState.StatusCode;
                DateTime tagTimeStamp = variableState.Timestamp;

                // The handler may adjust the value, status and timestamp through its ref
                // parameters; these are stored on the variable only when the result is not bad.
                ServiceResult sr = variableState.OnWriteValue(context, variableState, NumericRange.Empty, null, ref objNewValue,
                    ref tagState, ref tagTimeStamp);
                if (ServiceResult.IsBad(sr))
                    return sr;
                variableState.Value = objNewValue;
                variableState.StatusCode = tagState;
                variableState.Timestamp = tagTimeStamp;
                string strUser = null;
                // The user recorded for the audit is the electronic signature when one is
                // available. Otherwise it falls back to the typed user name, then to the session
                // identity's display name.
                if (server.IsUserManagerEnabled() && !string.IsNullOrEmpty(strUserName))
                {
                    strUser = server.GetUserElectronicSignature(strUserName);
                }
                if (string.IsNullOrEmpty(strUser))
                {
                    if (!string.IsNullOrEmpty(strUserName))
                        strUser = strUserName;
                    else if (context.UserIdentity != null)
                        strUser = context.UserIdentity.DisplayName;
                }
                // An existing audit entry for this node takes the reason and user of this write.
                if (auditEntries.ContainsKey(variableState.NodeId))
                {
                    UFUAHistorianLogEntity objEntity = auditEntries[variableState.NodeId];
                    objEntity.Reason = strReason;
                    objEntity.User = strUser;
                }
                // Access-stamp children are flagged only when the reason or user differs from the
                // last recorded one. A repeat write by the same user with the same comment does
                // not flag them.
                if (accessSet.LastCommentOnAudit != strReason || accessSet.LastUserNameOnAudit != strUser)
                {
                    accessSet.LastUserNameOnAudit = strUser;
                    accessSet.LastCommentOnAudit = strReason;
                    List<BaseInstanceState> lstChildren = new List<BaseInstanceState>();
                    variableState.GetChildren(SystemContext, lstChildren);
                    lstChildren.AsParallel().Where(p => p.BrowseName == UADAServerInfo.ACCESSSTAMPBROWSENAME).ToList().ForEach(
                        p => p.UpdateChangeMasks(NodeStateChangeMasks.Value));
                }
                // Passing true also clears the children's change masks, which publishes the
                // pending changes, including the access-stamp updates.
                variableState.ClearChangeMasks(context, true);
                return sr;
            }
            return StatusCodes.BadNoEntryExists;
        }

        /// <summary>
        /// Resets a logged tag's statistics. An unknown tag NodeId in input 0 gives
        /// BadNodeIdUnknown, and a tag with statistics disabled gives BadNodeIdInvalid. Otherwise
        /// the statistics are reset and the entity is handed to the tag logger when one exists.
        /// </summary>
        public virtual ServiceResult OnResetStatistics(ISystemContext context, MethodState method,
            IList<object> inputArguments, IList<object> outputArguments)
        {
            string sourceNodeLog = string.Format(Resources.SourceNodeLogWithUserName, method, GetUserName(context));
            string eventLog = string.Format(Resources.MethodCallEventLog, inputArguments);
            RaiseSystemEvents(null, sourceNodeLog, eventLog, EventSeverity.Low, DateTime.UtcNow, null, false);
            if ((method.InputArguments != null && !mapNodeIdToInputArgs.ContainsKey(method.NodeId))
                || (method.OutputArguments != null && !mapNodeIdToOutputArgs.ContainsKey(method.NodeId)))
                return StatusCodes.BadNodeIdInvalid;

            if (mapNodeIdToInputArgs.Count > 0 && mapNodeIdToInputArgs.ContainsKey(method.NodeId) && inputArguments.Count < mapNodeIdToInputArgs[method.NodeId].Length)
                return StatusCodes.BadArgumentsMissing;

            int iIndexInputArg = 0;
            foreach (object item in inputArguments)
            {
                if (TypeInfo.GetDataTypeId(item) != mapNodeIdToInputArgs[method.NodeId][iIndexInputArg].DataType ||
                    TypeInfo.GetValueRank(item) != mapNodeIdToInputArgs[method.NodeId][iIndexInputArg].ValueRank)
                    return StatusCodes.BadTypeMismatch;
                ++iIndexInputArg;
            }

            object[] inputs = new object[inputArguments.Count];
            for (int i = 0; i < inputArguments.Count; i++)
                inputs[i] = inputArguments[i];
            NodeId nid = inputs[0] as NodeId;

            if (!tagLogEntities.ContainsKey(nid))
                return StatusCodes.BadNodeIdUnknown;
            UFUATagLogEntity objEntity = tagLogEntities[nid];
            if (!objEntity.enableStatistics)
                return StatusCodes.BadNodeIdInvalid;
            objEntity.ResetStatistics();
            if (tagLogger != null)
                tagLogger.AddLogEntity(objEntity);
            return StatusCodes.Good;
        }

        /// <summary>
        /// Attaches a server driver to a node by driver name and ignores names that are not in
        /// server.CommDrivers. The node's list is created on the first bind, and duplicates are
        /// skipped, so each driver appears at most once per node.
        /// </summary>
        private void BindDriver(
            NodeState node,
            string strDriverName)
        {
            if (!server.CommDrivers.ContainsKey(strDriverName))
                return;
            ICommunicationDriver objDriver = server.CommDrivers[strDriverName];
            if (!driversByNodeState.ContainsKey(node))
                driversByNodeState.Add(node, new List<ICommunicationDriver>());
            if (driversByNodeState[node].Contains(objDriver))
                return;
            driversByNodeState[node].Add(objDriver);
        }

        /// <summary>
        /// Returns the node's own driver list when it has one. Otherwise it walks up the Parent
        /// chain of instance nodes to the nearest bound ancestor, and returns null when there is
        /// none. For example, a method under an object bound to driver A resolves to [A]. The
        /// stored list itself is returned, not a copy.
        /// </summary>
        private IList<ICommunicationDriver> GetDrivers(NodeState node)
        {
            if (driversByNodeState.ContainsKey(node))
                return driversByNodeState[node];
            if (node is BaseInstanceState)
            {
                BaseInstanceState objBaseState = node as BaseInstanceState;
                if (objBaseState.Parent != null)
                    return GetDrivers(objBaseState.Parent);
            }
            return null;
        }
    }
}
