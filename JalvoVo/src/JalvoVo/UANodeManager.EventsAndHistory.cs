/*
 * Serves the server's event reporting and history access for nodes this manager owns.
 * RaiseSystemEvents and ReportAuditEvent can each write a row through the event logger and then,
 * only while the server runs, publish a SystemEventState or AuditEventState. The history read
 * handlers share one pattern: validate the node, check access, then either restore saved read
 * state from a continuation point or build fresh state. They then drain a buffered linked list up
 * to the request's limit and save the remainder as a new continuation point. The update and delete
 * handlers hand each value or time to historianLogger through the node's entry in
 * historianEntities. ApplyAggregateConfiguration fills an aggregate configuration from server
 * defaults or from per-node values in aggregateConfigStates.
 */
using System;
using System.Collections.Generic;
using Opc.Ua;
using Opc.Ua.Server;
using UFUAModel;
using UFInterfaces;
using AlriRex;
using DorsaNex;
using UFUAHistorianModel;
using Utilities.Logger;
using UFUAServerInfo;
using System.Linq;
using System.Diagnostics;
using System.Collections;

namespace JalvoVo
{
       public partial class UANodeManager : CustomNodeManager2
       {

         /// <summary>
         /// Writes the four aggregate settings into the passed configuration. Values come from
         /// server defaults when the caller asks for them or when aggregateConfigStates has no
         /// entry for the node; otherwise they come from that node's entry.
         /// </summary>
         private void ApplyAggregateConfiguration(ServerSystemContext context, UFUAHistorianLogEntity logEntity, AggregateConfiguration configuration)
         {
             AggregateConfiguration defaultConfiguration = default(AggregateConfiguration);

             // Both cases share one branch: an explicit request for defaults and a node with no
             // per-node aggregate state both fall back to what the server's AggregateManager
             // reports.
             if (configuration.UseServerCapabilitiesDefaults || !aggregateConfigStates.ContainsKey(logEntity.NodeId))
             {
                 defaultConfiguration = base.Server.AggregateManager.GetDefaultConfiguration(null);

                 configuration.UseSlopedExtrapolation = defaultConfiguration.UseSlopedExtrapolation;
                 configuration.TreatUncertainAsBad = defaultConfiguration.TreatUncertainAsBad;
                 configuration.PercentDataBad = defaultConfiguration.PercentDataBad;
                 configuration.PercentDataGood = defaultConfiguration.PercentDataGood;
             }
             else
             {
                 // Each per-node setting is read through .Value, so the stored entry holds wrapped
                 // values rather than plain fields.
                 configuration.PercentDataBad = aggregateConfigStates[logEntity.NodeId].PercentDataBad.Value;
                 configuration.PercentDataGood = aggregateConfigStates[logEntity.NodeId].PercentDataGood.Value;
                 configuration.TreatUncertainAsBad = aggregateConfigStates[logEntity.NodeId].TreatUncertainAsBad.Value;
                 configuration.UseSlopedExtrapolation = aggregateConfigStates[logEntity.NodeId].UseSlopedExtrapolation.Value;
             }

             // Clearing the flag after filling in the fields means the configuration now carries
             // explicit values rather than a request for defaults.
             configuration.UseServerCapabilitiesDefaults = false;
             // Stepped data forces UseSlopedExtrapolation off whatever its source. A node with
             // sloped extrapolation enabled in aggregateConfigStates still ends up false here if
             // its log entity is stepped.
             if (logEntity.Stepped)
             {
                 configuration.UseSlopedExtrapolation = false;
             }
         }

         protected virtual void RaiseSystemEvents(NodeId sourceNode,string sourceName,string EventName, EventSeverity severity, DateTime time, SystemEvent systeminfo =null,bool addtosystemlog=false)
         {
             // While events are suspended nothing happens at all: no log row is written and no
             // event is reported.
             if (eventsSuspended)
             {
                 return;
             }

             try
             {
                 // A null source is replaced by the Server object's id, so both the log row and
                 // the reported event always name some source node.
                 if (NodeId.IsNull(sourceNode))
                 {
                     sourceNode = ObjectIds.Server;
                 }

                 // The log write comes before the IsRunning check. When addtosystemlog is true, a
                 // row is stored even while the server is not running and no event is reported.
                 if (addtosystemlog)
                 {
                     // InitEventLogger runs on every logged call, and the null check after it lets
                     // the row be skipped silently when no logger is available.
                     this.InitEventLogger();

                     if (this.eventLogger != null)
                     {
                         UFUAEventLogEntity entry = new UFUAEventLogEntity
                         {
                             MaxAge = this.server.UFUAConfiguration.EventMaxAge,
                             EventConnection = this.server.UFUAConfiguration.EventDefaultConnection,
                             EventId = Guid.NewGuid()
                         };

                         // The row takes the caller's time rather than the current clock.
                         // Occurrence and sequence are fixed at 0 for every system event.
                         entry.EventDateTime = time;

                         entry.EventOccurence = 0;

                         entry.EventSequence = 0;

                         entry.SourceNode = sourceNode.ToString();

                         entry.SourceName = sourceName;

                         // The enum value is cast straight to ushort, so the stored severity is
                         // the numeric EventSeverity level.
                         entry.Severity = (ushort)severity;
                         entry.EventMessage = EventName;

                         // With no SystemEvent supplied, the type falls back to the standard
                         // SystemEventType and details, comment, state and user name become empty
                         // strings. With one supplied, all five are taken from it.
                         entry.EventType = systeminfo == null ? Opc.Ua.ObjectTypeIds.SystemEventType : systeminfo.evtype;

                         entry.EventDetails = systeminfo == null ? string.Empty : systeminfo.details;

                         entry.EventComment = systeminfo == null ? string.Empty : systeminfo.comment;

                         entry.EventState = systeminfo == null ? string.Empty : systeminfo.state;

                         entry.UserName = systeminfo == null ? string.Empty : systeminfo.username;
                         this.eventLogger.AddLogEntity(entry);
                     }
                 }

                 // Only in-process logging happens when the server is stopped. Publishing through
                 // ReportEvent is attempted only while it runs.
                 if (!base.Server.IsRunning)
                 {
                     return;
                 }
                 SystemEventState systemEventState = new SystemEventState(null);
                 // EventName serves as both the key and the text of the message, with an empty
                 // locale.
                 systemEventState.Initialize(base.SystemContext, null, severity, new Opc.Ua.LocalizedText(EventName, string.Empty, EventName));
                 systemEventState.SetChildValue(base.SystemContext, Opc.Ua.BrowseNames.SourceNode, sourceNode, false);
                 systemEventState.SetChildValue(base.SystemContext, Opc.Ua.BrowseNames.SourceName,sourceName, false);
                 // Time is set after Initialize so the event carries the caller's timestamp, the
                 // same one written to the log row.
                 systemEventState.Time.Value = time;
                 base.Server.ReportEvent(systemEventState);
             }
             catch (Exception exception)
             {
                 // Any exception from logging or reporting is written to the Windows event log and
                 // traced, then swallowed. Callers get no sign that the event was lost.
                 Logger.WriteToEventLog(Properties.Resources.LoggerSource,exception.ToString(),
                     EventLogEntryType.Error, LoggerDestination.WindowsEventLog);
                 Utils.Trace(exception, "RaiseAuditEvent");
             }
         }

         /// <summary>
         /// Reports an audit event.
         /// </summary>
         /// <param name="sourceNode">The source node.</param>
         /// <param name="sourceName">The source name.</param>
         /// <param name="EventName">Name of the event.</param>
         /// <param name="severity">The severity.</param>
         /// <param name="time">The time.</param>
         /// <param name="state">The status of the audited action.</param>
         /// <param name="addToAuditLog">Whether the event is also written to the event log.</param>
         private void ReportAuditEvent(NodeId sourceNode, string sourceName, string EventName, EventSeverity severity, DateTime time,bool state, bool addToAuditLog = false)
         {
             // Suspension takes priority over addToAuditLog. A suspended manager neither logs nor
             // reports audit events.
             if (eventsSuspended)
             {
                 return;
             }

             try
             {
                 // Same fallback as for system events: a null source becomes the Server object id.
                 if (NodeId.IsNull(sourceNode))
                 {
                     sourceNode = ObjectIds.Server;
                 }

                 if (addToAuditLog)
                 {
                     InitEventLogger();

                     if (eventLogger != null)
                     {
                         UFUAEventLogEntity entry = new UFUAEventLogEntity
                         {
                             MaxAge = server.UFUAConfiguration.EventMaxAge,
                             EventConnection = server.UFUAConfiguration.EventDefaultConnection,
                             EventId = Guid.NewGuid()
                         };

                         // Audit rows always use AuditEventType, empty details, comment, state and
                         // user name, and zero occurrence and sequence. Only source, time,
                         // severity and message vary with the call.
                         entry.EventOccurence = 0;
                         entry.EventSequence = 0;
                         entry.EventDateTime = time;
                         entry.EventType = Opc.Ua.ObjectTypeIds.AuditEventType;
                         entry.EventDetails = string.Empty;
                         entry.EventComment = string.Empty;
                         entry.SourceNode = sourceNode.ToString();
                         entry.SourceName = sourceName;
                         entry.EventState = string.Empty;
                         entry.UserName = string.Empty;
                         entry.Severity = (ushort)severity;
                         entry.EventMessage = EventName;
                         eventLogger.AddLogEntity(entry);
                     }
                 }
                 // As with system events, the log row is already written by this point, so a
                 // stopped server only loses the published event.
                 if (!base.Server.IsRunning)
                 {
                     return;
                 }
                 AuditEventState auditEventState = new AuditEventState(null);
                 // The audited action's outcome (state) and the time are both passed to
                 // Initialize, so no separate Time assignment is needed here.
                 auditEventState.Initialize(base.SystemContext, null,severity, new Opc.Ua.LocalizedText(EventName, string.Empty,EventName),state, time);
                 auditEventState.SetChildValue(base.SystemContext, Opc.Ua.BrowseNames.SourceNode, sourceNode, false);
                 auditEventState.SetChildValue(base.SystemContext, Opc.Ua.BrowseNames.SourceName,sourceName, false);
                 base.Server.ReportEvent(auditEventState);

             }
             catch (Exception exception)
             {
                 // Failures are logged and traced, then swallowed, so a failed audit report never
                 // interrupts the operation that triggered it.
                 Logger.WriteToEventLog(Properties.Resources.LoggerSource,exception.ToString(),
                     EventLogEntryType.Error, LoggerDestination.WindowsEventLog);
                 Utils.Trace(exception, "RaiseAuditEvent");
             }
         }

         /// <summary>
         /// Answers event history reads per node: each handled node gets a HistoryEvent with up to
         /// maxEventCount events, and a continuation point when events remain and the request has
         /// both times set.
         /// </summary>
         protected override void HistoryReadEvents(
                 ServerSystemContext context,
                 ReadEventDetails details,
                 TimestampsToReturn timestampsToReturn,
                 IList<HistoryReadValueId> nodesToRead,
                 IList<HistoryReadResult> results,
                 IList<ServiceResult> errors,
                 List<NodeHandle> nodesToProcess,
                 IDictionary<NodeId, NodeState> cache)
         {

             for (int ii = 0; ii < nodesToProcess.Count; ii++)
             {
                 NodeHandle nodeToProcess = nodesToProcess[ii];

                 // nodeToProcess.Index maps each handle back to its slot in the request, result
                 // and error lists, which are shared across all nodes in the call.
                 HistoryReadValueId nodeToRead = nodesToRead[nodeToProcess.Index];
                 HistoryReadResult result = results[nodeToProcess.Index];

                 HistoryEventReadState readState = null;

                 // A node that fails validation is skipped, and this method writes nothing to its
                 // error slot.
                 NodeState node = ValidateNode(context, nodeToProcess, cache);
                 if (node == null)
                 {
                     continue;
                 }

                 // check for valid handle.
                 if (!IsReadable(context, node))
                 {
                     errors[nodeToProcess.Index] = StatusCodes.BadUserAccessDenied;
                     continue;
                 }

                 // check if we are continuing a previous operation.
                 if (nodeToRead.ContinuationPoint != null)
                 {
                     // A continuation point that can no longer be restored yields
                     // BadContinuationPointInvalid for that node only. The loop goes on with the
                     // other nodes.
                     readState = RestoreHistoryContinuationPoint(context, nodeToRead.ContinuationPoint);

                     if (readState == null)
                     {
                         errors[nodeToProcess.Index] = StatusCodes.BadContinuationPointInvalid;
                         continue;
                     }
                 }
                 else
                 {
                     readState = BuildEventReadContext(context, details, nodeToProcess, nodeToRead);
                 }

                 HistoryEvent values = new HistoryEvent();

                 // A maxEventCount of 0 means no limit, so the loop stops only when pendingEvents
                 // is empty. For example, maxEventCount 3 with 5 pending events returns 3 and
                 // leaves 2.
                 while (readState.maxEventCount == 0 || values.Events.Count < readState.maxEventCount)
                 {
                     if (readState.pendingEvents.Count == 0)
                     {
                         break;
                     }

                     BaseEventState newvalue = null;

                     // Once the read state has overflowed, events are taken from the tail of the
                     // list instead of the head, so they come out in reverse list order.
                     if (readState.hasOverflowed)
                     {
                         newvalue = readState.pendingEvents.Last.Value;
                         readState.pendingEvents.RemoveLast();
                     }
                     else
                     {
                         newvalue = readState.pendingEvents.First.Value;
                         readState.pendingEvents.RemoveFirst();
                     }
                     // BuildEventFields turns each event into the field list for the response,
                     // using the read state built or restored for this node.
                     values.Events.Add(BuildEventFields(readState, newvalue));
                 }

                 // Good is set first and then replaced by GoodNoData once the buffer is drained. A
                 // read that returned every remaining event in this call therefore also reports
                 // GoodNoData.
                 errors[nodeToProcess.Index] = ServiceResult.Good;

                 if (readState.pendingEvents.Count > 0)
                 {
                     // A continuation point is saved only when both StartTime and EndTime are set.
                     // Otherwise, events left in the buffer get no continuation point in this
                     // response.
                     if ((details.StartTime != DateTime.MinValue) && (details.EndTime != DateTime.MinValue))
                     {
                         result.ContinuationPoint = SaveHistoryContinuationPoint(context, readState);
                     }
                 }
                 else
                 {
                     errors[nodeToProcess.Index] = StatusCodes.GoodNoData;
                 }

                 // The batch is always attached, even when it is empty, as it is when the buffer
                 // was already drained.
                 result.HistoryData = new ExtensionObject(values);
             }
         }

         /// <summary>
         /// Handles a request to read raw history.
         /// </summary>
         protected override void HistoryReadRawModified(
             ServerSystemContext context,
             ReadRawModifiedDetails details,
             TimestampsToReturn timestampsToReturn,
             IList<HistoryReadValueId> nodesToRead,
             IList<HistoryReadResult> results,
             IList<ServiceResult> errors,
             List<NodeHandle> nodesToProcess,
             IDictionary<NodeId, NodeState> cache)
         {
             // Raw reads follow the same flow as event reads, but each node's state is an
             // AggregateMonitorState holding DataValues.
             for (int ii = 0; ii < nodesToProcess.Count; ii++)
             {
                 NodeHandle nodeToProcess = nodesToProcess[ii];

                 HistoryReadValueId nodeToRead = nodesToRead[nodeToProcess.Index];
                 HistoryReadResult result = results[nodeToProcess.Index];
              

                 AggregateMonitorState readState = null;

                 NodeState node = ValidateNode(context, nodeToProcess, cache);
                 if (node == null)
                 {
                     continue;
                 }

                 // check for valid handle.
                 if (!IsReadable(context, node))
                 {
                     errors[nodeToProcess.Index] = StatusCodes.BadUserAccessDenied;
                     continue;
                 }


                 // A stored AggregateMonitorState is restored here. If it cannot be found, the
                 // node gets BadContinuationPointInvalid and the rest of the request continues.
                 if (nodeToRead.ContinuationPoint != null)
                 {
                      readState = RestoreContinuationPoint(context, nodeToRead.ContinuationPoint);

                     if (readState == null)
                     {
                         errors[nodeToProcess.Index] = StatusCodes.BadContinuationPointInvalid;
                         continue;
                     }

                 }
                 else
                 {
                     // ReadRawModified builds the full buffered list of values for the node and
                     // the maxValueCount limit for this call.
                     readState = ReadRawModified(context, details, nodeToProcess, nodeToRead);

                 }

                 HistoryData values = new HistoryData();

                 // Values always leave from the head of the list, so stored order is kept across
                 // continuation calls. A maxValueCount of 0 drains everything in one response.
                 while (readState.maxValueCount == 0 || values.DataValues.Count < readState.maxValueCount)
                 {
                     if (readState.values.Count == 0)
                     {
                         break;
                     }
                    
                     DataValue value = readState.values.First.Value;
                     readState.values.RemoveFirst();
                     values.DataValues.Add(value);
                 }


                 // As with events, a read that empties the buffer reports GoodNoData even if it
                 // returned values in this call.
                 errors[nodeToProcess.Index] = ServiceResult.Good;

                 if (readState.values.Count > 0)
                 {
                     // The continuation point needs both times to be set. With either one left at
                     // MinValue, values still in the buffer are not offered for a follow-up read.
                     if ((details.StartTime != DateTime.MinValue) && (details.EndTime != DateTime.MinValue))
                     {
                         result.ContinuationPoint = CreateContinuationPoint(
                             context,
                             readState);
                     }
                 }
                 else
                 {
                     errors[nodeToProcess.Index] = StatusCodes.GoodNoData;
                 }

                 // The response carries the drained batch as HistoryData inside an
                 // ExtensionObject.
                 result.HistoryData = new ExtensionObject(values);
             }
         }

         /// <summary>
         /// Handles a request to read processed history.
         /// </summary>
         protected override void HistoryReadProcessed(
             ServerSystemContext context,
             ReadProcessedDetails details,
             TimestampsToReturn timestampsToReturn,
             IList<HistoryReadValueId> nodesToRead,
             IList<HistoryReadResult> results,
             IList<ServiceResult> errors,
             List<NodeHandle> nodesToProcess,
             IDictionary<NodeId, NodeState> cache)
         {
             // Processed reads follow the raw read flow, with an aggregate check on fresh reads
             // and no time condition on continuation.
             for (int ii = 0; ii < nodesToProcess.Count; ii++)
             {
                 NodeHandle nodeToProcess = nodesToProcess[ii];

                 HistoryReadValueId nodeToRead = nodesToRead[nodeToProcess.Index];
                 HistoryReadResult result = results[nodeToProcess.Index];
            

                 AggregateMonitorState readState = null;

                 NodeState node = ValidateNode(context, nodeToProcess, cache);
                 if (node == null)
                 {
                     continue;
                 }

                 // check for valid handle.
                 if (!IsReadable(context, node))
                 {
                     errors[nodeToProcess.Index] = StatusCodes.BadUserAccessDenied;
                     continue;
                 }

                 // check if we are continuing a previous operation.
                 if (nodeToRead.ContinuationPoint != null)
                 {
                     // Continued processed reads skip the aggregate check, because the restored
                     // state was built after that check passed on the first call.
                     readState = RestoreContinuationPoint(context, nodeToRead.ContinuationPoint);

                     if (readState == null)
                     {
                         errors[nodeToProcess.Index] = StatusCodes.BadContinuationPointInvalid;
                         continue;
                     }
                 }
                 else
                 {


                     // check for supported aggregate.
                     if (details.AggregateType.Count <= nodeToProcess.Index ||
                         !Server.AggregateManager.IsSupported(details.AggregateType[nodeToProcess.Index]))
                     {
                         // AggregateType is indexed by the node's request index. A list too short
                         // to cover that index is treated the same as an aggregate the server does
                         // not support.
                         errors[nodeToProcess.Index] = StatusCodes.BadAggregateNotSupported;
                         continue;
                     }
                     // ReadProcessed computes the aggregate for this node using the aggregate id
                     // chosen for the node's index.
                     readState = ReadProcessed(context, details, nodeToProcess, nodeToRead, details.AggregateType[nodeToProcess.Index]);
                 }

                 HistoryData values = new HistoryData();

                 while (readState.maxValueCount == 0 || values.DataValues.Count < readState.maxValueCount)
                 {
                     if (readState.values.Count == 0)
                     {
                         break;
                     }

                     DataValue value = readState.values.First.Value;
                     readState.values.RemoveFirst();
                     values.DataValues.Add(value);
                 }

                 errors[nodeToProcess.Index] = ServiceResult.Good;

                 if (readState.values.Count > 0)
                 {
                     // Unlike raw reads, a continuation point is created whenever values remain,
                     // whatever StartTime and EndTime hold.
                     result.ContinuationPoint = CreateContinuationPoint(
                         context,
                         readState);
                 }
                 else
                 {
                     // An emptied buffer reports GoodNoData, matching the raw and event handlers.
                     errors[nodeToProcess.Index] = StatusCodes.GoodNoData;
                 }

                 result.HistoryData = new ExtensionObject(values);
             }
         }


         /// <summary>
         /// Handles a request to update history.
         /// </summary>
         protected override void HistoryUpdateData(
             ServerSystemContext context,
             IList<UpdateDataDetails> nodesToUpdate,
             IList<HistoryUpdateResult> results,
             IList<ServiceResult> errors,
             List<NodeHandle> nodesToProcess,
             IDictionary<NodeId, NodeState> cache)
         {
             // Writes history values node by node through historianLogger. Each node gets one
             // operation result per update value, in request order.
             for (int ii = 0; ii < nodesToProcess.Count; ii++)
             {
                 NodeHandle nodeToProcess = nodesToProcess[ii];

                 UpdateDataDetails nodeToUpdate = nodesToUpdate[nodeToProcess.Index];
                 HistoryUpdateResult result = results[nodeToProcess.Index];

                 NodeState node = ValidateNode(context, nodeToProcess, cache);
                 if (node == null)
                 {
                     continue;
                 }

                 // check for valid handle.
                 if (!IsWritable(context, node))
                 {
                     // Update and delete need write access rather than read access. A denied node
                     // gets BadUserAccessDenied and no operation results.
                     errors[nodeToProcess.Index] = StatusCodes.BadUserAccessDenied;
                     continue;
                 }
                 // Only nodes registered in historianEntities are updated. Other nodes get no operation
                 // results, and their error slot is left unchanged.
                 if (this.historianEntities.ContainsKey(node.NodeId))
                 {

                     // The same log entity object from historianEntities is reused and changed for
                     // each value, so after the loop it holds the last value and user.
                     var logEntity = historianEntities[node.NodeId];

                     for (int jj = 0; jj < nodeToUpdate.UpdateValues.Count; jj++)
                     {

                         // The entity's value is overwritten before each UpdateHistory call, so
                         // each call sends exactly one value from the request.
                         logEntity.value = nodeToUpdate.UpdateValues[jj];

                         // The user name is taken from the session context and stored on the
                         // entity, so every write carries the requesting user.
                         logEntity.User = GetUserName(context);

                         // PerformInsertReplace is passed through unchanged, so UpdateHistory
                         // decides how insert, replace or update applies. The result it returns is
                         // kept as that value's operation result.
                         var updateinfo = historianLogger.UpdateHistory(logEntity, nodeToUpdate.PerformInsertReplace);
                         result.OperationResults.Add(updateinfo);

                     }
                     // set the results.
                     errors[nodeToProcess.Index] = ServiceResult.Good;
                 }
             }
         }


         /// <summary>
         /// Handles a request to delete history.
         /// </summary>
         protected override void HistoryDeleteAtTime(
             ServerSystemContext context,
             IList<DeleteAtTimeDetails> nodesToUpdate,
             IList<HistoryUpdateResult> results,
             IList<ServiceResult> errors,
             List<NodeHandle> nodesToProcess,
             IDictionary<NodeId, NodeState> cache)
         {
             // Deletes history at given times for registered nodes, with one DeleteHistory call
             // and one operation result per requested time.
             for (int ii = 0; ii < nodesToProcess.Count; ii++)
             {
                 NodeHandle nodeToProcess = nodesToProcess[ii];

                 DeleteAtTimeDetails nodeToUpdate = nodesToUpdate[nodeToProcess.Index];
                 HistoryUpdateResult result = results[nodeToProcess.Index];
           
                 NodeState node = ValidateNode(context, nodeToProcess, cache);
                 if (node == null)
                 {
                     continue;
                 }

                 // check for valid handle.
                 if (!IsWritable(context, node))
                 {
                     errors[nodeToProcess.Index] = StatusCodes.BadUserAccessDenied;
                     continue;
                 }

      

                 // As with updates, a node missing from historianEntities gets no results, and its
                 // error slot is not written here.
                 if (this.historianEntities.ContainsKey(node.NodeId))
                 {

                     var logEntity = historianEntities[node.NodeId];

                     // Each entry in ReqTimes is deleted separately, so the number of operation
                     // results equals the number of requested times. An empty list leaves the
                     // results empty with a Good status.
                     for (int jj = 0; jj < nodeToUpdate.ReqTimes.Count; jj++)
                     {
                         // The user is set before each delete so the historian gets the requesting
                         // user on every call.
                         logEntity.User = GetUserName(context);
                         var updateinfo = historianLogger.DeleteHistory(logEntity, nodeToUpdate.ReqTimes[jj]);
                         result.OperationResults.Add(updateinfo);
                     }

                     // Good covers the node as a whole. The outcome of each delete lies only in
                     // the matching entry of OperationResults.
                     errors[nodeToProcess.Index] = ServiceResult.Good;
                 }

             }
         }
     }
}
