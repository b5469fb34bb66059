/*
 * Reads a recipe's stored values for one context index by rebuilding the executer's DataSet,
 * locating the recipe row and running reads through RecipeEntityHelper in four stages: whole
 * recipe, readable groups, single values, then tag-IO values. Each stage reads its inputs from the
 * DataSet with GetDBValues, calls Execute, and writes the outputs back with SetDBValues; a stage
 * runs only while every earlier result succeeded. On success the tagged values get monitored
 * bindings in the executer's contextsById map, which is shared with the poll timer. On failure the
 * ReadingValues flag is swapped for ErrorOnReadingValues.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Opc.Ua;
using OpcUaRecipeBinding;
using UFRecipeExecutionContext;
using UFRecipeSettings.Helpers;
using UFRecipeSettings.UFRecipeModel;

namespace UFRecipeExecuter
{
    public partial class UFRecipeExecuter: IDisposable
    {
        private sealed partial class ExecutionClosure
        {
            /// <summary>
            /// Drives the staged read, and executionResult carries success from one stage to the
            /// next. If the recipe key does not parse as a Guid, no stage runs and the state flags
            /// are left as set on entry. The early return for a missing row leaves before
            /// ResetCommandTag.
            /// </summary>
            internal void ReadValues()
            {
                // Plain assignment, so any flags left from an earlier run are cleared before the
                // read starts.
                this.Executer.ExecutionState = RecipeExecutionStateEnum.ReadingValues;
                this.Executer.ApplyDataValues(this.Executer.RecipeDocument.RecipeEntity);
                // This list decides whether any reading happens, and later which values get
                // monitor bindings.
                List<UFDataValueEntity> taggedValues = (from nd in this.Executer.RecipeDocument.RecipeEntity.GetFlatDataValuesCollection()
                                                where DataValueFilters.Instance.HasValidTagReference(nd)
                                                select nd).ToList<UFDataValueEntity>();
                // Starts as success so that a stage whose filter matches nothing does not block
                // the stages after it.
                ExecutionResult executionResult = new ExecutionResult
                {
                    ResultState = true
                };
                // With no tagged values no DataSet is built, and only the ReadingValues flag is
                // cleared.
                if (taggedValues.Count > 0)
                {
                    try
                    {
                        // The executer keeps a single read DataSet, so the previous one is
                        // disposed before it is replaced.
                        if (this.Executer.readDataSet != null)
                        {
                            this.Executer.readDataSet.Dispose();
                        }
                        this.Executer.readDataSet = this.Executer.CreateDataSet(true);
                        DataSet dataSet = this.Executer.readDataSet;
                        // The helper is disposed when the using block ends. PrepareExecution must
                        // run before any Execute call below.
                        using (RecipeEntityHelper recipeEntityHelper = new RecipeEntityHelper(this.Document, this.Executer.LanroTixService, this.Executer.RecipeDocument.RecipeEntity, false))
                        {
                            recipeEntityHelper.PrepareExecution(this.Executer.RecipeName, TimeSpan.FromMilliseconds((double)this.Context.Timeout));
                            // Single quotes in the index are doubled so it can sit inside the
                            // filter's string literal, e.g. a'b becomes a''b.
                            DataView dataView = new DataView(dataSet.Tables[DataSetHelper.TableName(this.Executer.RecipeDocument.RecipeEntity)], string.Format(Constracts.FilterByGuidTemplate, DataSetHelper.ColumnName(this.Executer.RecipeDocument.RecipeEntity), this.Context.Index?.Replace("'", "''")), string.Empty, DataViewRowState.CurrentRows);
                            // When no row matches the index, AddRecipeRow is tried. The
                            // dataView[0] access below depends on the view holding a row after
                            // that call.
                            if (dataView.Count == 0 && !this.Executer.AddRecipeRow(dataSet, this.Context.Index))
                            {
                                this.Executer.ExecutionState &= ~RecipeExecutionStateEnum.ReadingValues;
                                this.Executer.ExecutionState |= RecipeExecutionStateEnum.ErrorOnReadingValues;
                                return;
                            }
                            Guid guid = Guid.Empty;
                            // The recipe row's primary key becomes the Guid that every table is
                            // filtered on and that the Get/SetDBValues calls receive.
                            if (Guid.TryParse(dataView[0].Row[DataSetHelper.PrimaryKeyName(this.Executer.RecipeDocument.RecipeEntity)].ToString(), out guid))
                            {
                                int i = 0;
                                while (i < dataSet.Tables.Count)
                                {
                                    // Each table's default view is reset to current rows and
                                    // filtered on its first primary-key column. A table without a
                                    // primary key makes PrimaryKey[0] throw, and the catch below
                                    // handles it.
                                    if (dataSet.Tables[i].DefaultView.RowStateFilter != DataViewRowState.CurrentRows)
                                    {
                                        dataSet.Tables[i].DefaultView.RowStateFilter = DataViewRowState.CurrentRows;
                                    }
                                    dataSet.Tables[i].DefaultView.RowFilter = string.Empty;
                                    dataSet.Tables[i].DefaultView.RowFilter = string.Format(Constracts.FilterByGuidTemplate, dataSet.Tables[i].PrimaryKey[0].ColumnName, guid);
                                    i++;
                                }
                                VariantCollection variantCollection = new VariantCollection();
                                // First stage: all readable addressed values are read in one
                                // Execute call starting at the recipe's StartingAddress.
                                if (this.Executer.RecipeDocument.RecipeEntity.IsReadable())
                                {
                                    List<UFDataValueEntity> recipeValues = (from v in this.Executer.RecipeDocument.RecipeEntity.GetFlatDataValuesCollection()
                                                                     where DataValueFilters.Instance.IsReadableAddressed(v)
                                                                     select v).ToList<UFDataValueEntity>();
                                    if (recipeValues.Count > 0)
                                    {
                                        variantCollection = DataSetHelper.GetDBValues(recipeValues, dataSet, guid, true);
                                        executionResult = recipeEntityHelper.Execute(this.Executer.RecipeDocument.RecipeEntity.StartingAddress, variantCollection.ToArray<Variant>(), this.Context.Timeout);
                                        if (executionResult.ResultState)
                                        {
                                            DataSetHelper.SetDBValues(recipeValues, dataSet, executionResult.OutputValues, true);
                                        }
                                    }
                                }
                                // Second stage: each readable group is read as a block from its
                                // own StartingAddress. A failed group stops the loop and leaves
                                // executionResult false, so the later stages are skipped.
                                if (executionResult.ResultState)
                                {
                                    List<UFGroupEntity> groups = (from g in this.Executer.RecipeDocument.RecipeEntity.Groups
                                                                  where DataValueFilters.Instance.IsGroupReadable(g)
                                                                  select g).ToList<UFGroupEntity>();
                                    foreach (UFGroupEntity group in groups)
                                    {
                                        // Sorted by GetOid, so the inputs handed to Execute and
                                        // the outputs written back by SetDBValues use one order.
                                        List<UFDataValueEntity> groupValues = (from v in @group.DataValues
                                                                         where DataValueFilters.Instance.HasCommunicationAddress(v)
                                                                         orderby DataValueFilters.Instance.GetOid(v)
                                                                         select v).ToList<UFDataValueEntity>();
                                        if (groupValues.Count > 0)
                                        {
                                            variantCollection = DataSetHelper.GetDBValues(groupValues, dataSet, guid, true);
                                            executionResult = recipeEntityHelper.Execute(group.StartingAddress, variantCollection.ToArray<Variant>(), this.Context.Timeout);
                                        }
                                        // When a group has no addressed values, this check sees
                                        // the previous result. SetDBValues then gets an empty list
                                        // together with that result's outputs.
                                        if (!executionResult.ResultState)
                                        {
                                            break;
                                        }
                                        DataSetHelper.SetDBValues(groupValues, dataSet, executionResult.OutputValues, true);
                                    }
                                }
                                if (executionResult.ResultState)
                                {
                                    // Third stage: every readable value that has its own address
                                    // is read on its own.
                                    List<UFDataValueEntity> singleValues = (from v in this.Executer.RecipeDocument.RecipeEntity.GetFlatDataValuesCollection()
                                                                            where DataValueFilters.Instance.IsReadableWithAddress(v)
                                                                            select v).ToList<UFDataValueEntity>();
                                    // A one-item list that is reused for each value and cleared
                                    // after its outputs are stored.
                                    List<UFDataValueEntity> values = new List<UFDataValueEntity>();
                                    foreach (UFDataValueEntity item in singleValues)
                                    {
                                        values.Add(item);
                                        variantCollection = DataSetHelper.GetDBValues(values, dataSet, guid, true);
                                        executionResult = recipeEntityHelper.Execute(item.StartingAddress, variantCollection.ToArray<Variant>(), this.Context.Timeout);
                                        // The first failing value ends this stage. Outputs from
                                        // the values read before it stay in the DataSet.
                                        if (!executionResult.ResultState)
                                        {
                                            break;
                                        }
                                        DataSetHelper.SetDBValues(values, dataSet, executionResult.OutputValues, true);
                                        values.Clear();
                                    }
                                }
                                if (executionResult.ResultState)
                                {
                                    // Fourth stage: tag-IO values are read in one call through the
                                    // Execute overload without address or timeout. The false flag
                                    // is passed to both GetDBValues and SetDBValues.
                                    List<UFDataValueEntity> tagIOValues = (from v in this.Executer.RecipeDocument.RecipeEntity.GetFlatDataValuesCollection()
                                                                     where DataValueFilters.Instance.HasValidTagIOReference(v)
                                                                     select v).ToList<UFDataValueEntity>();
                                    if (tagIOValues.Count > 0)
                                    {
                                        variantCollection = DataSetHelper.GetDBValues(tagIOValues, dataSet, guid, false);
                                        executionResult = recipeEntityHelper.Execute(variantCollection.ToArray<Variant>());
                                        if (executionResult.ResultState)
                                        {
                                            DataSetHelper.SetDBValues(tagIOValues, dataSet, executionResult.OutputValues, false);
                                        }
                                    }
                                }
                                // Reached with success only when every stage that ran succeeded.
                                if (executionResult.ResultState)
                                {
                                    // The poll timer is stopped while bindings are added, and
                                    // contextsById is locked so that no other holder of that lock
                                    // sees the map mid-update.
                                    this.Executer.StopPollTimer();
                                    lock (this.Executer.contextsById)
                                    {
                                        taggedValues.ForEach(this.RegisterMonitor);
                                    }
                                    this.Executer.StartPollTimer();
                                }
                                else
                                {
                                    // A failed stage swaps the ReadingValues flag for
                                    // ErrorOnReadingValues. Values already written to the DataSet
                                    // by earlier stages are kept.
                                    this.Executer.ExecutionState &= ~RecipeExecutionStateEnum.ReadingValues;
                                    this.Executer.ExecutionState |= RecipeExecutionStateEnum.ErrorOnReadingValues;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception in the staged read ends the same way as a failed stage,
                        // and only its message is logged.
                        this.Executer.ExecutionState &= ~RecipeExecutionStateEnum.ReadingValues;
                        this.Executer.ExecutionState |= RecipeExecutionStateEnum.ErrorOnReadingValues;
                        UFRecipeExecuter.log.Error(ex.Message);
                    }
                }
                else
                {
                    this.Executer.ExecutionState &= ~RecipeExecutionStateEnum.ReadingValues;
                }
                // Runs after success, failure and caught exceptions alike, but not after the early
                // return for a missing row.
                this.Executer.ResetCommandTag(this.Context);
            }

            /// <summary>
            /// Adds one binding per NodeId. A NodeId that is already registered keeps its first
            /// binding, so repeated reads do not stack duplicate monitors. It is only called inside
            /// the lock on contextsById.
            /// </summary>
            internal void RegisterMonitor(UFDataValueEntity datavalue)
            {
                if (this.Executer.contextsById.ContainsKey(datavalue.NodeId))
                {
                    return;
                }
                // The binding captures this closure's Context, so later changes to the value are
                // reported with the context that first registered it.
                this.Executer.contextsById.Add(datavalue.NodeId, new MonitoredItemBinding(this.Executer, datavalue.TagDataValue, this.Executer.OnMonitoredItemChanged, this.Context));
            }
        }

        private sealed partial class ContextClosure
        {
            /// <summary>
            /// Plain public fields that bundle an executer with one execution context. No logic
            /// here reads or writes them.
            /// </summary>
            public UFRecipeExecuter Executer;
            public RecipeExecutionContext Context;
        }
    }
}
