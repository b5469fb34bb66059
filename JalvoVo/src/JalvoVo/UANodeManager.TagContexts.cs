/*
 * Holds small per-variable context objects for OPC UA nodes bound through a TagVariableScope,
 * whose methods serve as read callbacks or setup steps. The read callbacks fill the outgoing value
 * from state captured in the context. ReadTotalTimeOn first checks access through the scope's
 * manager. ApplyHistorianSettings either registers the variable with the manager's historian or,
 * once shutdown has been requested, detaches the historian state-change handler instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Opc.Ua;
using Opc.Ua.Server;
using DorsaNex;

namespace JalvoVo
{
    public partial class UANodeManager : CustomNodeManager2
    {
        private sealed partial class TagLoggerStatisticsNodes
        {
            internal ServiceResult ReadTotalTimeOn(ISystemContext context, NodeState node, NumericRange indexRange, QualifiedName dataEncoding, ref object value, ref StatusCode statusCode, ref DateTime timestamp)
            {
                // On denial the value is left unchanged and BadUserAccessDenied is returned to the
                // client.
                if (!Binding.manager.IsReadable(context, Binding.variable))
                {
                    return new ServiceResult(StatusCodes.BadUserAccessDenied);
                }

                // The null format selects the type's default format, and InvariantCulture keeps
                // the text the same whatever the server's locale.
                value = LogEntry.TotalTimeOn.ToString(null, CultureInfo.InvariantCulture);

                return Opc.Ua.ServiceResult.Good;
            }
        }

        private sealed class CommentRequiredContext
        {
            public bool WasWritable;
            public TagVariableScope Binding;

            internal ServiceResult ReadCommentRequired(ISystemContext context, NodeState node, NumericRange indexRange, QualifiedName dataEncoding, ref object value, ref StatusCode statusCode, ref DateTime timestamp)
            {
                // Both must hold: when WasWritable is false the node always reports false,
                // whatever the access settings say.
                value = WasWritable && Binding.accessSettings.IsCommentRequiredOnAudit;

                return Opc.Ua.ServiceResult.Good;
            }
        }

        private sealed class HistorianSettingsContext
        {
            public List<UFUAModel.UFUAHistorianSettings> Settings;
            public TagVariableScope Binding;

            /// <summary>
            /// Settings must hold at least one entry, because only the first is used and an empty
            /// list makes the indexing throw.
            /// </summary>
            internal void ApplyHistorianSettings()
            {
                if (!Binding.manager.isShutdownRequested)
                {
                    Binding.manager.RegisterHistorianNode(ModelUtils.ConstructNameForComponent(Binding.variable), Binding.variable.NodeId.ToString(), Binding.variable, Settings[0], Binding.creatingType);
                    return;
                }

                // Once shutdown is requested, registration is skipped and the variable's later
                // state changes no longer reach the historian handler.
                Binding.variable.StateChanged -= Binding.manager.OnNodeStateChangedHistorian;
            }
        }

        internal sealed class AnalogItemContext
        {
            public AnalogItemState Item;
            public TagVariableScope Binding;
        }

        internal sealed partial class AlarmContext
        {
            public UFUAModel.DorsaNexThreshold Threshold;
            public UFUAModel.DorsaNexDefinition AlarmDefinition;
            public BaseInstanceState AlarmState;
            public NodeId ConditionId;
            public StringBuilder MessageBuilder;
            public List<UFUAModel.TagEntityReference> TagReferences;
            public SourceState Source;
            /// <summary>
            /// This is an AnalogItemContext, so the TagVariableScope is reached as Binding.Binding.
            /// </summary>
            public AnalogItemContext Binding;
            public Func<AlarmStatus, bool> StatusFilter;
        }
    }
}
