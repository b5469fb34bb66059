/*
 * Exports one recipe's values to a semicolon-separated text file. It finds the recipe row whose
 * entity column matches Ctx.Index and reads that row's Guid key. For every table in the data set,
 * it writes the rows keyed by that Guid as a group header, a line of column names and a line of
 * values. Progress and outcome are reported through ExecutionState flags, and the command tag is
 * reset whichever way the export ends.
 */
using System;
using System.Text;
using UFRecipeExecutionContext;
using UFRecipeSettings.Helpers;

namespace UFRecipeExecuter
{
    using global::UFRecipeExecuter.Properties;
    using System.Data;
    using System.IO;

    public partial class UFRecipeExecuter : IDisposable
    {
        private void Export(RecipeExecutionContext Ctx)
        {
            // This is a plain assignment, not an OR, so any flags set earlier are replaced by
            // ExportingValues alone for the length of the export.
            ExecutionState = RecipeExecutionStateEnum.ExportingValues;
            try
            {
                using (DataSet Values = CreateDataSet(true))
                {
                    // Single quotes in Ctx.Index are doubled so the value stays one string literal
                    // inside the DataView filter expression.
                    DataView View = new DataView(
                        Values.Tables[DataSetHelper.TableName(RecipeDocument.RecipeEntity)],
                        string.Format(Constracts.FilterByGuidTemplate, DataSetHelper.ColumnName(RecipeDocument.RecipeEntity), Ctx.Index?.Replace("'", "''")),
                        string.Empty, DataViewRowState.CurrentRows);

                    if (View.Count == 0)
                    {
                        // This is caught below and turned into the ErrorOnExportingValues flag;
                        // nothing reaches the caller.
                        throw new InvalidOperationException(Resources.ExportRowNotLoaded);
                    }

                    Guid Guid = Guid.Empty;

                    // If the key text does not parse as a Guid, no file is written, yet execution
                    // still falls through to the success flags.
                    if (Guid.TryParse(View[0].Row[DataSetHelper.PrimaryKeyName(RecipeDocument.RecipeEntity)].ToString(), out Guid))
                    {
                        // The StreamWriter(string) constructor creates the file or overwrites an
                        // existing one.
                        using (StreamWriter Writer = new StreamWriter(Ctx.FilePathName))
                        {
                            StringBuilder RecHeadersBuffer;

                            StringBuilder ValuesBuffer;

                            string RowFilter;

                            string PrimaryKeyColumnName = DataSetHelper.PrimaryKeyName(RecipeDocument.RecipeEntity);

                            string RecEntityName = RecipeDocument.RecipeEntity.Name;

                            Writer.WriteLine(Resources.ExportColumnHeader);

                            Writer.WriteLine(string.Format(Resources.ExportRecipeHeader, RecEntityName));

                            Writer.WriteLine(Resources.ExportColumnHeader);

                            RecHeadersBuffer = new StringBuilder();
                            ValuesBuffer = new StringBuilder();

                            for (int i = 0; i < Values.Tables.Count; i++)
                            {
                                DataView DataView = new DataView(Values.Tables[i]);

                                // Each table must have a primary key; otherwise PrimaryKey[0]
                                // throws, and the catch block records an export error.
                                RowFilter = string.Format(Constracts.FilterByGuidTemplate, DataView.Table.PrimaryKey[0].ColumnName, Guid);

                                DataView.RowFilter = RowFilter;

                                DataView.RowStateFilter = DataViewRowState.CurrentRows;

                                Writer.WriteLine();

                                Writer.WriteLine(string.Format(Resources.ExportGroupHeader, DataView.Table.TableName));

                                Writer.WriteLine();

                                foreach (DataRowView Row in DataView)
                                {
                                    foreach (DataColumn Column in Row.Row.Table.Columns)
                                    {
                                        // DateTime columns, the recipe key and the entity-name
                                        // column are all left out of the export, so their headers
                                        // and values never appear.
                                        if (Column.DataType == typeof(DateTime))
                                        {
                                            continue;
                                        }

                                        if (Column.ColumnName == PrimaryKeyColumnName)
                                        {
                                            continue;
                                        }

                                        if (Column.ColumnName == RecEntityName)
                                        {
                                            continue;
                                        }

                                        if (RecHeadersBuffer.Length > 0)
                                        {
                                            RecHeadersBuffer.Append(';');
                                        }

                                        RecHeadersBuffer.Append(Column.ColumnName);

                                        // Invariant culture keeps number formats such as decimal
                                        // points the same on any machine, and a DBNull value
                                        // becomes an empty field.
                                        string ColumnValue = Convert.ToString(Row[Column.ColumnName], System.Globalization.CultureInfo.InvariantCulture);

                                        if (ValuesBuffer.Length > 0)
                                        {
                                            ValuesBuffer.Append(';');
                                        }

                                        ValuesBuffer.Append(ColumnValue);
                                    }
                                }

                                // Every matching row is added to the same two buffers. For
                                // example, two rows with columns A and B give "A;B;A;B" and their
                                // four values, while a table with no matching rows gives two empty
                                // lines.
                                Writer.WriteLine(RecHeadersBuffer.ToString());

                                Writer.WriteLine(ValuesBuffer.ToString());

                                // The buffers are cleared so each table starts with fresh header
                                // and value lines.
                                RecHeadersBuffer.Clear();

                                ValuesBuffer.Clear();
                            }

                            Writer.WriteLine();

                            Writer.WriteLine(Resources.ExportColumnHeader);
                        }
                    }
                }

                ExecutionState = ExecutionState & ~RecipeExecutionStateEnum.ExportingValues;

                // Success is reported by clearing ExportingValues and then setting
                // SuccessfullExportValues on top of whatever other flags remain.
                ExecutionState = ExecutionState | RecipeExecutionStateEnum.SuccessfullExportValues;
            }
            catch (Exception e)
            {
                // Only the exception message is logged; the stack trace is dropped.
                log.Error(e.Message);

                ExecutionState = ExecutionState & ~RecipeExecutionStateEnum.ExportingValues;

                ExecutionState = ExecutionState | RecipeExecutionStateEnum.ErrorOnExportingValues;
            }
            finally
            {
                ExecutionState = ExecutionState & ~RecipeExecutionStateEnum.ExportingValues;

                // This runs on both the success path and the error path, so the command tag is
                // always reset once the export finishes.
                ResetCommandTag(Ctx);
            }
        }
    }
}
