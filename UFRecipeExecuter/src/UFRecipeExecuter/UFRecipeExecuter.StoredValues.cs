/*
 * Recipe value commands (save, delete, export and import values) are checked here, wrapped in a
 * scope object and a RecipeCommandStep, and passed to EnqueueCommand. A command with missing
 * input, or one whose enqueue throws, instead sets an error flag on ExecutionState, logs a warning
 * or error, and resets the context's command tag. The class also builds DataTables from recipe and
 * group entity definitions, appends one linked row across every table of a dataset, and owns four
 * DataSets plus a ManualResetEvent that Dispose releases.
 */
using App.Recipes;
using DataReader.Extensions;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using UFRecipeExecutionContext;
using UFRecipeSettings.Helpers;
using UFRecipeSettings.UFRecipeModel;
using UFUAModel.Extensions;
using Utilities.Logger;

namespace UFRecipeExecuter
{
    /// <summary>
    /// Recipe Executer
    /// </summary>
    public partial class UFRecipeExecuter : IDisposable
    {
        /// <summary>
        /// The four datasets are owned by this instance; Dispose disposes each one that is non-null
        /// and then sets the field to null.
        /// </summary>
        private DataSet loadDataSet;

        private DataSet writeDataSet;

        private DataSet readDataSet;

        private DataSet importDataSet;

        /// <summary>
        /// manual resetevent
        /// </summary>
        private readonly ManualResetEvent resumeSignal;

        /// <summary>
        /// logger
        /// </summary>
        private static readonly ILog log = Logger.GetDestinationLog(LoggerDestination.UFRecipeExecuter);

        /// <summary>
        /// dispose state
        /// </summary>
        private bool disposed;

        /// <summary>
        /// checking state enumeration
        /// </summary>
        private static readonly Dictionary<string, RecipeCheckingStateEnum> checkingStates;

        /// <summary>
        /// static constructor
        /// </summary>
        static UFRecipeExecuter()
        {
            // Created once for the type, so every executer instance shares this one dictionary
            // keyed by string.
            checkingStates = new Dictionary<string, RecipeCheckingStateEnum>();
        }
        
        /// <summary>
        /// Execute On Getting new values
        /// </summary>
        /// <param name="c"></param>
        private void SaveValues(RecipeExecutionContext c)
        {
            // The scope holds the executer and the context so that its SaveValues method can be
            // handed to the command step as the action to run.
            ContextClosure scope = new ContextClosure();
            scope.Executer = this;
            scope.Context = c;
            // checks if command is in a valid state
            if (string.IsNullOrEmpty(c.Index) || c.Values == null || c.Values.Keys.Count == 0)
            {
                // Plain assignment replaces the whole ExecutionState with this single flag,
                // dropping any other flags, whereas the catch branch below keeps them.
                ExecutionState = RecipeExecutionStateEnum.ErrorOnSavingValues;
                log.WarnFormat(Properties.Resources.ExecutingCommandWarning, c.CommandType, RecipeDocument.Title);
                ResetCommandTag(c);
                return;
            }
            RecipeCommandStep step = new RecipeCommandStep(scope.Context, scope.SaveValues);
            try
            {
                EnqueueCommand(step);
            }
            catch (Exception err)
            {
                // Clearing and then setting the same bit leaves this error bit set and every other
                // flag unchanged; for example, a state holding only some other flag ends up
                // holding that flag plus ErrorOnSavingValues.
                ExecutionState &= ~RecipeExecutionStateEnum.ErrorOnSavingValues;
                ExecutionState |= RecipeExecutionStateEnum.ErrorOnSavingValues;
                log.Error(err.Message);
                // Only the two failure paths reset the command tag in this method; on success the
                // step is simply queued.
                ResetCommandTag(c);
            }
        }

        /// <summary>
        /// deletes values
        /// </summary>
        /// <param name="c"></param>
        private void DeleteValues(RecipeExecutionContext c)
        {
            DeleteValuesScope scope = new DeleteValuesScope();
            scope.Executer = this;
            scope.Context = c;
            // checks if command is in a valid state
            if (string.IsNullOrEmpty(c.Index))
            {
                ExecutionState = RecipeExecutionStateEnum.ErrorOnDeletingValues;
                log.WarnFormat(Properties.Resources.ExecutingCommandWarning, c.CommandType, RecipeDocument.Title);
                ResetCommandTag(c);
                return;
            }
            RecipeCommandStep step = new RecipeCommandStep(scope.Context, scope.DeleteValues);
            try
            {
                EnqueueCommand(step);
            }
            catch (Exception err)
            {
                ExecutionState &= ~RecipeExecutionStateEnum.ErrorOnDeletingValues;
                ExecutionState |= RecipeExecutionStateEnum.ErrorOnDeletingValues;
                log.Error(err.Message);
                ResetCommandTag(c);
            }
        }

        /// <summary>
        /// writes values in dataset
        /// </summary>
        /// <param name="rc"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private bool AddRecipeRow(DataSet rc, string index)
        {
            // One Guid is generated per call and written as the primary key of the new row in
            // every table, so all rows created by one call share the same key.
            Guid guid = Guid.NewGuid();

            try
            {
                DataRow row = null;

                // Tables are processed in collection order, and a row only gets a parent when the
                // recipe table came earlier. Example: with tables [Recipe, GroupA], the Recipe row
                // gets key G, the index and the UTC creation time, and the GroupA row gets key G
                // and that Recipe row as its parent.
                for (int i = 0; i < rc.Tables.Count; i++)
                {
                    // DataView.AddNew creates a pending row; it becomes part of the table only
                    // when EndEdit runs below.
                    DataRowView createRow = new DataView(rc.Tables[i]).AddNew();
                    createRow.BeginEdit();
                    if (rc.Tables[i].TableName == DataSetHelper.TableName(RecipeDocument.RecipeEntity))
                    {
                        row = createRow.Row;
                        // In the recipe table, the column named like the table holds the recipe
                        // index passed in; BuildDataTable marks that column unique, so a duplicate
                        // index throws here and the method returns false.
                        createRow.Row[rc.Tables[i].Columns[DataSetHelper.TableName(RecipeDocument.RecipeEntity)]] = index;
                        createRow.Row[rc.Tables[i].Columns[DataSetHelper.CreationDateTimeColumnName(RecipeDocument.RecipeEntity)]] = DateTime.UtcNow;
                    }
                    else if (row != null)
                    {
                        // SetParentRow without a relation argument relies on the dataset defining
                        // a relation between the two tables; if that fails, the exception is
                        // caught and the method returns false.
                        createRow.Row.SetParentRow(row);
                    }
                    createRow.Row[rc.Tables[i].PrimaryKey[0]] = guid;

                    DataTable table = createRow.Row.Table;
                    for (int j = 0; j < table.Columns.Count; j++)
                    {
                        // The first row of the table's DefaultView serves as the template for
                        // copying. When the table has no rows yet, nothing is copied and every
                        // column keeps its DefaultValue.
                        if (rc.Tables[i].DefaultView.Count == 0)
                        {
                            continue;
                        }
                        // Key, index, creation time and activation time are skipped so the values
                        // set above stay in place; the activation time stays at its column
                        // default.
                        if (table.PrimaryKey.Contains(table.Columns[j]))
                        {
                            continue;
                        }
                        if (table.TableName == DataSetHelper.TableName(RecipeDocument.RecipeEntity)
                            && table.Columns[j].ColumnName == DataSetHelper.TableName(RecipeDocument.RecipeEntity))
                        {
                            continue;
                        }
                        if (table.Columns[j].ColumnName == DataSetHelper.CreationDateTimeColumnName(RecipeDocument.RecipeEntity))
                        {
                            continue;
                        }
                        if (table.Columns[j].ColumnName == DataSetHelper.ActivationDateTimeColumnName(RecipeDocument.RecipeEntity))
                        {
                            continue;
                        }

                        // Values are copied by column ordinal from the first row in DefaultView
                        // order, so any sort applied to that view changes which row serves as the
                        // template.
                        createRow.Row[j] = rc.Tables[i].DefaultView[0].Row[j];
                    }
                    createRow.EndEdit();
                }
                // True means every table received its new row. Any exception, such as a unique or
                // length violation, returns false, and rows already committed by EndEdit in
                // earlier tables stay in the dataset.
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// exports values to a file
        /// </summary>
        /// <param name="c"></param>
        private void ExportValues(RecipeExecutionContext c)
        {
            ExecutionScope scope = new ExecutionScope();
            scope.Executer = this;
            scope.Context = c;
            // checks if command is in a valid state
            if (string.IsNullOrEmpty(c.Index) || string.IsNullOrEmpty(c.FilePathName))
            {
                ExecutionState = RecipeExecutionStateEnum.ErrorOnExportingValues;
                log.WarnFormat(Properties.Resources.ExecutingCommandWarning, c.CommandType, RecipeDocument.Title);
                ResetCommandTag(c);
                return;
            }
            RecipeCommandStep step = new RecipeCommandStep(scope.Context, scope.ExportValues);
            try
            {
                EnqueueCommand(step);
            }
            catch (Exception err)
            {
                ExecutionState &= ~RecipeExecutionStateEnum.ErrorOnExportingValues;
                ExecutionState |= RecipeExecutionStateEnum.ErrorOnExportingValues;
                log.Error(err.Message);
                ResetCommandTag(c);
            }
        }

        /// <summary>
        /// imports values from a file
        /// </summary>
        /// <param name="c"></param>
        private void ImportValues(RecipeExecutionContext c)
        {
            DataValueHandlerScope scope = new DataValueHandlerScope();
            scope.Executer = this;
            scope.Context = c;
            // checks if command is in a valid state
            if (string.IsNullOrEmpty(c.Index) || string.IsNullOrEmpty(c.FilePathName))
            {
                ExecutionState = RecipeExecutionStateEnum.ErrorOnImportingValues;
                log.WarnFormat(Properties.Resources.ExecutingCommandWarning, c.CommandType, RecipeDocument.Title);
                ResetCommandTag(c);
                return;
            }
            RecipeCommandStep step = new RecipeCommandStep(scope.Context, scope.ImportValues);
            try
            {
                EnqueueCommand(step);
            }
            catch (Exception err)
            {
                ExecutionState &= ~RecipeExecutionStateEnum.ErrorOnImportingValues;
                ExecutionState |= RecipeExecutionStateEnum.ErrorOnImportingValues;
                log.Error(err.Message);
                ResetCommandTag(c);
            }
        }

        /// <summary>
        /// builds a data table for a recipe or group entity
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        private DataTable BuildDataTable(object entity)
        {
            // Every table gets a single-column primary key whose name and type come from
            // DataSetHelper; the key is non-null and unique.
            DataTable table = new DataTable(DataSetHelper.TableName(entity));
            DataColumn[] primaryKey = new DataColumn[1];
            DataColumn keyColumn = new DataColumn()
            {
                ColumnName = DataSetHelper.PrimaryKeyName(entity),
                DataType = DataSetHelper.PrimaryKeyType(entity),
                AllowDBNull = false,
                Unique = true,
                ColumnMapping = MappingType.Element
            };
            table.Columns.Add(keyColumn);
            primaryKey[0] = keyColumn;
            table.PrimaryKey = primaryKey;

            // Recipe entities get three extra columns: a unique string index limited to
            // recipe.MaxLength, and nullable creation and activation DateTime columns.
            UFRecipeEntity recipe = entity as UFRecipeEntity;
            if (recipe != null)
            {
                table.Columns.Add(new DataColumn()
                {
                    ColumnName = DataSetHelper.ColumnName(recipe),
                    DataType = typeof(string),
                    AllowDBNull = false,
                    Unique = true,
                    MaxLength = recipe.MaxLength,
                    ColumnMapping = MappingType.Element
                });
                table.Columns.Add(new DataColumn()
                {
                    ColumnName = DataSetHelper.CreationDateTimeColumnName(recipe),
                    DataType = typeof(DateTime),
                    AllowDBNull = true,
                    Unique = false,
                    ColumnMapping = MappingType.Element
                });
                table.Columns.Add(new DataColumn()
                {
                    ColumnName = DataSetHelper.ActivationDateTimeColumnName(recipe),
                    DataType = typeof(DateTime),
                    AllowDBNull = true,
                    Unique = false,
                    ColumnMapping = MappingType.Element
                });
            }

            // Only recipe and group entities contribute value columns; any other entity type
            // yields a table with just the key column.
            List<UFDataValueEntity> dataValues = new List<UFDataValueEntity>();
            if (entity is UFRecipeEntity)
            {
                dataValues.AddRange((entity as UFRecipeEntity).DataValues);
            }
            else if (entity is UFGroupEntity)
            {
                dataValues.AddRange((entity as UFGroupEntity).DataValues);
            }

            foreach (UFDataValueEntity dataValue in dataValues)
            {
                // Each data value becomes one column named by DataValueName, so two values with
                // the same name cause DataColumnCollection.Add to throw a DuplicateNameException.
                DataColumn column = new DataColumn()
                {
                    ColumnName = dataValue.DataValueName,
                    DataType = DataTypeExtensions.ToNetType(dataValue.DataType)
                };
                // A length limit applies only to variable-length types that have a UFRecipeAss; -1
                // is the DataColumn value for no limit.
                column.MaxLength = DataTypeExtensions.IsVariableLenght(dataValue.DataType) && dataValue.UFRecipeAss != null
                    ? dataValue.UFRecipeAss.MaxLength
                    : -1;
                column.AllowDBNull = dataValue.AllowNull;
                // The stored default is converted to the column's .NET type, because DataColumn
                // rejects a DefaultValue whose type does not match its DataType.
                column.DefaultValue = TypeExtensions.ChangeType(dataValue.DefaultValue, DataTypeExtensions.ToNetType(dataValue.DataType), !dataValue.AllowNull);
                column.ColumnMapping = MappingType.Element;
                column.Caption = dataValue.Description;
                table.Columns.Add(column);
            }
            return table;
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // The flag is set before any cleanup, so a second call returns at once instead of
            // stopping and disposing twice.
            if (disposed)
            {
                return;
            }
            disposed = true;
            // Execution is stopped before the wait handle and the datasets are released.
            Stop();
            StopExecutionTask();
            resumeSignal.Dispose();
            if (writeDataSet != null)
            {
                writeDataSet.Dispose();
            }
            // Fields are set to null after disposal, so later code finds null rather than a
            // disposed dataset.
            writeDataSet = null;
            if (readDataSet != null)
            {
                readDataSet.Dispose();
            }
            readDataSet = null;
            if (importDataSet != null)
            {
                importDataSet.Dispose();
            }
            importDataSet = null;
            if (loadDataSet != null)
            {
                loadDataSet.Dispose();
            }
            loadDataSet = null;
        }
    }
}
