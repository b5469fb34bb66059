/*
 * Pushes recipe data held in in-memory DataSets out to OPC UA monitored items. ItemBinding joins
 * one column of every recipe row into a '|'-separated list and writes it to its item. ValueWriter
 * and ReadValuesState each find the data value bound to their monitored item and the recipe row
 * whose column equals a filter value, then write the stored value or a converted default. Each
 * then removes its node's binding from the executer's shared contextsById dictionary under a lock;
 * a call that finds the dictionary empty sets the success flag (unless the matching error flag is
 * set) and resets the command tag. Failures are logged and recorded as ExecutionState flags rather
 * than rethrown.
 */
using DataReader.Extensions;


using log4net;

using Opc.Ua;

using OpcUaRecipeBinding;

using OPCUAUtilities;

using OPCUAViewModel;

using System;


using System.Collections.Generic;

using System.Data;


using System.Linq;

using System.Text;

using System.Threading;


using UFInterfaces;

using UFRecipeExecuter.Properties;

using UFRecipeExecutionContext;

using UFRecipeSettings.Helpers;

using UFRecipeSettings.UFRecipeModel;

using UFUAModel.Extensions;

using Utilities;



namespace UFRecipeExecuter

{
    public partial class UFRecipeExecuter : IDisposable

    {

        private sealed partial class ItemBinding

        {

            /// <summary>
            /// Builds the list text from a fresh DataSet, which is disposed afterwards; rows named
            /// A, B and C give "A|B|C", and an empty table writes an empty string. Success clears
            /// ErrorOnUpdatingList, and any exception sets it.
            /// </summary>
            internal void BuildRowText()

            {

                try

                {

                    var dataSet = this.Executer.CreateDataSet(true);

                    try

                    {

                        var recipeListValue = new StringBuilder();

                        foreach (DataRow row in dataSet.Tables[this.Executer.RecipeDocument.RecipeEntity.TableName()].Rows)

                        {

                            // Cancellation is checked once per row; the resulting
                            // OperationCanceledException reaches the outer catch, so a cancelled
                            // build writes nothing and ends as ErrorOnUpdatingList.
                            if (this.Executer.cancellationSource != null)

                                this.Executer.cancellationSource.Token.ThrowIfCancellationRequested();



                            // The separator goes only before the second and later entries, so the
                            // text has no leading or trailing '|'.
                            if (recipeListValue.Length > 0)

                                recipeListValue.Append('|');



                            recipeListValue.Append(row[this.Executer.RecipeDocument.RecipeEntity.ColumnName()]);

                        }



                        this.MonitoredItem.WriteValue(recipeListValue.ToString());

                        this.Executer.ExecutionState &= ~RecipeExecutionStateEnum.ErrorOnUpdatingList;

                    }

                    finally

                    {

                        // Runs even when cancellation or the write throws, so the DataSet created
                        // above is always released.
                        if (dataSet != null)

                            dataSet.Dispose();

                    }

                }

                catch (Exception ex)

                {

                    this.Executer.ExecutionState |= RecipeExecutionStateEnum.ErrorOnUpdatingList;

                    log.Error(ex.Message);

                }

            }

        }



        /// <summary>
        /// Carries the state for writing one recipe value to one monitored item; MatchDataValue may
        /// be left null to match by the item's TagIODataValue.
        /// </summary>
        private sealed class ValueWriter

        {

            public UFRecipeExecuter Executer;

            public MonitoredItemViewModel MonitoredItem;

            public string FilterValue;

            public RecipeExecutionContext ExecutionContext;

            public Func<UFDataValueEntity, bool> MatchDataValue;



            internal void WriteRecipeValues()

            {

                DataSet dataSet = null;

                // Stays Guid.Empty unless a recipe row key parses; the completion step uses this
                // to decide whether to update the activation time.
                var chkRowKey = Guid.Empty;



                if (this.MatchDataValue == null)

                    this.MatchDataValue = this.MatchesMonitoredItem;



                var dataValue = this.Executer.RecipeDocument.RecipeEntity.GetFlatDataValuesCollection().Where(this.MatchDataValue).FirstOrDefault();

                // With no matching data value, the method returns before touching contextsById, so
                // no binding is released and completion is not checked.
                if (dataValue == null)

                    return;



                try

                {

                    dataSet = this.Executer.writeDataSet;

                    if (dataSet == null)

                        throw new InvalidOperationException(string.Format(Resources.RecipeNotInizializedError, this.Executer.RecipeDocument.RecipeEntity.Name));



                    // Single quotes in FilterValue are doubled for the RowFilter literal, so
                    // O'Brien becomes 'O''Brien'; a null FilterValue makes the filter compare
                    // against ''.
                    var dataView = new DataView(dataSet.Tables[this.Executer.RecipeDocument.RecipeEntity.TableName()], this.Executer.RecipeDocument.RecipeEntity.ColumnName() + " = '" + this.FilterValue?.Replace("'", "''") + "'", string.Empty, DataViewRowState.CurrentRows);

                    // Default converted to the data value's .NET type; it is written when no
                    // recipe row matches, no value row exists, or the stored value is DBNull.
                    var defValue = dataValue.DefaultValue.ChangeType(dataValue.DataType.ToNetType(), true);

                    // If the recipe row's key does not parse as a Guid, neither branch runs and
                    // nothing is written, yet no error flag is set.
                    if (dataView.Count <= 0)

                    {

                        this.MonitoredItem.WriteValue(defValue);

                    }

                    else if (Guid.TryParse(dataView[0].Row[this.Executer.RecipeDocument.RecipeEntity.PrimaryKeyName()].ToString(), out chkRowKey))

                    {

                        var valuesView = new DataView(dataSet.Tables[dataValue.TableName()]);

                        // The values table is filtered on its first primary-key column equal to
                        // the recipe row's key, so value rows share their parent's key.
                        valuesView.RowFilter = valuesView.Table.PrimaryKey[0].ColumnName + " = '" + chkRowKey + "'";



                        var value = valuesView.Count > 0 ? valuesView[0].Row[dataValue.ColumnName()] : defValue;

                        this.MonitoredItem.WriteValue(value != DBNull.Value ? value : defValue);

                    }

                }

                catch (Exception ex)

                {

                    // After an error, execution still goes on to release the binding, so the
                    // completion count still advances.
                    this.Executer.ExecutionState |= RecipeExecutionStateEnum.ErrorOnWritingValues;

                    log.Error(ex.Message);

                }



                var allCompleted = false;

                MonitoredItemBinding binding = null;

                // Shared by every writer for this execution; each node's binding is removed once,
                // and the call that leaves it empty finishes the batch.
                var contexts = this.Executer.contextsById;

                var lockTaken = false;

                try

                {

                    // The ref lockTaken form lets finally exit the monitor only if it was actually
                    // acquired.
                    Monitor.Enter(contexts, ref lockTaken);

                    if (contexts.ContainsKey(dataValue.NodeId))

                    {

                        binding = contexts[dataValue.NodeId];

                        contexts.Remove(dataValue.NodeId);

                    }



                    // Checked under the same lock as the removal, so the count reflects this
                    // call's own removal.
                    allCompleted = contexts.Count == 0;

                }

                finally

                {

                    if (lockTaken)

                        Monitor.Exit(contexts);

                }



                // The binding is disposed outside the lock to keep the critical section short.
                if (binding != null)

                    binding.Dispose();



                if (!allCompleted)

                    return;



                // The activation time is updated only by the completing call, and only if that
                // call resolved a recipe row key.
                if (dataSet != null && chkRowKey != Guid.Empty)

                    this.Executer.UpdateActivationTime(dataSet, chkRowKey);



                // The success flag is cleared, then set again only if no writer in the batch
                // raised ErrorOnWritingValues, which nothing here clears.
                this.Executer.ExecutionState &= ~RecipeExecutionStateEnum.SuccessfullWriteValues;

                if ((this.Executer.ExecutionState & RecipeExecutionStateEnum.ErrorOnWritingValues) != RecipeExecutionStateEnum.ErrorOnWritingValues)

                    this.Executer.ExecutionState |= RecipeExecutionStateEnum.SuccessfullWriteValues;



                this.Executer.ResetCommandTag(this.ExecutionContext);

            }



            /// <summary>
            /// Matches by reference equality on the monitored item view model; data values without
            /// a TagIODataValue never match.
            /// </summary>
            internal bool MatchesMonitoredItem(UFDataValueEntity dataValue)

            {

                if (dataValue.TagIODataValue != null)

                    return dataValue.TagIODataValue.MonitoredItemViewModel == this.MonitoredItem;



                return false;

            }

        }



        /// <summary>
        /// Same flow as ValueWriter, but it reads from readDataSet, matches on TagDataValue, uses
        /// the read flags and does not update the activation time.
        /// </summary>
        private sealed class ReadValuesState

        {

            public UFRecipeExecuter Executer;

            public MonitoredItemViewModel MonitoredItem;

            public string FilterValue;

            public RecipeExecutionContext ExecutionContext;

            public Func<UFDataValueEntity, bool> MatchDataValue;



            internal void ReadRecipeValues()

            {

                if (this.MatchDataValue == null)

                    this.MatchDataValue = this.MatchesMonitoredItem;



                var dataValue = this.Executer.RecipeDocument.RecipeEntity.GetFlatDataValuesCollection().Where(this.MatchDataValue).FirstOrDefault();

                if (dataValue == null)

                    return;



                try

                {

                    // readDataSet is the read-side counterpart of writeDataSet; if it is null, the
                    // recipe is reported as not initialised through the catch below.
                    var dataSet = this.Executer.readDataSet;

                    if (dataSet == null)

                        throw new InvalidOperationException(string.Format(Resources.RecipeNotInizializedError, this.Executer.RecipeDocument.RecipeEntity.Name));



                    var dataView = new DataView(dataSet.Tables[this.Executer.RecipeDocument.RecipeEntity.TableName()], this.Executer.RecipeDocument.RecipeEntity.ColumnName() + " = '" + this.FilterValue?.Replace("'", "''") + "'", string.Empty, DataViewRowState.CurrentRows);

                    var defValue = dataValue.DefaultValue.ChangeType(dataValue.DataType.ToNetType(), true);

                    Guid parentDataRowKey;

                    if (dataView.Count <= 0)

                    {

                        this.MonitoredItem.WriteValue(defValue);

                    }

                    else if (Guid.TryParse(dataView[0].Row[this.Executer.RecipeDocument.RecipeEntity.PrimaryKeyName()].ToString(), out parentDataRowKey))

                    {

                        var valuesView = new DataView(dataSet.Tables[dataValue.TableName()]);

                        // As in ValueWriter, value rows are found by the parent recipe row's Guid
                        // key in the first primary-key column.
                        valuesView.RowFilter = valuesView.Table.PrimaryKey[0].ColumnName + " = '" + parentDataRowKey + "'";



                        var value = valuesView.Count > 0 ? valuesView[0].Row[dataValue.ColumnName()] : defValue;

                        this.MonitoredItem.WriteValue(value != DBNull.Value ? value : defValue);

                    }

                }

                catch (Exception ex)

                {

                    // The error is recorded and the binding is still released below, so the batch
                    // can complete.
                    this.Executer.ExecutionState |= RecipeExecutionStateEnum.ErrorOnReadingValues;

                    log.Error(ex.Message);

                }



                var allCompleted = false;

                MonitoredItemBinding binding = null;

                var contexts = this.Executer.contextsById;

                var lockTaken = false;

                try

                {

                    Monitor.Enter(contexts, ref lockTaken);

                    if (contexts.ContainsKey(dataValue.NodeId))

                    {

                        binding = contexts[dataValue.NodeId];

                        contexts.Remove(dataValue.NodeId);

                    }



                    allCompleted = contexts.Count == 0;

                }

                finally

                {

                    if (lockTaken)

                        Monitor.Exit(contexts);

                }



                if (binding != null)

                    binding.Dispose();



                if (!allCompleted)

                    return;



                // The read success flag is set only if no reader in the batch set
                // ErrorOnReadingValues.
                this.Executer.ExecutionState &= ~RecipeExecutionStateEnum.SuccessfullReadValues;

                if ((this.Executer.ExecutionState & RecipeExecutionStateEnum.ErrorOnReadingValues) != RecipeExecutionStateEnum.ErrorOnReadingValues)

                    this.Executer.ExecutionState |= RecipeExecutionStateEnum.SuccessfullReadValues;



                this.Executer.ResetCommandTag(this.ExecutionContext);

            }



            internal bool MatchesMonitoredItem(UFDataValueEntity dataValue)

            {

                // Uses TagDataValue, unlike ValueWriter, which uses TagIODataValue.
                if (dataValue.TagDataValue != null)

                    return dataValue.TagDataValue.MonitoredItemViewModel == this.MonitoredItem;



                return false;

            }

        }



        private sealed partial class ValueImporter

        {

            /// <summary>
            /// Holds the executer, the target monitored item, a column value, the execution context
            /// and an optional matcher; no methods are declared on the type here.
            /// </summary>
            public UFRecipeExecuter Executer;

            public MonitoredItemViewModel MonitoredItem;

            public string ColumnValue;

            public RecipeExecutionContext Context;

            public Func<UFDataValueEntity, bool> MatchDataValue;

        }

    }

}
