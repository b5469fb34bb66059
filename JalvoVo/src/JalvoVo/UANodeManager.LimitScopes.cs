/*
 * Writes alarm limit values taken from OPC UA data values into an alarm's settings. For enabled
 * alarms, it then passes the keys of every alarmStatuses entry holding those settings to
 * RemoveNodes. Four near-identical scope classes each own one slot of the Limits and LimitsQuality
 * arrays, slots 0 to 3. Small holder classes capture a name or a flag so their single method can
 * act as a predicate or callback. These match folders, tags and unowned tag prototypes by name, or
 * switch historian logging for a node.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Opc.Ua;

using DorsaNex;

namespace JalvoVo
{

    /// <summary>
    /// A node manager for a server that exposes several variables.
    /// </summary>
    public partial class UANodeManager : Opc.Ua.Server.CustomNodeManager2
    {
        private sealed partial class DataValueContext
        {
            internal void UpdateLimits(DorsaNex.AlarmStatus settings)
            {
                if (UANodeManager.IsNumericOrBooleanValue(Value))
                    settings.Limits[0] = Convert.ToDouble((Value.Value));
                // The quality is stored even when the limit is not, so a non-numeric reading still
                // updates the slot's status code.
                settings.LimitsQuality[0] = Value.StatusCode.Code;

                // Nodes are refreshed only for enabled alarms. Otherwise only the stored limit
                // and quality change.
                if ((settings.state & AlarmState.Enabled) == 0) return;

                // Collects the key of every entry whose value collection holds this exact settings
                // object. ToList finishes the query before RemoveNodes runs, and the list is empty
                // when no entry refers to the settings.
                var monitored = NodeManager.alarmStatuses.Where(c => c.Value.Contains(settings)).Select(c => c.Key).ToList();

                NodeManager.RemoveNodes(monitored);
            }
        }

        private sealed class HighLimitScope
        {
            public UANodeManager NodeManager;
            public Opc.Ua.DataValue Value;

            /// <summary>
            /// Same steps as UpdateLimits, applied to slot 1 of Limits and LimitsQuality.
            /// </summary>
            internal void UpdateLimitsForNodes(DorsaNex.AlarmStatus settings)
            {
                if (UANodeManager.IsNumericOrBooleanValue(Value))
                    settings.Limits[1] = Convert.ToDouble((Value.Value));
                settings.LimitsQuality[1] = Value.StatusCode.Code;

                if ((settings.state & AlarmState.Enabled) == 0) return;

                var monitored = NodeManager.alarmStatuses.Where(c => c.Value.Contains(settings)).Select(c => c.Key).ToList();

                NodeManager.RemoveNodes(monitored);
            }
        }

        private sealed class LimitsApplier
        {
            public UANodeManager NodeManager;
            public Opc.Ua.DataValue Value;

            /// <summary>
            /// Same steps as UpdateLimits, applied to slot 2.
            /// </summary>
            internal void SetLimitsForNodes(DorsaNex.AlarmStatus settings)
            {
                if (UANodeManager.IsNumericOrBooleanValue(Value))
                    settings.Limits[2] = Convert.ToDouble((Value.Value));
                settings.LimitsQuality[2] = Value.StatusCode.Code;

                if ((settings.state & AlarmState.Enabled) == 0) return;

                var monitored = NodeManager.alarmStatuses.Where(c => c.Value.Contains(settings)).Select(c => c.Key).ToList();

                NodeManager.RemoveNodes(monitored);
            }
        }

        private sealed class LimitsBuilder
        {
            public UANodeManager NodeManager;
            public Opc.Ua.DataValue Value;

            /// <summary>
            /// Same steps as UpdateLimits, applied to slot 3.
            /// </summary>
            internal void BuildLimits(DorsaNex.AlarmStatus settings)
            {
                if (UANodeManager.IsNumericOrBooleanValue(Value))
                    settings.Limits[3] = Convert.ToDouble((Value.Value));
                settings.LimitsQuality[3] = Value.StatusCode.Code;

                if ((settings.state & AlarmState.Enabled) == 0) return;

                var monitored = NodeManager.alarmStatuses.Where(c => c.Value.Contains(settings)).Select(c => c.Key).ToList();

                NodeManager.RemoveNodes(monitored);
            }
        }

        private sealed class NodeChangeNotifier
        {
            public UANodeManager NodeManager;
            public bool enabled;

            /// <summary>
            /// Suspends history logging for nodeId when enabled is false and resumes it
            /// otherwise. The flag itself is not changed here.
            /// </summary>
            internal void ApplyLoggingState(string nodeId)
            {
                if (!enabled)
                    NodeManager.historianLogger.Suspend(nodeId);
                else
                    NodeManager.historianLogger.Resume(nodeId);
            }
        }

        private sealed class PrototypeFilterContext
        {
            public UANodeManager NodeManager;
            public string tagName;

            internal bool MatchesTagPrototype(UFUAModel.UFUATagPrototype p)
            {
                // Both conditions must hold, so a prototype with the right name but an owner is
                // rejected. The name test is an exact, case-sensitive string comparison.
                return p.Name == tagName && p.UFUATagOwner == null;
            }
        }

        private sealed class FolderNameMatcher
        {
            public string folderName;

            internal bool MatchesFolderName(UFUAModel.UFUAFolder c)
            {
                // Exact, case-sensitive comparison; a null folderName matches only a folder whose
                // Name is also null.
                return c.Name == folderName;
            }
        }

        private sealed class TagNameMatcher
        {
            public string tagName;

            internal bool MatchesTagName(UFUAModel.UFUATag c)
            {
                // Same exact, case-sensitive comparison as the folder matcher, applied to tag
                // names.
                return c.Name == tagName;
            }
        }

        private sealed partial class PrototypeCopyState
        {
            public List<UFUAModel.UFUATag> Tags;
            public UFUAModel.Helpers.AssociationHelper AssociationHelper;
            public XpoHelpers.CloneIXPSimpleObjectHelper CloneHelper;
            public UANodeManager.PrototypeFilterContext NodeManager;
        }
    }
}
