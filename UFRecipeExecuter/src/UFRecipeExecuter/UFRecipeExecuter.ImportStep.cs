/*
 * Imports recipe values into OPC UA monitored items from an in-memory DataSet and tracks when a
 * batch of imports has finished. ValueImporter finds the flat data value bound to its monitored
 * item and looks up the recipe row whose column matches ColumnValue. It then reads that value by
 * the row's guid key from the value's own table and writes it, or the default, to the item. Each
 * call then removes the item's binding from the shared contextsById map under a lock, and the call
 * that empties the map closes out the import. ConnectionTaskState carries the arguments for a
 * database check, and CommandExecuteState holds the fields for one command run.
 */
namespace UFRecipeExecuter
{
    using DataReader;
    using DataReader.Extensions;
    using DocumentManager.ComponentService;
    using Opc.Ua;
    using OpcUaRecipeBinding;
    using OPCUAUtilities;
    using OPCUAViewModel;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;
    using System.Threading;
    using UFInterfaces;
    using UFRecipeExecutionContext;
    using UFRecipeSettings.Helpers;
    using UFRecipeSettings.UFRecipeModel;
    using UFUAModel.Extensions;

    public partial class UFRecipeExecuter : IDisposable
    {
        private sealed partial class ValueImporter
        {
            internal void ImportRecipeValues()
            {
                // The match predicate is cached in MatchDataValue on first use; with no bound data
                // value the method returns before touching contextsById.
                var dataValue = this.Executer.RecipeDocument.RecipeEntity.GetFlatDataValuesCollection().Where(this.MatchDataValue ?? (this.MatchDataValue = this.MatchesMonitoredItem)).FirstOrDefault();
                if (dataValue == null)
                    return;

                try
                {
                    var dataSet = this.Executer.importDataSet;
                    if (dataSet == null)
                        throw new InvalidOperationException(String.Format(global::UFRecipeExecuter.Properties.Resources.RecipeNotInizializedError, this.Executer.RecipeDocument.RecipeEntity.Name));

                    // Single quotes in ColumnValue are doubled so the filter literal stays valid,
                    // e.g. O'Brien becomes O''Brien; a null ColumnValue yields an empty literal.
                    var dataView = new DataView(dataSet.Tables[DataSetHelper.TableName(this.Executer.RecipeDocument.RecipeEntity)], $"{DataSetHelper.ColumnName(this.Executer.RecipeDocument.RecipeEntity)} = '{this.ColumnValue?.Replace("'", "''")}'", String.Empty, DataViewRowState.CurrentRows);

                    // The default is converted to the .NET type of the value's data type and is
                    // written when no recipe row matches or the stored cell is DBNull.
                    var defaultValue = TypeExtensions.ChangeType(dataValue.DefaultValue, dataValue.DataType.ToNetType(), true);

                    if (dataView.Count > 0)
                    {
                        Guid guid = Guid.Empty;
                        // If the primary key does not parse as a guid, nothing is written for this
                        // item.
                        if (Guid.TryParse(dataView[0].Row[DataSetHelper.PrimaryKeyName(this.Executer.RecipeDocument.RecipeEntity)].ToString(), out guid))
                        {
                            var tableName = DataSetHelper.TableName(dataValue);
                            var valuesView = new DataView(dataSet.Tables[tableName]);
                            valuesView.RowFilter = $"{valuesView.Table.PrimaryKey[0].ColumnName} = '{guid}'";
                            var value = valuesView.Count > 0 ? valuesView[0].Row[DataSetHelper.ColumnName(dataValue)] : defaultValue;
                            this.MonitoredItem.WriteValue(value != DBNull.Value ? value : defaultValue);
                        }
                    }
                    else
                        this.MonitoredItem.WriteValue(defaultValue);
                }
                catch (Exception ex)
                {
                    // Failures are recorded as a state flag instead of being rethrown, so the
                    // binding cleanup below still runs.
                    this.Executer.ExecutionState |= RecipeExecutionStateEnum.ErrorOnImportingValues;
                    UFRecipeExecuter.log.Error(ex.Message);
                }

                var removed = false;
                MonitoredItemBinding binding = null;
                var contexts = this.Executer.contextsById;

                try
                {
                    // The lock is taken inside the try, and the finally checks IsEntered, so Exit
                    // is only called when the lock is actually held.
                    Monitor.Enter(contexts);
                    if (this.Executer.contextsById.ContainsKey(dataValue.NodeId))
                    {
                        binding = this.Executer.contextsById[dataValue.NodeId];
                        this.Executer.contextsById.Remove(dataValue.NodeId);
                    }
                    // This is true whenever the map ends up empty, even if this item's key was
                    // absent, so whichever call finds it empty finishes the import.
                    removed = this.Executer.contextsById.Count == 0;
                }
                finally
                {
                    if (Monitor.IsEntered(contexts))
                        Monitor.Exit(contexts);
                }

                // The binding is disposed after the lock is released, keeping the locked section
                // short.
                if (binding != null)
                    binding.Dispose();

                if (removed)
                {
                    this.Executer.ExecutionState = this.Executer.ExecutionState & ~RecipeExecutionStateEnum.ImportingValuesFromOpcUa;
                    // Success is set only if no import in this batch raised the error flag.
                    if ((this.Executer.ExecutionState & RecipeExecutionStateEnum.ErrorOnImportingValues) != RecipeExecutionStateEnum.ErrorOnImportingValues)
                        this.Executer.ExecutionState |= RecipeExecutionStateEnum.SuccessfullImportValues;
                    this.Executer.ResetCommandTag(this.Context);
                }
            }

            internal bool MatchesMonitoredItem(UFDataValueEntity dataValue)
            {
                // This is a reference comparison against the importer's own monitored item.
                return dataValue.TagDataValue != null && dataValue.TagDataValue.MonitoredItemViewModel == this.MonitoredItem;
            }
        }

        private sealed class ConnectionTaskState
        {
            public UFRecipeExecuter Owner;
            public Boolean ForceVerify;

            internal void VerifyDatabase()
            {
                try
                {
                    this.Owner.CheckAndVerifyDatabase(this.Owner.cancellationSource.Token, this.ForceVerify);
                }
                finally
                {
                    // The finally clears verificationTask whether the check completes or throws,
                    // so a later check can start.
                    this.Owner.verificationTask = null;
                }
            }
        }

        private sealed partial class CommandExecuteState
        {
            public UFRecipeExecuter Executer;
            public IDocument Document;
            public RecipeExecutionContext Context;
            public Action<UFDataValueEntity> ValueAction;
        }
    }
}
