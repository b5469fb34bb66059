/*
 * Keeps a recipe's database in step with its in-memory DataSet. It rolls back pending row edits,
 * stamps activation times and writes them, and checks or creates the database and its tables
 * before use. Each check records its progress in the checkingStates map, keyed by the recipe
 * document's full path. Every read and write of that map takes a Monitor lock on the map itself,
 * so CheckState can be read while a check runs on another thread. Changing ExecutionState runs
 * UpdateState and then raises a state-changed event.
 */
using DataReader;
using DataWriter;
using Opc.Ua;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Timers;
using UFInterfaces;
using UFRecipeExecutionContext;
using UFRecipeSettings.Documents;
using UFRecipeSettings.Helpers;
using LanroTix.ComponentService;
using UFUAModel;
using Utilities;


namespace UFRecipeExecuter
{
    public partial class UFRecipeExecuter : IDisposable
    {
        /// <summary>
        /// Reject the update data
        /// </summary>
        /// <param name="dataSet">the dataset have modified</param>
        /// <param name="guid">if not empty, will only update the specified row</param>
        public void RejectUpdateData(DataSet dataSet, Guid guid)
        {
            // The writer is opened once and disposed after all tables are processed, so every
            // table's activation-time write uses the same writer.
            using (DataSetWriter writter = new DataSetWriter(this.dataProvider, this.connectionString))
            {
                // Tables are visited from the last index down to the first.
                for (int index = dataSet.Tables.Count - 1; index >= 0; index--)
                {
                    DataView dataView = new DataView(dataSet.Tables[index]);
                    string rowsFilter = null;
                    // With Guid.Empty the filter stays null and becomes an empty RowFilter, so
                    // every row in the table is included.
                    if (guid != Guid.Empty)
                    {
                        // The filter uses the first primary-key column, so the table needs a
                        // primary key or PrimaryKey[0] throws.
                        rowsFilter = string.Format(Constracts.FilterByGuidTemplate, dataView.Table.PrimaryKey[0].ColumnName, guid);
                    }
                    dataView.RowFilter = rowsFilter ?? string.Empty;
                    // Rejecting a Deleted row restores it, and rejecting an Added row removes it
                    // from the table. Each row state is handled through its own RowStateFilter
                    // pass.
                    dataView.RowStateFilter = DataViewRowState.Deleted;
                    foreach (var item in dataView)
                    {
                        ((DataRowView)item).Row.RejectChanges();
                    }

                    dataView.RowFilter = rowsFilter ?? string.Empty;
                    dataView.RowStateFilter = DataViewRowState.Added;
                    foreach (var item in dataView)
                    {
                        ((DataRowView)item).Row.RejectChanges();
                    }

                    dataView.RowFilter = rowsFilter ?? string.Empty;
                    // Modified rows are sent to the writer first with only the activation-time
                    // column listed. Only after that are their in-memory edits rolled back.
                    dataView.RowStateFilter = DataViewRowState.ModifiedCurrent;
                    List<string> dataColumns = new List<string>
                    {
                        DataSetHelper.ActivationDateTimeColumnName(this.RecipeDocument.RecipeEntity)
                    };
                    writter.UpdateRows(dataView, dataColumns, false);
                    foreach (var item in dataView)
                    {
                        ((DataRowView)item).Row.RejectChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Update the activation time
        /// </summary>
        /// <param name="dataSet">the dataset need be updated</param>
        public void UpdateActivationTime(DataSet dataSet)
        {
            // Guid.Empty means no row filter, so every row of the recipe's table is stamped.
            this.UpdateActivationTime(dataSet, Guid.Empty);
        }

        /// <summary>
        /// Update the activation time
        /// </summary>
        /// <param name="dataSet">the dataset need be updated</param>
        /// <param name="guid">if not empty, will only update the specified row</param>
        public void UpdateActivationTime(DataSet dataSet, Guid guid)
        {
            using (DataSetWriter writter = new DataSetWriter(this.dataProvider, this.connectionString))
            {
                // Only the table named after the recipe entity is touched, unlike
                // RejectUpdateData, which walks all tables.
                DataView dataView = new DataView(dataSet.Tables[DataSetHelper.TableName(this.RecipeDocument.RecipeEntity)]);
                string rowsFilter = null;
                if (guid != Guid.Empty)
                {
                    rowsFilter = string.Format(Constracts.FilterByGuidTemplate, dataView.Table.PrimaryKey[0].ColumnName, guid);
                }

                string timeColumnName = DataSetHelper.ActivationDateTimeColumnName(this.RecipeDocument.RecipeEntity);
                List<string> dataColumns = new List<string>
                {
                    timeColumnName
                };
                dataView.RowFilter = rowsFilter ?? string.Empty;
                // The default RowStateFilter is CurrentRows, so each visible row gets the same UTC
                // stamp. A stamped Unchanged row becomes Modified, and an Added row stays Added.
                foreach (var item in dataView)
                {
                    ((DataRowView)item)[timeColumnName] = DateTime.UtcNow;
                }
                // OriginalRows counts Unchanged, Modified and Deleted rows but not Added ones. If
                // the filtered rows are all new, the count is 0 and nothing is written, so the new
                // stamps stay only in memory.
                dataView.RowStateFilter = DataViewRowState.OriginalRows;
                if (dataView.Count > 0)
                {
                    // The view switches back to current values before writing, so the writer sees
                    // the new timestamps.
                    dataView.RowStateFilter = DataViewRowState.CurrentRows;
                    writter.UpdateRows(dataView, dataColumns, false);
                    // AcceptChanges makes the written timestamps the rows' original values, so
                    // they no longer show as pending edits.
                    foreach (var item in dataView)
                    {
                        ((DataRowView)item).Row.AcceptChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Check the database
        /// </summary>
        public void CheckAndVerifyDatabase(bool clear = false)
        {
            // Runs the check with a token that cannot be cancelled.
            this.CheckAndVerifyDatabase(CancellationToken.None, clear);
        }

        /// <summary>
        /// Check the database
        /// </summary>
        public void CheckAndVerifyDatabase(CancellationToken token, bool clear = false)
        {
            // Fails before any state is recorded, so a missing provider or connection string
            // leaves CheckState unchanged.
            if (string.IsNullOrEmpty(this.dataProvider) || string.IsNullOrEmpty(this.connectionString))
            {
                throw new InvalidOperationException(string.Format(Properties.Resources.InvalidConnectionString, this.RecipeDocument.RecipeEntity.Name));
            }
            bool _lockTaken = false;
            DataSet ds = null;
            try
            {
                try
                {
                    // Marks the document as Checking under the lock, so CheckState readers see the
                    // check begin.
                    Monitor.Enter(checkingStates, ref _lockTaken);
                    checkingStates[this.RecipeDocument.FullPath] = RecipeCheckingStateEnum.Checking;
                }
                finally
                {
                    if (_lockTaken)
                    {
                        Monitor.Exit(checkingStates);
                    }
                }

                ds = this.CreateDataSet(token, false);

                using (DataSetWriter writter = new DataSetWriter(this.dataProvider, this.connectionString))
                {
                    // If the connection cannot be opened, the database is created first and then
                    // opened. A failure here is caught by the outer catch.
                    if (!writter.TryOpenConnection())
                    {
                        writter.CreateDataBase();
                        writter.OpenConnection();
                    }

                    if (clear)
                    {
                        // The try wraps the whole loop, so the first table that fails to drop
                        // stops the remaining drops. That error is discarded and table checking
                        // still runs.
                        try
                        {
                            foreach (DataTable item in ds.Tables)
                            {
                                writter.RemoveTable(item.TableName);
                            }
                        }
                        catch
                        {
                        }
                    }

                    try
                    {
                        // SkipCheckColumnsType from the recipe entity is passed through to the
                        // table check.
                        writter.CheckTables(ds, token, this.RecipeDocument.RecipeEntity.SkipCheckColumnsType);
                    }
                    catch (Exception ex)
                    {
                        // Any table-check error is rethrown as InvalidOperationException, with the
                        // recipe name and the inner message. Constracts.NewLine markers in the
                        // resource text are turned into real line breaks.
                        throw new InvalidOperationException(string.Format(Properties.Resources.CheckTableFailed.Replace(Constracts.NewLine, Environment.NewLine), this.RecipeDocument.RecipeEntity.RecipeName, ex.Message));
                    }

                }
            }
            catch (Exception ex)
            {
                _lockTaken = false;
                try
                {
                    Monitor.Enter(checkingStates, ref _lockTaken);
                    // Error is recorded before rethrowing, and the finally block below leaves it
                    // in place.
                    checkingStates[this.RecipeDocument.FullPath] = RecipeCheckingStateEnum.Error;
                }
                finally
                {
                    if (_lockTaken)
                    {
                        Monitor.Exit(checkingStates);
                    }
                }
                throw ex;
            }
            finally
            {
                // The DataSet from CreateDataSet is disposed whether the check succeeded or
                // failed.
                if (ds != null)
                {
                    ds.Dispose();
                }
                _lockTaken = false;
                try
                {
                    Monitor.Enter(checkingStates, ref _lockTaken);
                    // A check still marked Checking ends as None; an Error set just above stays
                    // for the caller to see.
                    if (!checkingStates.TryGetValue(this.RecipeDocument.FullPath, out RecipeCheckingStateEnum state) || state == RecipeCheckingStateEnum.Checking)
                        checkingStates[this.RecipeDocument.FullPath] = RecipeCheckingStateEnum.None;
                }
                finally
                {
                    if (_lockTaken)
                    {
                        Monitor.Exit(checkingStates);
                    }
                }
            }

            //Checked
            _lockTaken = false;
            try
            {
                // Reached only on success. The state then goes Checking, then None in the finally
                // block, then Checked, so a reader can briefly see None between the two steps.
                Monitor.Enter(checkingStates, ref _lockTaken);
                checkingStates[this.RecipeDocument.FullPath] = RecipeCheckingStateEnum.Checked;
            }
            finally
            {
                if (_lockTaken)
                {
                    Monitor.Exit(checkingStates);
                }
            }
        }

        public UFRecipeDocument RecipeDocument
        {
            get => this.recipeDocument;
            private set => this.recipeDocument = value;
        }

        /// <summary>
        /// Check state
        /// </summary>
        public RecipeCheckingStateEnum CheckState
        {
            // A document path with no entry yet reads as None.
            get
            {
                RecipeCheckingStateEnum retVal = RecipeCheckingStateEnum.None;
                bool _lockTaken = false;
                try
                {
                    Monitor.Enter(checkingStates, ref _lockTaken);
                    if (checkingStates.ContainsKey(this.RecipeDocument.FullPath))
                    {
                        retVal = checkingStates[this.RecipeDocument.FullPath];
                    }
                    else
                    {
                        retVal = RecipeCheckingStateEnum.None;
                    }
                }
                finally
                {
                    if (_lockTaken)
                    {
                        Monitor.Exit(checkingStates);
                    }
                }
                return retVal;
            }
        }

        internal ILanroTixManager LanroTixService
        {
            get
            {
                if (this.lanroTixManager == null)
                {
                    // The LanroTix manager is looked up on first use and cached, but a null result
                    // is not cached, so the lookup repeats on the next call.
                    this.lanroTixManager = this.RecipeDocument.GetService(typeof(ILanroTixManager)) as ILanroTixManager;
                }
                return this.lanroTixManager;
            }
        }

        /// <summary>
        /// Setting the current value again does nothing: no UpdateState call and no event.
        /// Otherwise the field is stored first, so UpdateState sees the new value, and then the old
        /// and new states are raised.
        /// </summary>
        RecipeExecutionStateEnum ExecutionState
        {
            get => this.executionState;
            set
            {
                if (this.executionState == value)
                {
                    return;
                }

                RecipeExecutionStateEnum oldState = this.executionState;
                this.executionState = value;
                this.UpdateState();
                this.RaiseStateChanged(oldState, value);
            }
        }
    }
}
