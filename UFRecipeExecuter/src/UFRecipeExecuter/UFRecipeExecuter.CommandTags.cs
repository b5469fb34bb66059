/*
 * Turns OPC UA command tag changes into recipe executions. DispatchTagChange maps a raised Load,
 * Save, Delete, Write or Read tag to a RecipeExecutionContext and passes it to
 * ProcessRecipeContext, which, for a Save, binds value monitors and starts the poll timer instead
 * of running at once. Otherwise ExecuteSafely runs Execute and releases resumeSignal for
 * synchronous callers. ExecuteCommand and HandleMonitoredItem queue steps through EnqueueCommand
 * that end in a ReadAndLoad execution. ResetCommandTag writes 0 back to the command tag.
 * GetRecipeIndex resolves the recipe name from the index and list tags.
 */
using App.Recipes;
using log4net;
using OPCUAViewModel;
using System;
using System.Linq;
using System.Threading;
using UFRecipeExecuter.Properties;
using UFRecipeExecutionContext;
using UFRecipeSettings.UFRecipeModel;
using ViewModelLib;

namespace UFRecipeExecuter
{
    public partial class UFRecipeExecuter : IDisposable
    {
        void ProcessRecipeContext(RecipeExecutionContext ctx)
        {
            int registeredCount = 0;

            // The poll timer is stopped for every context and started again below only when new
            // monitors were bound.
            StopPollTimer();

            if (ctx != null)
                if (ctx.CommandType == RecipeCommandType.Save)
                {
                    // Save first applies the current values to the entity. Then every data value
                    // with no value tag is cleared to null under the contextsById lock.
                    ApplyDataValues(RecipeDocument.RecipeEntity);

                    var datavalues = RecipeDocument.RecipeEntity.GetFlatDataValuesCollection().Where(de => de.TagDataValue == null).ToList();

                    if (datavalues.Count() > 0)
                    {
                        lock (contextsById)
                        {
                            datavalues.ToList().ForEach(d => { d.SetValue(null); });
                        }
                    }

                    // Each value tag reports its value once to ItemSubscriptionScope, which runs
                    // the command with them all.
                    ctx.Values = new System.Collections.Generic.Dictionary<Guid, Opc.Ua.Utilities.WrappedDataValue>();
                    var closure = new ExecutionClosure { Executer = this, Context = ctx };
                    lock (contextsById)
                    {
                        // RegisterMonitor skips node ids already bound, so only new bindings count.
                        int boundBefore = contextsById.Count;
                        foreach (UFDataValueEntity datavalue in RecipeDocument.RecipeEntity.GetFlatDataValuesCollection().Where(DataValueFilters.Instance.HasValidTagReference))
                            closure.RegisterMonitor(datavalue);
                        // Example: contextsById holds 3 entries before the loop and 5 after, so
                        // registeredCount is 2 and the command waits for those values.
                        registeredCount = contextsById.Count - boundBefore;
                    }
                }

            // A non-Save context, a null context or a Save with no new bindings leaves the count
            // at 0 and runs straight away.
            if (registeredCount > 0)
            {
                StartPollTimer();
                return;
            }

            ExecuteSafely(ctx);
        }

        /// <summary>
        /// Runs the command and only logs the exception message on failure. The finally block sets
        /// resumeSignal even when Execute throws, so a synchronous waiter is not left blocked.
        /// </summary>
        void ExecuteSafely(RecipeExecutionContext context)
        {
            try
            {
                Execute(RecipeDocument, DocumentManager.ComponentService.ExecutionMode.EquipmentExecute, context);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
            finally
            {
                if (context.IsSynchro)
                {
                    resumeSignal.Set();
                }
            }
        }


        /// <summary>
        /// Does nothing once disposed or when the tag is null or invalid. Otherwise it queues a
        /// step keyed by the tag's resolved node id, and failures to enqueue are only logged.
        /// </summary>
        void HandleMonitoredItem(MonitoredItemViewModel recipeIndexTag, RecipeExecutionContext ctx)
        {
            if (disposed)
                return;

            if (recipeIndexTag == null || !recipeIndexTag.IsValid)
                return;

            var nodeId = recipeIndexTag.monitoredItem.ResolvedNodeId;

            // The step reads the tag again when it runs, so Index is the tag value at that moment,
            // not at enqueue time.
            RecipeCommandStep step = new RecipeCommandStep(nodeId, () =>
            {
                if (recipeIndexTag != null)
                {
                    if (recipeIndexTag.IsValid)
                    {
                        MonitoredItemViewModel tagRecipeRequest = RecipeDocument.RecipeEntity.TagRecipeRead.MonitoredItemViewModel;

                        RecipeExecutionContext rctx = new RecipeExecutionContext
                        {
                            Index = recipeIndexTag.Value,
                            CommandType = RecipeCommandType.ReadAndLoad,
                            RecipeRead = tagRecipeRequest,
                            RecipeReadDataType = tagRecipeRequest == null ? string.Empty : tagRecipeRequest.DataType.BrowseName,
                            Timeout = ctx != null && ctx.Timeout > 0 ? ctx.Timeout : global::UFRecipeExecuter.Properties.Settings.Default.defaultTimeout
                        };

                        Execute(RecipeDocument, DocumentManager.ComponentService.ExecutionMode.EquipmentExecute, rctx);
                    }
                }

            });

            try
            {
                EnqueueCommand(step);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Runs a synchronous Load only when the index tag reference exists and is valid.
        /// </summary>
        void ProcessRecipeIndex()
        {
            OPCUAEntityReference tag = RecipeDocument.RecipeEntity.TagRecipeIndex;

            if (tag != null && tag.IsValid)
                ExecuteSyncCommand(tag.MonitoredItemViewModel);
        }

        /// <summary>
        /// Unlike ExecuteSafely, this calls Execute directly with no catch and without setting
        /// resumeSignal, using the defaultSyncTimeout setting.
        /// </summary>
        void ExecuteSyncCommand(MonitoredItemViewModel tag)
        {
            if (disposed || tag == null || !tag.IsValid)
                return;

            RecipeExecutionContext ctx = new RecipeExecutionContext
            {
                CommandType = RecipeCommandType.Load,
                Index = GetRecipeIndex(),
                Timeout = global::UFRecipeExecuter.Properties.Settings.Default.defaultSyncTimeout
            };

            Execute(RecipeDocument, DocumentManager.ComponentService.ExecutionMode.EquipmentExecute, ctx);
        }

        void DispatchTagChange(MonitoredItemViewModel tag)
        {
            RecipeExecutionContext ctx = null;

            if (disposed || tag == null || !tag.IsValid)
                return;

            double _double;
            bool _bool;

            // Only a raised command passes: "1" or "2.5" parse as a positive double and "True"
            // parses as true, while "0", "-1", "False" or text return. This is why the 0 written
            // by ResetCommandTag does not start a command.
            if (!(double.TryParse(tag.Value, out _double) && _double > 0) && !(bool.TryParse(tag.Value, out _bool) && _bool == true))
                return;

            ctx = new RecipeExecutionContext
            {
                Index = GetRecipeIndex(),
                Timeout = global::UFRecipeExecuter.Properties.Settings.Default.defaultSyncTimeout
            };

            // Tags are matched by view-model reference in the order Load, Save, Delete, Write,
            // Read. If none matches, CommandType keeps its default value.
            if (RecipeDocument.RecipeEntity.TagRecipeLoad != null && RecipeDocument.RecipeEntity.TagRecipeLoad.MonitoredItemViewModel == tag)
                ctx.CommandType = RecipeCommandType.Load;

            else if (RecipeDocument.RecipeEntity.TagRecipeSave != null && RecipeDocument.RecipeEntity.TagRecipeSave.MonitoredItemViewModel == tag)
                ctx.CommandType = RecipeCommandType.Save;

            else if (RecipeDocument.RecipeEntity.TagRecipeDelete != null && RecipeDocument.RecipeEntity.TagRecipeDelete.MonitoredItemViewModel == tag)
                ctx.CommandType = RecipeCommandType.Delete;

            else if (RecipeDocument.RecipeEntity.TagRecipeWrite != null && RecipeDocument.RecipeEntity.TagRecipeWrite.MonitoredItemViewModel == tag)
                ctx.CommandType = RecipeCommandType.Write;

            else if (RecipeDocument.RecipeEntity.TagRecipeRead != null && RecipeDocument.RecipeEntity.TagRecipeRead.MonitoredItemViewModel == tag)
                ctx.CommandType = RecipeCommandType.Read;

            ProcessRecipeContext(ctx);
        }

        /// <summary>
        /// Picks the tag for the context's command type and writes 0 to it. A failed write is only
        /// logged, and resumeSignal is still set for synchronous contexts.
        /// </summary>
        void ResetCommandTag(RecipeExecutionContext context)
        {
            MonitoredItemViewModel tag = null;

            if (RecipeDocument.RecipeEntity.TagRecipeRead != null && context.CommandType == RecipeCommandType.Read)
                tag = RecipeDocument.RecipeEntity.TagRecipeRead.MonitoredItemViewModel;
            else if (RecipeDocument.RecipeEntity.TagRecipeWrite != null && context.CommandType == RecipeCommandType.Write)
                tag = RecipeDocument.RecipeEntity.TagRecipeWrite.MonitoredItemViewModel;
            else if (RecipeDocument.RecipeEntity.TagRecipeLoad != null && context.CommandType == RecipeCommandType.Load)
                tag = RecipeDocument.RecipeEntity.TagRecipeLoad.MonitoredItemViewModel;
            else if (RecipeDocument.RecipeEntity.TagRecipeSave != null && context.CommandType == RecipeCommandType.Save)
                tag = RecipeDocument.RecipeEntity.TagRecipeSave.MonitoredItemViewModel;
            else if (RecipeDocument.RecipeEntity.TagRecipeDelete != null && context.CommandType == RecipeCommandType.Delete)
                tag = RecipeDocument.RecipeEntity.TagRecipeDelete.MonitoredItemViewModel;

            try
            {
                if (tag != null)
                {
                    if (tag.IsValid)
                        tag.WriteValue(0);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }

            if (context.IsSynchro)
            {
                resumeSignal.Set();
            }
        }

        /// <summary>
        /// Returns null when the index tag reference is missing or invalid.
        /// </summary>
        public string GetRecipeIndex()
        {
            if (RecipeDocument.RecipeEntity.TagRecipeIndex != null && RecipeDocument.RecipeEntity.TagRecipeIndex.IsValid)
                return FormatIndex(RecipeDocument.RecipeEntity.TagRecipeIndex.MonitoredItemViewModel);

            return null;
        }

        /// <summary>
        /// A string-typed tag gives its value as the recipe name. Any other type is read as a
        /// zero-based position in the '|'-separated recipe list tag.
        /// </summary>
        string FormatIndex(MonitoredItemViewModel tag)
        {

            if (tag == null)
                return null;

            if (tag.IsValid)
            {
                // The list is read for string-typed tags too, but only the other branch uses it.
                string value = GetRecipeListValue();

                if (tag.DataType != DataTypeManager.DetectDataType(typeof(System.String)))
                {
                    int number = 0;

                    if (String.IsNullOrEmpty(value))
                        return null;

                    if (int.TryParse(tag.Value, out number))
                    {
                        var splitValue = value.Split('|');

                        // Example: list "A|B|C" with tag value "1" gives "B". Values "3", "-1" or
                        // "1.5", or an empty or null list, give null.
                        if (number >= 0 && splitValue.Length > number)
                            return splitValue[number];
                    }
                }
                else
                    return tag.Value;
            }

            return null;
        }

        /// <summary>
        /// Returns null unless the list tag reference exists and is valid.
        /// </summary>
        string GetRecipeListValue()
        {
            if (RecipeDocument.RecipeEntity.TagRecipeList != null)
            {
                if (RecipeDocument.RecipeEntity.TagRecipeList.IsValid)
                    return GetValidValue(RecipeDocument.RecipeEntity.TagRecipeList.MonitoredItemViewModel);
            }

            return null;
        }

        string GetValidValue(MonitoredItemViewModel tag)
        {
            if (tag == null)
                return null;

            if (tag.IsValid)
                return tag.Value;

            return null;
        }


        /// <summary>
        /// With a non-empty Index, queues a step keyed by the context that calls
        /// HandleMonitoredItem on RecipeRead. That in turn queues the ReadAndLoad step.
        /// </summary>
        void ExecuteCommand(RecipeExecutionContext context)
        {
            if (!string.IsNullOrEmpty(context.Index))
            {
                RecipeCommandStep step = new RecipeCommandStep(context, () => HandleMonitoredItem(context.RecipeRead ?? null, context));

                try
                {
                    EnqueueCommand(step);
                }
                catch (Exception ex)
                {
                    // If enqueueing fails, the Waiting flag is cleared and ErrorOnLoadingValues is
                    // added; other state flags are kept.
                    ExecutionState &= ~RecipeExecutionStateEnum.Waiting;
                    ExecutionState |= RecipeExecutionStateEnum.ErrorOnLoadingValues;
                    log.Error(ex.Message);

                    ResetCommandTag(context);
                }
            }
            else
            {
                // With no index, the whole state is reset to None and a warning is logged. The
                // command tag is still reset, so the command is cleared without running.
                ExecutionState = RecipeExecutionStateEnum.None;
                log.WarnFormat(Resources.ExecutingCommandWarning, context.CommandType, RecipeDocument.Title);
                ResetCommandTag(context);
            }
        }
    }
}
