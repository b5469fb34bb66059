/*
 * Imports recipe values from a semicolon-separated export file into a freshly built data set and
 * then registers monitored-item bindings for the recipe's tag and address values. Import first
 * checks for tag or address values and ends early when none exist. It then locates or adds the
 * recipe row keyed by the context index and reads the file group by group, in the data set's own
 * table order. Polling is stopped while bindings are added to the shared contextsById dictionary
 * under its lock, then restarted. Any exception clears the Executing flag, sets
 * ErrorOnImportingValues, logs the message and resets the command tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using UFRecipeSettings.UFRecipeModel;
using UFRecipeExecutionContext;
using log4net;
using OPCUAViewModel;
using Opc.Ua;
using UFRecipeSettings.Helpers;
using Opc.Ua.Client;
using System.Data;
using System.IO;
using UFRecipeExecuter.Properties;
using System.Collections.Concurrent;
using DataReader.Extensions;
using OpcUaRecipeBinding;

namespace UFRecipeExecuter
{
    public partial class UFRecipeExecuter : IDisposable
    {
        private void Import(RecipeExecutionContext context)
        {
            const string SEPARATOR = ";";

            List<UFDataValueEntity> tagdataValues = null;
            DataSet ds;
            DataView dv;
            Guid recipeInstanceId = Guid.Empty;

            ExecutionState = RecipeExecutionStateEnum.ImportingValues;

            ApplyDataValues(RecipeDocument.RecipeEntity);

            tagdataValues = RecipeDocument.RecipeEntity.GetFlatDataValuesCollection().
                Where(d => d.TagType == DataValueTypeEnum.Tag || d.TagType == DataValueTypeEnum.Address).
                ToList();

            // With no tag or address values there is nothing to bind, so execution is marked
            // finished and the command tag is reset before any file access.
            if (tagdataValues.Count <= 0)
            {
                ExecutionState &= ~RecipeExecutionStateEnum.Executing;
                ResetCommandTag(context);
                return;
            }

            try
            {
                // The previous import data set is disposed before being replaced, so only one
                // import data set is held at a time.
                if (importDataSet != null)
                {
                    importDataSet.Dispose();
                }

                importDataSet = CreateDataSet(true);

                ds = importDataSet;

                // Single quotes in the index are doubled so the value stays inside the quoted
                // literal of the row filter expression.
                dv = new DataView(ds.Tables[DataSetHelper.TableName(RecipeDocument.RecipeEntity)],
                    string.Format(Constracts.FilterByGuidTemplate, DataSetHelper.ColumnName(RecipeDocument.RecipeEntity), context.Index?.Replace("'", "''")),
                    string.Empty, DataViewRowState.CurrentRows);

                if (dv.Count == 0)
                {
                    if (!AddRecipeRow(ds, context.Index))
                    {
                        throw new InvalidOperationException("Unable to add the recipe row.");
                    }
                }

                // The DataView is live, so a row added by AddRecipeRow appears here if it matches
                // the filter; a count still at zero ends the import silently.
                if (dv.Count <= 0)
                {
                    return;
                }

                if (!Guid.TryParse(dv[0].Row[DataSetHelper.PrimaryKeyName(RecipeDocument.RecipeEntity)].ToString(), out recipeInstanceId))
                {
                    return;
                }

                using (StreamReader sr = new StreamReader(context.FilePathName))
                {
                    string primaryKeyPropertyName = DataSetHelper.PrimaryKeyName(RecipeDocument.RecipeEntity);
                    string recipeName = RecipeDocument.RecipeEntity.Name;
                    string[] headers = null;
                    string[] items = null;
                    StringBuilder sbRow;
                    StringBuilder sbHeaders;
                    int tableIndex ;

                    // The file's first line is skipped; the second must contain the recipe header
                    // formatted with this recipe's name, otherwise the import fails through the
                    // catch block.
                    sr.ReadLine();

                    if (!sr.ReadLine().Contains(string.Format(Resources.ExportRecipeHeader, recipeName)))
                    {
                        throw new InvalidDataException(string.Format(Resources.ExportRecipeHeader, recipeName));
                    }

                    sr.ReadLine();

                    sbHeaders = new StringBuilder();
                    sbRow = new StringBuilder();

                    tableIndex = 0;

                    // Each table consumes five lines: a skipped line, the group header naming the
                    // table, another skipped line, the header row and the value row.
                    while (tableIndex < ds.Tables.Count)
                    {
                        dv = new DataView(ds.Tables[tableIndex]);

                        // Rows are selected by comparing each table's own primary key column with
                        // the recipe instance Guid.
                        dv.RowFilter = string.Format(Constracts.FilterByGuidTemplate, dv.Table.PrimaryKey[0].ColumnName, recipeInstanceId);
                        dv.RowStateFilter = DataViewRowState.CurrentRows;

                        sr.ReadLine();

                        if (!sr.ReadLine().Contains(string.Format(Resources.ExportGroupHeader, dv.Table.TableName)))
                        {
                            throw new InvalidDataException(string.Format(Resources.ExportGroupHeader, dv.Table.TableName));
                        }

                        sr.ReadLine();

                        sbHeaders.Append(sr.ReadLine());
                        sbRow.Append(sr.ReadLine());

                        headers = sbHeaders.ToString().Split(SEPARATOR.ToCharArray());
                        items = sbRow.ToString().Split(SEPARATOR.ToCharArray());

                        // Values are matched by position: with headers "A;B;C" and values "1;2;3",
                        // column B receives "2" converted to its data type. A value row shorter
                        // than the header row makes ElementAt throw, which ends the import in the
                        // catch block.
                        foreach (DataRowView drv in dv)
                        {
                            foreach (DataColumn column in drv.Row.Table.Columns)
                            {
                                if (column.ColumnName == primaryKeyPropertyName)
                                {
                                    continue;
                                }

                                if (column.ColumnName == recipeName)
                                {
                                    continue;
                                }

                                // The primary key, the column named after the recipe and DateTime
                                // columns are never overwritten from the file.
                                if (column.DataType == typeof(DateTime))
                                {
                                    continue;
                                }

                                if (headers.Contains(column.ColumnName))
                                {
                                    string val = items.ElementAt(Array.IndexOf(headers, column.ColumnName));

                                    drv[column.ColumnName] = val.ChangeType(column.DataType, true);
                                }
                            }
                        }

                        // The builders are cleared so the next table's header and value lines are
                        // not appended to this table's lines.
                        sbHeaders.Clear();
                        sbRow.Clear();

                        tableIndex++;
                    }
                }

                // Polling is stopped while bindings are added and restarted once the lock is
                // released.
                StopPollTimer();

                bool monitor = false;

                try
                {
                    Monitor.Enter(contextsById, ref monitor);

                    // Only node ids not yet in the dictionary get a new binding, so repeated
                    // imports do not replace existing bindings.
                    tagdataValues.ForEach(datavalue =>
                    {
                        if (!contextsById.ContainsKey(datavalue.NodeId))
                        {
                            contextsById.Add(datavalue.NodeId,
                                new MonitoredItemBinding(this,
                                datavalue.TagDataValue, OnMonitoredItemChanged, context));
                        }
                    });
                }
                finally
                {
                    if (monitor)
                    {
                        Monitor.Exit(contextsById);
                    }
                }

                StartPollTimer();
            }
            catch (Exception ex)
            {
                ExecutionState &= ~RecipeExecutionStateEnum.Executing;

                ExecutionState |= RecipeExecutionStateEnum.ErrorOnImportingValues;

                log.Error(ex.Message);

                ResetCommandTag(context);
            }
        }
    }
}
