/*
 * Loads recipe values into a running execution by tracking one pending subscription per node id in
 * the executer's shared contextsById dictionary. CommandScope.LoadValues resets the load state,
 * replaces the load data set and registers a MonitoredItemBinding for every data value that has a
 * valid tag. ItemSubscriptionScope.UpdateValues and DataSetValueLoader.LoadFromDataSet each remove
 * the binding for the item they handled. Whichever of them empties the dictionary finishes the
 * step: UpdateValues runs the execution context, and LoadFromDataSet sets the final load flags and
 * resets the command tag. Every change to contextsById happens under a lock on that dictionary,
 * and removed bindings are disposed only after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using UFInterfaces;
using UFRecipeExecutionContext;
using UFRecipeSettings.Helpers;
using UFRecipeSettings.UFRecipeModel;
using UFUAModel.Extensions;
using OPCUAViewModel;
using OpcUaRecipeBinding;

namespace UFRecipeExecuter
{
    public partial class UFRecipeExecuter : IDisposable
    {
        private sealed partial class ItemSubscriptionScope
        {
            /// <summary>
            /// Stores one received value in the execution context and removes the binding that was
            /// waiting for it. The recipe index tag is keyed by the recipe entity's node id and
            /// fills ExecutionContext.Index, while any other tag is keyed by its data value's node
            /// id and fills ExecutionContext.Values.
            /// </summary>
            internal void UpdateValues()
            {
                bool allValuesReceived = false;
                MonitoredItemBinding removedBinding = null;
                UFDataValueEntity dataValue = null;

                bool isRecipeIndex = Executer.RecipeDocument.RecipeEntity.TagRecipeIndex != null
                    && Executer.RecipeDocument.RecipeEntity.TagRecipeIndex.MonitoredItemViewModel == MonitoredItem;

                // The recipe index is not a data value, so the flat collection is searched only
                // for ordinary tags, and an update from an unknown item is ignored.
                if (!isRecipeIndex)
                {
                    List<UFDataValueEntity> dataValueCollection = Executer.RecipeDocument.RecipeEntity.GetFlatDataValuesCollection();

                    dataValue = dataValueCollection.Where(MatchesMonitoredItem).FirstOrDefault();

                    if (dataValue == null)
                        return;
                }

                Dictionary<Guid, MonitoredItemBinding> bindings = Executer.contextsById;
                bool lockTaken = false;

                try
                {
                    // Monitor.Enter with lockTaken makes sure the finally block releases the lock
                    // only if it was actually acquired.
                    Monitor.Enter(bindings, ref lockTaken);

                    if (!isRecipeIndex)
                    {
                        // The ContainsKey check makes each binding count once: a repeated
                        // notification for a node that is already removed changes nothing and
                        // cannot empty the dictionary a second time.
                        if (Executer.contextsById.ContainsKey(dataValue.NodeId))
                        {
                            removedBinding = Executer.contextsById[dataValue.NodeId];
                            Executer.contextsById.Remove(dataValue.NodeId);

                            ExecutionContext.Values.Add(dataValue.NodeId, new Opc.Ua.Utilities.WrappedDataValue(MonitoredItem.DataValue));
                        }
                    }
                    else
                    {
                        if (Executer.contextsById.ContainsKey(Executer.RecipeDocument.RecipeEntity.NodeId))
                        {
                            removedBinding = Executer.contextsById[Executer.RecipeDocument.RecipeEntity.NodeId];
                            Executer.contextsById.Remove(Executer.RecipeDocument.RecipeEntity.NodeId);

                            ExecutionContext.Index = MonitoredItem.Value;
                        }
                    }

                    // Count is read under the same lock as the removal, so only the callback whose
                    // removal empties the dictionary sees true.
                    allValuesReceived = (Executer.contextsById.Count == 0);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(bindings);
                }

                // The binding is disposed outside the lock so that its teardown does not run while
                // contextsById is held.
                if (removedBinding != null)
                    removedBinding.Dispose();

                if (allValuesReceived)
                    Executer.ExecuteSafely(ExecutionContext);
            }

            /// <summary>
            /// A data value without a tag never matches, so entities with a null TagDataValue are
            /// skipped safely.
            /// </summary>
            internal bool MatchesMonitoredItem(UFDataValueEntity c)
            {
                return c.TagDataValue != null ? c.TagDataValue.MonitoredItemViewModel == MonitoredItem : false;
            }
        }

        private sealed class CommandScope
        {
            public UFRecipeExecuter Executer;
            public RecipeExecutionContext ExecutionContext;

            /// <summary>
            /// Starts a load: ExecutionState is overwritten with LoadingValues alone, which clears
            /// flags left by an earlier run, and then one binding is registered per tagged data
            /// value.
            /// </summary>
            internal void LoadValues()
            {
                Executer.ExecutionState = RecipeExecutionStateEnum.LoadingValues;

                Executer.ApplyDataValues(Executer.RecipeDocument.RecipeEntity);

                List<UFDataValueEntity> dataValueCollection = Executer.RecipeDocument.RecipeEntity.GetFlatDataValuesCollection()
                    .Where(DataValueFilters.Instance.HasValidTagReference).ToList();

                // If no data value has a valid tag, no binding would ever complete the load, so
                // the command tag is reset right away.
                if (dataValueCollection.Count <= 0)
                {
                    Executer.ResetCommandTag(ExecutionContext);
                    return;
                }

                try
                {
                    // The previous data set is disposed before it is replaced, so each load reads
                    // from a freshly created set.
                    if (Executer.loadDataSet != null)
                        Executer.loadDataSet.Dispose();

                    Executer.loadDataSet = Executer.CreateDataSet(true);

                    // The poll timer stays stopped while bindings are added, and the lock keeps
                    // callbacks from removing entries or seeing an empty dictionary before all
                    // entries are registered.
                    Executer.StopPollTimer();

                    lock (Executer.contextsById)
                    {
                        dataValueCollection.ForEach(SubscribeValue);
                    }

                    Executer.StartPollTimer();
                }
                catch (Exception ex)
                {
                    // The failure path clears the LoadingValues bit and sets ErrorOnLoadingValues
                    // while leaving the other bits as they were. A cancellation thrown by
                    // SubscribeValue also ends up here.
                    Executer.ExecutionState = Executer.ExecutionState & ~RecipeExecutionStateEnum.LoadingValues;
                    Executer.ExecutionState = Executer.ExecutionState | RecipeExecutionStateEnum.ErrorOnLoadingValues;
                    log.Error(ex.Message);
                    Executer.ResetCommandTag(ExecutionContext);
                }
            }

            internal void SubscribeValue(UFDataValueEntity datavalue)
            {
                // This throws OperationCanceledException when the executer's cancellation has been
                // requested, which stops the ForEach partway through.
                if (Executer.cancellationSource != null)
                    Executer.cancellationSource.Token.ThrowIfCancellationRequested();

                // Data values that share a node id get a single binding, because the dictionary
                // key must be unique.
                if (Executer.contextsById.ContainsKey(datavalue.NodeId))
                    return;

                Executer.contextsById.Add(datavalue.NodeId, new MonitoredItemBinding(Executer, datavalue.TagDataValue, Executer.OnMonitoredItemChanged, ExecutionContext));
            }
        }

        private sealed class DataSetValueLoader
        {
            public UFRecipeExecuter Executer;
            public MonitoredItemViewModel MonitoredItem;
            public string FilterValue;
            public bool ValueNotFound;
            public RecipeExecutionContext ExecutionContext;

            /// <summary>
            /// Looks up the recipe row whose key column equals FilterValue and writes the matching
            /// stored value, or the converted default, to the monitored item. It then retires that
            /// item's binding, and whichever call empties contextsById sets the final load state.
            /// </summary>
            internal void LoadFromDataSet()
            {
                UFDataValueEntity dataValue = Executer.RecipeDocument.RecipeEntity.GetFlatDataValuesCollection()
                    .Where(MatchesMonitoredItem).FirstOrDefault();

                if (dataValue == null)
                    return;

                try
                {
                    DataSet dataSet = Executer.loadDataSet;

                    // This exception is caught below, so it only sets ErrorOnLoadingValues, and
                    // the binding is still removed afterwards.
                    if (dataSet == null)
                        throw new InvalidOperationException(string.Format(Properties.Resources.RecipeNotInizializedError, Executer.RecipeDocument.RecipeEntity.Name));

                    // Quotes are doubled for the DataView filter syntax, so FilterValue A'B
                    // becomes the filter Col='A''B'. A null FilterValue filters on an empty
                    // string.
                    DataView recipeView = new DataView(dataSet.Tables[DataSetHelper.TableName(Executer.RecipeDocument.RecipeEntity)], string.Format("{0}='{1}'", DataSetHelper.ColumnName(Executer.RecipeDocument.RecipeEntity), (FilterValue ?? string.Empty).Replace("'", "''")), string.Empty, DataViewRowState.CurrentRows);

                    // ValueNotFound is set here and never cleared in this code, and it later takes
                    // precedence over success.
                    if (recipeView.Count == 0)
                        ValueNotFound = true;

                    object defaultValue = DataReader.Extensions.TypeExtensions.ChangeType(dataValue.DefaultValue, DataTypeExtensions.ToNetType(dataValue.DataType), true);

                    if (recipeView.Count > 0)
                    {
                        Guid recordId;

                        // Only the first matching row is used. If its key does not parse as a
                        // Guid, nothing is written and the node is not added to pendingIds.
                        if (Guid.TryParse(recipeView[0].Row[DataSetHelper.PrimaryKeyName(Executer.RecipeDocument.RecipeEntity)].ToString(), out recordId))
                        {
                            DataView valueView = new DataView(dataSet.Tables[DataSetHelper.TableName(dataValue)]);
                            valueView.RowFilter = string.Format("{0}='{1}'", valueView.Table.PrimaryKey[0].ColumnName, recordId);

                            object value = valueView.Count > 0 ? valueView[0].Row[DataSetHelper.ColumnName(dataValue)] : defaultValue;

                            // A missing row or a DBNull cell both fall back to the default
                            // converted to the tag's .NET type.
                            MonitoredItem.WriteValue(value != DBNull.Value ? value : defaultValue);

                            if (!Executer.pendingIds.Contains(dataValue.NodeId))
                                Executer.pendingIds.Add(dataValue.NodeId);
                        }
                    }
                    else if (!Executer.pendingIds.Contains(dataValue.NodeId))
                    {
                        MonitoredItem.WriteValue(defaultValue);
                        Executer.pendingIds.Add(dataValue.NodeId);
                    }
                }
                catch (Exception ex)
                {
                    Executer.ExecutionState = Executer.ExecutionState | RecipeExecutionStateEnum.ErrorOnLoadingValues;
                    log.Error(ex.Message);
                }

                // This cleanup runs even after a caught exception, so a failed item still counts
                // as handled and the load can finish.
                bool allValuesReceived = false;
                MonitoredItemBinding removedBinding = null;

                lock (Executer.contextsById)
                {
                    if (Executer.contextsById.ContainsKey(dataValue.NodeId))
                    {
                        removedBinding = Executer.contextsById[dataValue.NodeId];
                        Executer.contextsById.Remove(dataValue.NodeId);
                    }

                    allValuesReceived = Executer.contextsById.Count == 0;
                }

                if (removedBinding != null)
                    removedBinding.Dispose();

                if (!allValuesReceived)
                    return;

                Executer.ExecutionState = Executer.ExecutionState & ~RecipeExecutionStateEnum.LoadingValues;

                // Final flags: NotFound wins over everything else, and Successful is set only when
                // no error bit was raised during the whole load.
                if (ValueNotFound)
                {
                    Executer.ExecutionState = Executer.ExecutionState | RecipeExecutionStateEnum.NotFoundOnLoadingValues;
                }
                else if ((Executer.ExecutionState & RecipeExecutionStateEnum.ErrorOnLoadingValues) != RecipeExecutionStateEnum.ErrorOnLoadingValues)
                {
                    Executer.ExecutionState = Executer.ExecutionState | RecipeExecutionStateEnum.SuccessfullLoadingValues;
                }

                Executer.ResetCommandTag(ExecutionContext);
            }

            internal bool MatchesMonitoredItem(UFDataValueEntity c)
            {
                return c.TagDataValue != null ? c.TagDataValue.MonitoredItemViewModel == MonitoredItem : false;
            }
        }

        private sealed partial class ItemBinding
        {
            /// <summary>
            /// Holds the executer and the monitored item this binding belongs to.
            /// </summary>
            public UFRecipeExecuter Executer;
            public MonitoredItemViewModel MonitoredItem;
        }
    }
}
