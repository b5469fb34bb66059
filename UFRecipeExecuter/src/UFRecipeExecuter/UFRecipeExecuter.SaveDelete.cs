/*
 * Handles the save and delete commands for one recipe, identified by the index string in the
 * execution context. Each method loads a data set, finds the recipe's row by that index, then
 * resolves its Guid primary key to reach the matching rows. Saving writes each incoming value into
 * its entity's table, and deleting removes the recipe row. Both methods track their progress in
 * the ExecutionState flags, log any exception and finish by resetting the command tag.
 */
namespace UFRecipeExecuter
{
    using log4net;
    using Opc.Ua.Utilities;
    using System;
    using System.Data;
    using System.Linq;
    using UFRecipeExecutionContext;
    using UFRecipeSettings.Helpers;
    using UFRecipeSettings.UFRecipeModel;
    using Utilities;



    public partial class UFRecipeExecuter : IDisposable
    {
        /// <summary>
        /// Runs a save command: every context value whose key matches a flat data value's NodeId is
        /// written into that entity's table row for the recipe's Guid.
        /// </summary>
        private void SavingTableValues(RecipeExecutionContext recipeExecutionContext)
        {
            // Plain assignment rather than OR, so flags left over from earlier commands are
            // cleared.
            ExecutionState = RecipeExecutionStateEnum.SavingValues;

            try
            {
                using (var data = CreateDataSet(true))
                {
                    // Doubling single quotes keeps the index a valid filter string literal, so
                    // O'Neil becomes O''Neil; a null index skips Replace.
                    var tableView = new DataView(data.Tables[DataSetHelper.TableName(this.RecipeDocument.RecipeEntity)], string.Format(Constracts.FilterByGuidTemplate,
                            DataSetHelper.ColumnName(this.RecipeDocument.RecipeEntity), recipeExecutionContext.Index?.Replace("'", "''")),
                        string.Empty, DataViewRowState.CurrentRows);

                    // The add is only attempted when no row matches; if it fails, the error path
                    // must reset the command tag itself because the return skips the reset at the
                    // end.
                    if (tableView.Count == 0 && !AddRecipeRow(data, recipeExecutionContext.Index))
                    {
                        ExecutionState = ExecutionState & ~RecipeExecutionStateEnum.SavingValues;
                        ExecutionState = ExecutionState | RecipeExecutionStateEnum.ErrorOnSavingValues;
                        this.ResetCommandTag(recipeExecutionContext);
                        return;
                    }

                    var indexKey = Guid.Empty;
                    // Values are written only when a row exists and its primary key parses as a
                    // Guid; otherwise the state still moves to success below with nothing stored.
                    if (tableView.Count > 0 && Guid.TryParse(tableView[0].Row[DataSetHelper.PrimaryKeyName(this.RecipeDocument.RecipeEntity)].ToString(), out indexKey))
                    {
                        using (var values = recipeExecutionContext.Values.Keys.GetEnumerator())
                        {
                            while (values.MoveNext())
                            {
                                // Context keys with no matching NodeId in the recipe model are
                                // skipped.
                                var entity = this.RecipeDocument.RecipeEntity.GetFlatDataValuesCollection()
                                        .Where(c => c.NodeId == values.Current)
                                        .FirstOrDefault();

                                if (entity == null)
                                    continue;

                                var tableName = DataSetHelper.TableName(entity);

                                tableView = new DataView(data.Tables[tableName]);

                                // Each entity table is filtered by its own primary key column,
                                // matched against the recipe's Guid.
                                tableView.RowFilter = string.Format(Constracts.FilterByGuidTemplate,
                                    tableView.Table.PrimaryKey[0].ColumnName,indexKey);

                                var value = recipeExecutionContext.Values[values.Current];

                                // If the filter matches no row, this indexer throws and the catch
                                // sets ErrorOnSavingValues.
                                tableView[0].Row[DataSetHelper.ColumnName(entity)] = value.DataValue.Value;
                            }
                        }
                        AcceptUpdateData(data);
                    }
                }

                // With flags, clearing SavingValues and setting the success bit leave any other
                // bits as they were.
                ExecutionState = ExecutionState & ~RecipeExecutionStateEnum.SavingValues;
                ExecutionState = ExecutionState | RecipeExecutionStateEnum.SuccessfullSaveValues;
                UpdateRecipe();
            }
            catch (Exception ex)
            {
                ExecutionState = ExecutionState & ~RecipeExecutionStateEnum.SavingValues;
                ExecutionState = ExecutionState | RecipeExecutionStateEnum.ErrorOnSavingValues;
                log.Error(ex.Message);
            }

            this.ResetCommandTag(recipeExecutionContext);
        }

        /// <summary>
        /// Runs a delete command, removing the recipe row that matches the context index.
        /// </summary>
        private void DeletingTableValues(RecipeExecutionContext recipeExecutionContext)
        {
            ExecutionState = RecipeExecutionStateEnum.DeletingValues;

            try
            {
                using (var data = CreateDataSet(true))
                {
                    var tableView = new DataView(data.Tables[DataSetHelper.TableName(this.RecipeDocument.RecipeEntity)], string.Format(Constracts.FilterByGuidTemplate,
                                DataSetHelper.ColumnName(this.RecipeDocument.RecipeEntity), recipeExecutionContext.Index?.Replace("'", "''")),
                            string.Empty, DataViewRowState.CurrentRows);

                    var indexKey = Guid.Empty;
                    if (tableView.Count > 0 && Guid.TryParse(tableView[0].Row[DataSetHelper.PrimaryKeyName(this.RecipeDocument.RecipeEntity)].ToString(), out indexKey))
                    {
                        var tableName = DataSetHelper.TableName(this.RecipeDocument.RecipeEntity);

                        tableView = new DataView(data.Tables[tableName]);

                        tableView.RowFilter = string.Format(Constracts.FilterByGuidTemplate,
                        tableView.Table.PrimaryKey[0].ColumnName, indexKey);

                        // Marks the row deleted; AcceptUpdateData then receives the same Guid
                        // along with the data set.
                        tableView[0].Delete();
                        AcceptUpdateData(data, indexKey);

                        // When no row matches the index, neither the success flag nor the error
                        // flag is set.
                        ExecutionState = ExecutionState | RecipeExecutionStateEnum.SuccessfullDeleteValues;
                        UpdateRecipe();
                    }
                }
            }
            catch (Exception ex)
            {
                ExecutionState = ExecutionState | RecipeExecutionStateEnum.ErrorOnDeletingValues;
                log.Error(ex.Message);
            }

            // Outside the try, so DeletingValues is cleared on success, on a missing row and after
            // an exception alike.
            ExecutionState = ExecutionState & ~RecipeExecutionStateEnum.DeletingValues;

            this.ResetCommandTag(recipeExecutionContext);
        }
    }
}
