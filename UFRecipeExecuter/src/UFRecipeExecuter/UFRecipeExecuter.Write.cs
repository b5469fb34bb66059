/*
 * Writes the values of one recipe row to its addresses through a RecipeEntityHelper and reports
 * the result as ExecutionState flags. WriteValues rebuilds the write data set, finds the recipe
 * row named by the execution context's index, and filters every table to that recipe's primary
 * key. It then writes in three stages, stopping at the first failure: the whole entity, each
 * writable group, then single values. On success, values with tag IO references get monitored
 * bindings and polling restarts; with none, the activation time is updated and success is flagged.
 */
namespace UFRecipeExecuter
{
    #region [ using directives ]
    
    using OpcUaRecipeBinding;
    using DocumentManager.ComponentService;
    using log4net;
    using Opc.Ua;
    using OPCUAViewModel;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Threading;
    using UFInterfaces;
    using UFRecipeExecutionContext;
    using UFRecipeSettings.Helpers;
    using UFRecipeSettings.UFRecipeModel;
    using Utilities;

    #endregion

    public partial class UFRecipeExecuter : IDisposable
    {
        #region [ private method declaration ]

        private void WriteValues(IDocument recipeDocument, RecipeExecutionContext execContext)
        {
            // This is an assignment, not an OR, so flags left from an earlier run are dropped;
            // every later outcome is ORed onto this value.
            this.ExecutionState = RecipeExecutionStateEnum.WritingValues;

            // This call sits outside the try block, so an exception here is not caught and skips
            // the flag clearing and command tag reset at the end.
            this.ApplyDataValues(this.RecipeDocument.RecipeEntity);

            try
            {
                // The previous data set is disposed before CreateDataSet(true) replaces it, so
                // only the newest one stays held in the field.
                if (this.writeDataSet != null)
                {
                    this.writeDataSet.Dispose();
                }

                this.writeDataSet = this.CreateDataSet(true);

                var cachedDataSet = this.writeDataSet;

                // Starting as success lets the group and single-value stages run even when the
                // entity itself is not writable or has no addressed values.
                ExecutionResult executionResult = new ExecutionResult() { ResultState = true };

                using (var recipeEntityHelper = new RecipeEntityHelper(recipeDocument, this.LanroTixService, this.RecipeDocument.RecipeEntity, true))
                {
                    recipeEntityHelper.PrepareExecution(this.RecipeName, TimeSpan.FromMilliseconds(execContext.Timeout));

                    // Find the data to send using current recipe
                    var dataViewRecipe = new DataView(cachedDataSet.Tables[DataSetHelper.TableName(this.RecipeDocument.RecipeEntity)], string.Format(Constracts.FilterByGuidTemplate, DataSetHelper.ColumnName(this.RecipeDocument.RecipeEntity), execContext.Index?.Replace("'", "''")), string.Empty, DataViewRowState.CurrentRows);

                    // The index has each single quote doubled before it goes into the filter, so
                    // an index a'b is matched as 'a''b'. When no row matches, ErrorOnWritingValues
                    // is set and nothing is written.
                    if (dataViewRecipe.Count > 0)
                    {
                        // Get the current recipe
                        Guid recipePrimaryKey = Guid.Empty;

                        // If the primary key does not parse as a Guid, nothing is written and no
                        // error flag is set; only WritingValues is cleared at the end.
                        if (Guid.TryParse(dataViewRecipe[0].Row[DataSetHelper.PrimaryKeyName(this.RecipeDocument.RecipeEntity)].ToString(), out recipePrimaryKey))
                        {
                            // Each table's default view is set to current rows and narrowed to the
                            // recipe's key on the first column of its primary key. A table with no
                            // primary key makes PrimaryKey[0] throw IndexOutOfRangeException,
                            // which the catch turns into ErrorOnWritingValues.
                            for (int i = 0; i < cachedDataSet.Tables.Count; i++)
                            {
                                if (cachedDataSet.Tables[i].DefaultView.RowStateFilter != DataViewRowState.CurrentRows)
                                {
                                    cachedDataSet.Tables[i].DefaultView.RowStateFilter = DataViewRowState.CurrentRows;
                                }

                                // The old filter is cleared before the new one is applied.
                                cachedDataSet.Tables[i].DefaultView.RowFilter = string.Empty;
                                cachedDataSet.Tables[i].DefaultView.RowFilter = string.Format(Constracts.FilterByGuidTemplate, cachedDataSet.Tables[i].PrimaryKey[0].ColumnName, recipePrimaryKey);
                            }

                            var nodesToWrite = new VariantCollection();

                            if (this.RecipeDocument.RecipeEntity.IsWritable())
                            {
                                var recipeDataValues = this.RecipeDocument.RecipeEntity.GetFlatDataValuesCollection().Where(DataValueFilters.Instance.IsWritableAddressed).ToList();

                                if (recipeDataValues.Count > 0)
                                {
                                    nodesToWrite = UFRecipeSettings.Helpers.DataSetHelper.GetDBValues(recipeDataValues, cachedDataSet, recipePrimaryKey, true);

                                    // All of the entity's addressed values go out in one call
                                    // starting at the entity's StartingAddress.
                                    executionResult = recipeEntityHelper.Execute(this.RecipeDocument.RecipeEntity.StartingAddress, nodesToWrite.ToArray(), execContext.Timeout);
                                }
                            }

                            if (executionResult.ResultState)
                            {
                                var groups = this.RecipeDocument.RecipeEntity.Groups.Where(DataValueFilters.Instance.IsGroupWritable).ToList();

                                foreach (var currentGroup in groups)
                                {
                                    // Values are ordered by GetOid, so the written array follows
                                    // that order from the group's StartingAddress.
                                    var dataValues = currentGroup.DataValues.Where(DataValueFilters.Instance.HasCommunicationAddress).OrderBy(DataValueFilters.Instance.GetOid).ToList();

                                    if (dataValues.Count > 0)
                                    {
                                        nodesToWrite = UFRecipeSettings.Helpers.DataSetHelper.GetDBValues(dataValues, cachedDataSet, recipePrimaryKey, true);

                                        executionResult = recipeEntityHelper.Execute(currentGroup.StartingAddress, nodesToWrite.ToArray(), execContext.Timeout);
                                    }

                                    // When a group has no addressed values, no write happens and
                                    // the result of the previous stage decides whether the loop
                                    // goes on.
                                    if (executionResult.ResultState == false)
                                    {
                                        break;
                                    }
                                }
                            }

                            if (executionResult.ResultState)
                            {
                                var singleDataValues = this.RecipeDocument.RecipeEntity.GetFlatDataValuesCollection().Where(DataValueFilters.Instance.IsWritableWithAddress).ToList();

                                // The list holds one value at a time. It is cleared after each
                                // successful write, so each Execute call sends a single value to
                                // that value's own StartingAddress; on failure the loop breaks
                                // before clearing.
                                var pendingDataValues = new List<UFDataValueEntity>();

                                foreach (var datavalue in singleDataValues)
                                {
                                    pendingDataValues.Add(datavalue);

                                    nodesToWrite = UFRecipeSettings.Helpers.DataSetHelper.GetDBValues(pendingDataValues, cachedDataSet, recipePrimaryKey, true);

                                    executionResult = recipeEntityHelper.Execute(datavalue.StartingAddress, nodesToWrite.ToArray(), execContext.Timeout);

                                    if (executionResult.ResultState == false)
                                    {
                                        break;
                                    }

                                    pendingDataValues.Clear();
                                }
                            }

                            if (executionResult.ResultState)
                            {
                                // Values are applied to the entity again after the writes have
                                // succeeded.
                                this.ApplyDataValues(this.RecipeDocument.RecipeEntity);

                                var tagIOValues = this.RecipeDocument.RecipeEntity.GetFlatDataValuesCollection().Where(DataValueFilters.Instance.HasValidTagIOReference).ToList();

                                if (tagIOValues.Count > 0)
                                {
                                    // The poll timer is stopped while bindings are added and
                                    // started again afterwards.
                                    this.StopPollTimer();

                                    // Under the lock, only NodeIds not yet present get a new
                                    // binding; an existing binding for the same NodeId is kept.
                                    // Each new binding passes execContext on to
                                    // OnMonitoredItemChanged.
                                    lock (this.contextsById)
                                    {
                                        tagIOValues.ForEach(datavalue =>
                                        {
                                            if (this.contextsById.ContainsKey(datavalue.NodeId) == false)
                                            {
                                                this.contextsById.Add(
                                                    datavalue.NodeId,
                                                    new MonitoredItemBinding(
                                                        this,
                                                        datavalue.TagIODataValue,
                                                        new Action<MonitoredItemViewModel, RecipeExecutionContext>(this.OnMonitoredItemChanged),
                                                        execContext));
                                            }
                                        });
                                    }

                                    this.StartPollTimer();
                                }
                                else
                                {
                                    // With no tag IO values, the write counts as complete at once.
                                    // When tag IO values exist, SuccessfullWriteValues is not set
                                    // in this method.
                                    this.UpdateActivationTime(cachedDataSet, recipePrimaryKey);

                                    this.ExecutionState = this.ExecutionState | RecipeExecutionStateEnum.SuccessfullWriteValues;
                                }
                            }
                            else
                            {
                                this.ExecutionState = this.ExecutionState | RecipeExecutionStateEnum.ErrorOnWritingValues;
                            }
                        }
                    }
                    else
                    {
                        this.ExecutionState = this.ExecutionState | RecipeExecutionStateEnum.ErrorOnWritingValues;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the method goes on to the cleanup
                // below.
                this.ExecutionState = this.ExecutionState | RecipeExecutionStateEnum.ErrorOnWritingValues;
                log.Error(ex.Message);
            }

            // Only the WritingValues bit is removed, so the success or error flag set above
            // remains.
            this.ExecutionState = this.ExecutionState & ~RecipeExecutionStateEnum.WritingValues;
            // The command tag is reset after every run that reaches this point, whether the writes
            // succeeded or failed.
            this.ResetCommandTag(execContext);
        }

        #endregion
    }
}
