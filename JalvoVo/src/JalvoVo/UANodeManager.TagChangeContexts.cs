/*
 * Applies incoming data values to address-space nodes and defines small holder types whose single
 * method serves as a predicate or callback. ApplyValue copies status and timestamp onto a
 * variable, forwards the value to the node's other drivers, scales analog items, and finally
 * stores the value. Object nodes are passed to the manager for propagation instead. The matcher,
 * filter and batch classes each keep a field that their method compares a change record against,
 * so the method can be passed as a delegate. EventReporter and CallSiteCache invoke an event-log
 * member through a dynamic call site that is built once and reused.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DriverBaseInterfaces;
using AlriRex;
using Opc.Ua;
using Opc.Ua.Server;
using Microsoft.CSharp.RuntimeBinder;
using Licensing.Payloads;


namespace JalvoVo
{
    /// <summary>
    /// A node manager for a server that exposes several variables.
    /// Just like prototype class: CustomNodeManager2
    /// </summary>
    public partial class UANodeManager : CustomNodeManager2
    {
        private sealed partial class TagChangeContext
        {
            /// <summary>
            /// Writes one change onto Node. The steps run in order: status, timestamp, a null gate,
            /// forwarding to other drivers, analog scaling, a second null gate, and then the value.
            /// </summary>
            internal void ApplyValue(DataValue value)
            {
                // Object nodes pass the value to the manager with the changed node id. Any other
                // node type is left untouched.
                if (!(Node is BaseVariableState variable))
                {
                    if (Node is BaseObjectState passive)
                    {
                        NodeManager.PropagateValue(passive, ChangedArgs.NodeId, value);
                    }

                    return;
                }

                // Status is written before any null check, so a rejected null value still updates
                // the status code.
                variable.StatusCode = value.StatusCode;

                // A MinValue source timestamp means none was supplied, so the variable keeps its
                // previous timestamp.
                if (value.SourceTimestamp != DateTime.MinValue)
                {
                    variable.Timestamp = value.SourceTimestamp;
                }

                // Unless the change allows nulls, a null value stops here, before forwarding or
                // scaling.
                if (value.Value == null)
                {
                    if (!ChangedArgs.AllowNullValues)
                    {
                        return;
                    }
                }

                // When the change names its source driver and the node has more than one driver,
                // the value is written to every driver whose name differs, ignoring case. With one
                // driver or none, nothing is forwarded.
                if (!string.IsNullOrEmpty(ChangedArgs.driverName))
                {
                    IList<ICommunicationDriver> Drivers = NodeManager.GetDrivers(Node);
                    if (Drivers != null && Drivers.Count > 1)
                    {
                        foreach (ICommunicationDriver driver in Drivers)
                        {
                            if (driver.GetDriverName().ToLower() != ChangedArgs.driverName.ToLower())
                            {
                                // Each driver gets its own local passed by ref, so anything a
                                // driver writes back does not reach value.
                                object vUpdated = value.Value;
                                driver.OnWriteTag(new TagDefinition()
                                                {
                                                    NodeId = Node.NodeId
                                                }
                                                    , ref vUpdated);
                            }
                        }
                    }
                }

                // Scaling applies only to analog items with an instrument range and a numeric
                // built-in data type id.
                if (value.Value != null && variable is AnalogItemState analogItem
                    && analogItem.InstrumentRange != null && analogItem.InstrumentRange.Value != null)
                {
                    if (variable.DataType.IdType == IdType.Numeric)
                    {
                        // dim stays 0 for scalars. For arrays it takes the first dimension, so
                        // ArrayDimensions {10} gives 10.
                        uint dim = 0;

                        if (variable.ValueRank != ValueRanks.Scalar && variable.ArrayDimensions != null)
                        {
                            dim = variable.ArrayDimensions[0];
                        }

                        uint id = (uint)variable.DataType.Identifier;

                        // do not scale strings or booleans.
                        if (id != DataTypes.String && id != DataTypes.Boolean)
                        {
                            value.Value = ScaleValue(value.Value, id, dim, analogItem.EURange.Value, analogItem.InstrumentRange.Value, false);

                            // A null result from ScaleValue marks the variable BadOutOfRange. The
                            // check below then keeps the old value unless nulls are allowed.
                            if (value.Value == null)
                            {
                                variable.StatusCode = StatusCodes.BadOutOfRange;
                            }
                        }
                    }
                }

                if (value.Value == null)
                {
                    if (!ChangedArgs.AllowNullValues)
                    {
                        return;
                    }
                }

                // This is reached only with a non-null value or when the change allows nulls.
                variable.Value = value.Value;
            }
        }

        /// <summary>
        /// Holds the NodeId that MatchesNodeId compares each node against.
        /// </summary>
        private sealed class NodeIdMatcher
        {
            public NodeId NodeId;

            internal bool MatchesNodeId(BaseInstanceState node)
            {
                return node.NodeId == NodeId;
            }
        }

        /// <summary>
        /// Selects records from the same driver as the first item. Items must be non-empty when the
        /// method runs.
        /// </summary>
        private sealed class ItemMatcher
        {
            public List<EventQueueModels.ChangeRecord> Items;
            public Func<EventQueueModels.ChangeRecord, bool> MatchPredicate;

            internal bool MatchesFirstItem(EventQueueModels.ChangeRecord record)
            {
                return record.Driver == Items[0].Driver;
            }
        }

        /// <summary>
        /// Holds the driver that MatchesDriver compares each record's driver against.
        /// </summary>
        private sealed class DriverMatcher
        {
            public ICommunicationDriver Driver;

            internal bool MatchesDriver(EventQueueModels.ChangeRecord record)
            {
                return record.Driver == Driver;
            }
        }

        /// <summary>
        /// Collects tag definitions built from change records. MatchesFirstTag needs a non-empty
        /// Items and selects records for the same node as its first item.
        /// </summary>
        private sealed class ChangeBatch
        {
            public List<EventQueueModels.ChangeRecord> Items;
            public List<TagDefinition> Tags;
            public Func<EventQueueModels.ChangeRecord, bool> MatchPredicate;

            internal bool MatchesFirstTag(EventQueueModels.ChangeRecord record)
            {
                return record.NodeId == Items[0].NodeId;
            }

            internal void AddTagDefinition(EventQueueModels.ChangeRecord record)
            {
                // Only NodeId and SamplingInterval are carried into the tag definition.
                Tags.Add(new TagDefinition() { NodeId = record.NodeId, SamplingInterval = record.SamplingInterval });
            }

            internal void AddTagDefinitionIfNew(EventQueueModels.ChangeRecord record)
            {
                Tags.Add(new TagDefinition() { NodeId = record.NodeId, SamplingInterval = record.SamplingInterval });
            }
        }

        /// <summary>
        /// Holds the NodeId that MatchesReferenceNode compares each record against.
        /// </summary>
        private sealed class ChangeFilter
        {
            public NodeId NodeId;

            internal bool MatchesReferenceNode(EventQueueModels.ChangeRecord record)
            {
                return record.NodeId == NodeId;
            }
        }

        /// <summary>
        /// Sends an event-log entry for a node to Source, using the owning manager's server
        /// configuration.
        /// </summary>
        private sealed class EventReporter
        {
            public object Source;
            public UANodeManager Manager;

            internal void ReportEvent(NodeId nodeid)
            {
                // The call site is built on first use and kept in a static field shared by all
                // reporters. The member name comes from a resource string and is bound at run time
                // against Source.
                if (CallSiteCache.EventLogInvokeSite == null)
                {
                    CallSiteCache.EventLogInvokeSite = CallSite<Action<CallSite, object, UFUAEventLogEntity>>.Create(
                        Binder.InvokeMember(
                            CSharpBinderFlags.ResultDiscarded,
                            ResourceDecryptor.GetResourceString(22678),
                            null,
                            typeof(UANodeManager),
                            new CSharpArgumentInfo[]
                            {
                                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
                            }));
                }

                // The entry carries the configured default event connection and maximum age, plus
                // the node id as a string.
                CallSiteCache.EventLogInvokeSite.Target(CallSiteCache.EventLogInvokeSite, Source, new UFUAEventLogEntity()
                {
                    EventConnection = Manager.server.UFUAConfiguration.EventDefaultConnection,
                    MaxAge = Manager.server.UFUAConfiguration.EventMaxAge,
                    SourceNode = nodeid.ToString()
                });
            }
        }

        /// <summary>
        /// Caches dynamic call sites in static fields, so each is created once and reused by later
        /// calls.
        /// </summary>
        private static class CallSiteCache
        {
            public static CallSite<Action<CallSite, object, UFUAEventLogEntity>> EventLogInvokeSite;
            public static CallSite<Func<CallSite, UFUAEventLogger, object, DateTime, DateTime, int, object>> HistoryReadSite;
            public static CallSite<Func<CallSite, object, object>> UnwrapSite;
            public static CallSite<Func<CallSite, object, int, object>> IndexSite;
            public static CallSite<Func<CallSite, object, int>> ToIntSite;
            public static CallSite<Func<CallSite, object, object>> ToStringSite;
            public static CallSite<Func<CallSite, int, object, object>> ArithmeticSite;
            public static CallSite<Func<CallSite, bool, object, object>> ConditionalSite;
            public static CallSite<Func<CallSite, object, bool>> IsTruthySite;
            public static CallSite<Func<CallSite, object, int, object>> SubscriptSite;
            public static CallSite<Func<CallSite, object, object>> PropertyGetSite;
            public static CallSite<Func<CallSite, object, DateTime>> DateTimeConvertSite;
            public static CallSite<Func<CallSite, object, int, object>> ElementSite;
            public static CallSite<Func<CallSite, UANodeManager, ServerSystemContext, ushort, object, object>> NodeValueSite;
            public static CallSite<Func<CallSite, ContentFilter, FilterContext, object, object>> ContentFilterSite;
            public static CallSite<Func<CallSite, object, object>> ObjectSite;
            public static CallSite<Func<CallSite, object, bool>> BoolCheckSite;
            public static CallSite<Action<CallSite, LinkedList<BaseEventState>, object>> EventQueueSite;
        }

        /// <summary>
        /// Pairs a node id with a text.
        /// </summary>
        private struct AlarmEntry
        {
            public NodeId NodeId;
            public string Text;
        }
    }
}
