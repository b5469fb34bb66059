/*
 * Wraps one recipe file for the HMI and keeps all of its rows in a single DataSet that every
 * public method reads or changes. The constructor loads the recipe document, prepares one read
 * helper and one write helper, and asks the executer to build the DataSet. Display methods turn
 * that DataSet into JSON and pick rows through the recipe key column. The save and load methods
 * first merge edited values into the same DataSet, then move values in a fixed order: root block,
 * group blocks, values with their own address, and tag values, stopping at the first failed stage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using DocumentManager.ComponentService;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Opc.Ua;
using StringManager.ComponentService;
using UFRecipeExecutionContext;
using UFRecipeSettings.Documents;
using UFRecipeSettings.Helpers;
using UFRecipeSettings.UFRecipeModel;
using LanroTix.ComponentService;
using ViewModelLib;
using DocHelper = DocumentManager.ComponentService.Helpers.DocumentHelper;

namespace WebNExTHMI.PlatformComponents
{
    /// <summary>
    /// Instance state is the recipe path, the timeout handed to both entity helpers, and the shared
    /// DataSet, which every method below reads or changes in place.
    /// </summary>
    public class RecipeData : IDisposable
    {
        private UFRecipeExecuter.UFRecipeExecuter recipeExecuter;
        /// <summary>
        /// Built on first access from RecipeDocument and initialized. The database check runs only
        /// when the check state is FailedDatabaseCheck or NotChecked. Later calls return the cached
        /// instance.
        /// </summary>
        private UFRecipeExecuter.UFRecipeExecuter RecipeExecuter
        {
            get
            {
                if (recipeExecuter == null)
                {
                    recipeExecuter = new UFRecipeExecuter.UFRecipeExecuter(RecipeDocument);
                    recipeExecuter.Initialize();
                    if (recipeExecuter.CheckState == UFRecipeExecuter.RecipeCheckingStateEnum.FailedDatabaseCheck
                        || recipeExecuter.CheckState == UFRecipeExecuter.RecipeCheckingStateEnum.NotChecked)
                    {
                        recipeExecuter.CheckAndVerifyDatabase(false);
                    }
                }

                return recipeExecuter;
            }
        }

        private UFRecipeDocument recipeDocument;
        /// <summary>
        /// Loaded on first access. recipePath may be relative or absolute and is resolved through
        /// the project document. A null load result throws FileNotFoundException carrying the
        /// resolved path, so the field stays null and the next access tries again.
        /// </summary>
        internal UFRecipeDocument RecipeDocument
        {
            get
            {
                if (recipeDocument == null)
                {
                    var projectEditor = PlatformComponents.GetProjectDocument();
                    Uri recipeURI = new Uri(recipePath, UriKind.RelativeOrAbsolute);
                    var filePath = projectEditor.MakeAbosoluteUri(recipeURI);
                    recipeDocument = UFRecipeDocument.FromFile(Utilities.UriExtension.GetPathString(filePath), projectEditor);
                    if (recipeDocument == null)
                    {
                        throw new FileNotFoundException(string.Format(Strings.RecipeFileNotFoundMessage, filePath));
                    }
                    // Parent is set only after the null check, so a failed load never reaches this
                    // assignment.
                    recipeDocument.Parent = projectEditor;
                }

                return recipeDocument;
            }
        }

        private RecipeEntityHelper readEntityHelper;
        /// <summary>
        /// Reading goes through a helper built with false as its last constructor argument, and
        /// writing through one built with true. The two are never swapped.
        /// </summary>
        private RecipeEntityHelper ReadEntityHelper
        {
            get
            {
                InitializeReadEntityHelper();

                return readEntityHelper;
            }
        }
        private RecipeEntityHelper writeEntityHelper;
        private RecipeEntityHelper WriteEntityHelper
        {
            get
            {
                InitializeWriteEntityHelper();

                return writeEntityHelper;
            }
        }


        /// <summary>
        /// Path of the recipe file. Its file name without extension is also the name of the main
        /// table and of the recipe's name column, for example "Mixer.rcp" gives "Mixer".
        /// </summary>
        private string recipePath;
        private DataSet recipeDataSet;
        private int defaultTimeout;
        /// <summary>
        /// The fields must be set first because the helper initializers and the RecipeDocument
        /// getter read recipePath and defaultTimeout. Building the helpers loads the document as a
        /// side effect. The cancellation source is local and is not kept, so nothing outside can
        /// cancel DataSet creation.
        /// </summary>
        public RecipeData( string recipePath, int defaultTimeout)
        {
            this.recipePath = recipePath;
            this.defaultTimeout = defaultTimeout;

            var cts = new CancellationTokenSource();
            InitializeReadEntityHelper();
            InitializeWriteEntityHelper();
            recipeDataSet = RecipeExecuter.CreateDataSet(cts.Token, true);
        }

        /// <summary>
        /// Runs its body only while the field is null. The timeout is copied at creation, and
        /// PrepareExecution with the document's session string runs before any Execute call can
        /// reach the helper.
        /// </summary>
        private void InitializeWriteEntityHelper()
        {
            if (writeEntityHelper == null)
            {
                writeEntityHelper = new RecipeEntityHelper(PlatformComponents.GetProjectDocument(), PlatformComponents.LanroTixComponent, RecipeDocument.RecipeEntity, true)
                {
                    DefaultTimeout = defaultTimeout
                };
                writeEntityHelper.PrepareExecution(RecipeDocument.SessionString);
            }
        }

        /// <summary>
        /// Read counterpart of InitializeWriteEntityHelper, with the same create-once and
        /// prepare-first rule.
        /// </summary>
        private void InitializeReadEntityHelper()
        {
            if (readEntityHelper == null)
            {
                readEntityHelper = new RecipeEntityHelper(PlatformComponents.GetProjectDocument(), PlatformComponents.LanroTixComponent, RecipeDocument.RecipeEntity, false)
                {
                    DefaultTimeout = defaultTimeout
                };
                readEntityHelper.PrepareExecution(RecipeDocument.SessionString);
            }
        }

        /// <summary>
        /// Returns display items for one recipe row taken from the shared DataSet. The JSON from
        /// ToJObject has one property per table name, each holding an array of row objects keyed by
        /// column name. The main table is named after the recipe, so "Mixer.rcp" reads
        /// jobject["Mixer"].
        /// </summary>
        public RecipeItemsData GetRecipeItems(string selectedSubrecipeName)
        {
            var jobject = ToJObject(recipeDataSet);
            var recipeName = Path.GetFileNameWithoutExtension(recipePath);

            // With no name given, the first recipe row is shown, if there is one. Otherwise the
            // first row whose name column matches is used.
            var chosenRecipe = string.IsNullOrEmpty(selectedSubrecipeName)
                ? jobject[recipeName].Select(recipe => new Dictionary<JToken, int> { { recipe, 0 } }).FirstOrDefault()
                : jobject[recipeName]
                    .Where(recipe => (string)recipe[recipeName] == selectedSubrecipeName)
                    .Select(recipe => new Dictionary<JToken, int> { { recipe, (jobject[recipeName] as JArray).IndexOf(recipe) } })
                    .FirstOrDefault();

            Dictionary<string, JToken> groupValues = null;
            // Name of the key column that links a recipe's rows across the main table and the
            // group tables. Rows are matched through its value.
            var idKey = String.Format(Strings.IdSubRecipeNameBarcodeKeyFormat, recipeName);

            if (chosenRecipe != null)
            {
                // Each table's row is the one holding the chosen recipe's key; a group table with
                // no row for the recipe shows no items.
                groupValues = jobject
                    .Select((KeyValuePair<string, JToken> wordArray) => wordArray)
                    .ToDictionary(word => word.Key, word => word.Value.FirstOrDefault(row => (string)row[idKey] == (string)chosenRecipe.First().Key[idKey]) ?? new JObject());
            }

            // Only the entity's direct data values may come from the main table. The flat
            // collection also holds group values and is searched by name together with group.
            var mainRecipeDataValueNames = RecipeDocument.RecipeEntity.DataValues.Select(dv => dv.DataValueName).ToList();
            var dataValues = RecipeDocument.RecipeEntity.GetFlatDataValuesCollection();

            var retRecipeItems = new RecipeItemsData
            {
                items = new List<RecipeItem>()
            };

            // No matching subrecipe, or no recipe row at all, returns an empty item list rather
            // than failing.
            if (groupValues == null)
            {
                return retRecipeItems;
            }

            foreach (var groupName in groupValues.Keys)
            {
                var groupDataValues = new List<RecipeItem>();

                // Every column except the key column is a candidate item. A return inside this
                // lambda skips only that column.
                groupValues[groupName].Cast<JProperty>().Where(item => item.Name != idKey).ToList().ForEach(dv =>
                {
                    // Group tables are named with the recipe name, one separator character and the
                    // group name, so cutting recipeName.Length + 1 characters leaves the group
                    // name. For a recipe "Mixer" with a group table made from "Mixer", the
                    // separator and "Temps", the result is "Temps". The main table gives an empty
                    // group name.
                    var finalGroupName = groupName == recipeName ? "" : groupName.Substring(recipeName.Length + 1);
                    // An ungrouped data value matches only the main table, and a grouped one only
                    // the table of its own group. When two tables share a column name, each
                    // resolves to its own definition.
                    var dataValue = dataValues
                        .Where(dvl => dvl.Name == dv.Name && ((dvl.UFGroupAss == null && finalGroupName == "") || dvl.UFGroupAss?.Name == finalGroupName))
                        .FirstOrDefault();

                    // Main-table columns that are not direct data values of the entity, such as
                    // the recipe name column, produce no item.
                    if (groupName == recipeName && !mainRecipeDataValueNames.Contains(dv.Name))
                    {
                        return;
                    }
                    if (dataValue == null)
                    {
                        return;
                    }

                    var value = dv.Value.ToString();
                    // The format string is built from the prefix followed by one digit placeholder
                    // per decimal digit. With DecimalDigits set to 3, the placeholder is appended
                    // three times, so the value shows exactly three decimals. With 0 decimal
                    // digits, only the prefix is used. A null cell stays empty text.
                    if (dv.Value.Type != JTokenType.Null && (dataValue.DataType == UFUAModel.DataType.Float || dataValue.DataType == UFUAModel.DataType.Double))
                    {
                        var format = Strings.DecimalFormatPrefix;
                        for (int n = 0; n < dataValue.DecimalDigits; n++)
                        {
                            format += Strings.DecimalFormatDigit;
                        }

                        if (dataValue.DataType == UFUAModel.DataType.Float)
                        {
                            // The explicit JToken casts convert the cell before formatting.
                            // ToString(format) uses the current thread culture, so the decimal
                            // separator follows that culture.
                            value = ((float)dv.Value).ToString(format);
                        }
                        else if (dataValue.DataType == UFUAModel.DataType.Double)
                        {
                            value = ((double)dv.Value).ToString(format);
                        }
                    }

                    // The unit is appended through a format string. Empty or null unit names leave
                    // the text as formatted.
                    if (!string.IsNullOrEmpty(dataValue.UnitName))
                    {
                        value = string.Format(Strings.ValueWithUnitFormat, value, dataValue.UnitName);
                    }

                    groupDataValues.Add(new RecipeItem
                    {
                        DataType = dataValue.DataType,
                        OID = dataValue.OID,
                        GroupName = finalGroupName,
                        Name = dv.Name,
                        Value = value,
                        Description = dataValue.Description
                    });
                });

                // Items are sorted by OID within each table. Tables follow the order in which they
                // appear in the JSON, so main-table items come before group items only when the
                // DataSet lists the main table first.
                retRecipeItems.items.AddRange(groupDataValues.OrderBy(o => o.OID).ToList());
            }

            return retRecipeItems;
        }

        /// <summary>
        /// Returns two lists in the same row order. The list under DescriptionRecipeAttrName holds
        /// the recipe name column, and the list under NameRecipeAttrName holds the key column
        /// values. A key value that appears twice in the main table makes ToDictionary throw
        /// ArgumentException.
        /// </summary>
        public Dictionary<string, List<JToken>> GetRecipeNames()
        {
            var recipeFile = ToJObject(recipeDataSet);
            var recipeName = Path.GetFileNameWithoutExtension(recipePath);
            var recipes = recipeFile[recipeName]
                .Select(recipe => recipe)
                .ToDictionary(rec => rec[string.Format(Strings.IdSubRecipeNameBarcodeKeyFormat, recipeName)], rec => rec[recipeName]);
            return new Dictionary<string, List<JToken>>
            {
                { Strings.DescriptionRecipeAttrName, recipes.Values.ToList() } ,
                { Strings.NameRecipeAttrName, recipes.Keys.ToList() }
            };
        }

        /// <summary>
        /// Round-trips through JSON text so callers can work with JToken indexing instead of
        /// DataRow access. A null DataSet gives null.
        /// </summary>
        private JObject ToJObject(DataSet dataSet)
        {
            if (dataSet != null)
            {
                return JObject.Parse(JsonConvert.SerializeObject(dataSet, new Newtonsoft.Json.Converters.DataSetConverter()));
            }
            return null;
        }

        /// <summary>
        /// Merges the edits into the shared DataSet, or deletes the recipe's rows when bDeleting is
        /// true. It then passes that same DataSet and the resolved GUID to the executer. The GUID
        /// is the parsed string, or a new one if the string does not parse.
        /// </summary>
        public void RecipeDBSave(object pendingChanges, string stringRecipeGuid, string newRecipePrefix, bool bDeleting)
        {
            var newDataSet = ApplyPendingChanges(recipePath, pendingChanges, stringRecipeGuid, newRecipePrefix, out Guid newRecipeGuid, bDeleting);

            RecipeExecuter.AcceptUpdateData(newDataSet, newRecipeGuid);
        }

        /// <summary>
        /// With no rows in the main table's view, this returns without writing and without error.
        /// Otherwise the edits are merged first, so every value sent to the device comes from the
        /// updated DataSet.
        /// </summary>
        public void RecipeDeviceSave(object pendingChanges, string stringRecipeGuid, string newRecipePrefix)
        {
            if (recipeDataSet.Tables[DataSetHelper.TableName(RecipeDocument.RecipeEntity)].DefaultView.Count == 0)
            {
                return;
            }

            // Starting from success lets later stages run even when the entity is not writable or
            // has no root values to send.
            ExecutionResult res = new ExecutionResult { ResultState = true };
            ApplyPendingChanges(recipePath, pendingChanges, stringRecipeGuid, newRecipePrefix, out Guid newRecipeGuid);

            if (WriteEntityHelper != null)
            {
                var variants = new Opc.Ua.VariantCollection();

                // Writable root values without their own address go out together in one Execute at
                // the entity's starting address, with offset 0.
                if (RecipeDocument.RecipeEntity.IsWritable())
                {
                    var rootDataValues = RecipeDocument.RecipeEntity.GetFlatDataValuesCollection().Where(dvl => dvl.IsWritable() && string.IsNullOrEmpty(dvl.StartingAddress)).ToList();
                    if (rootDataValues.Count > 0)
                    {
                        variants = DataSetHelper.GetDBValues(rootDataValues, recipeDataSet, newRecipeGuid, true);
                        res = WriteEntityHelper.Execute(RecipeDocument.RecipeEntity.StartingAddress, variants.ToArray(), 0);
                    }
                }

                if (res.ResultState)
                {
                    foreach (var recipeGroup in RecipeDocument.RecipeEntity.Groups.Where(grp => grp.IsWritable()).ToList())
                    {
                        // Per writable group, values used in communication and without their own
                        // address are sorted by OID before their variants are built, so the order
                        // in each block is fixed. The failure check after this also runs for
                        // groups that had nothing to send, and in that case it sees the previous
                        // stage's result.
                        var groupDataValues = recipeGroup.DataValues
                            .Where(dvl => dvl.UseInCommunication && string.IsNullOrEmpty(dvl.StartingAddress))
                            .OrderBy(dvl => dvl.OID)
                            .ToList();
                        if (groupDataValues.Count > 0)
                        {
                            variants = DataSetHelper.GetDBValues(groupDataValues, recipeDataSet, newRecipeGuid, true);
                            res = WriteEntityHelper.Execute(recipeGroup.StartingAddress, variants.ToArray(), 0);
                        }
                        if (!res.ResultState)
                        {
                            break;
                        }
                    }
                }

                if (res.ResultState)
                {
                    // Each value with its own address is written alone through a one-element list
                    // that is reused. The list is cleared only after a successful write, and a
                    // failure ends the loop.
                    var addressedDataValues = RecipeDocument.RecipeEntity.GetFlatDataValuesCollection().Where(dvl => dvl.IsWritable() && !string.IsNullOrEmpty(dvl.StartingAddress)).ToList();
                    var singleDataValue = new List<UFDataValueEntity>();
                    foreach (var dataValue in addressedDataValues)
                    {
                        singleDataValue.Add(dataValue);
                        variants = DataSetHelper.GetDBValues(singleDataValue, recipeDataSet, newRecipeGuid, true);
                        res = WriteEntityHelper.Execute(dataValue.StartingAddress, variants.ToArray(), 0);
                        if (!res.ResultState)
                        {
                            break;
                        }
                        singleDataValue.Clear();
                    }
                }

                if (res.ResultState)
                {
                    // Values with a valid tag reference go out in one Execute without an address.
                    // For this stage GetDBValues is called with false instead of true.
                    var tagDataValues = RecipeDocument.RecipeEntity.GetFlatDataValuesCollection().Where(dvl => dvl.IsTagIOReferenceValid()).ToList();
                    if (tagDataValues.Count > 0)
                    {
                        variants = DataSetHelper.GetDBValues(tagDataValues, recipeDataSet, newRecipeGuid, false);
                        res = WriteEntityHelper.Execute(variants.ToArray());
                    }
                }
            }

            // An exception captured during execution is rethrown before a plain failure is
            // checked. A plain failure becomes a WarningException with the not-writable message.
            if (res.ExceptionInfo != null)
            {
                throw res.ExceptionInfo;
            }
            if (!res.ResultState)
            {
                throw new WarningException(Strings.RecipeAccessModeNotWritable);
            }
            if (newRecipeGuid != Guid.Empty)
            {
                RecipeExecuter.UpdateActivationTime(recipeDataSet, newRecipeGuid);
            }
        }

        /// <summary>
        /// The recipePath parameter hides the field of the same name. It is resolved against the
        /// root parent of the project document, and the command runs on that sub-recipe document.
        /// The recipe index still comes from this instance's executer.
        /// </summary>
        public void RecipeCommandExecute(Uri recipePath, int commandType, int syncTimeout, bool bSynchronous)
        {
            var projectDocument = PlatformComponents.GetProjectDocument();
            var subRecipeUri = DocHelper.GetRootParent(projectDocument, false).MakeAbosoluteUri(recipePath);
            var subRecipeDocument = projectDocument.UpdateParentFromUri(subRecipeUri);

            var commandContext = new RecipeExecutionContext()
            {
                CommandType = (RecipeCommandType)commandType,
            };

            // Timeout, index and sync mode are set on the context before Execute reads it.
            // ExecutionMode is passed as its default value.
            commandContext.Timeout = syncTimeout;
            commandContext.Index = RecipeExecuter.GetRecipeIndex();
            commandContext.IsSynchro = bSynchronous;

            RecipeExecuter.Execute(subRecipeDocument, default(ExecutionMode), commandContext);
        }

        /// <summary>
        /// Reads the recipe with the given GUID from the device into the shared DataSet, then
        /// returns its display items through GetRecipeItems. An empty main-table view, a GUID that
        /// does not parse, or a failed read each raise a WarningException with the mismatch
        /// message.
        /// </summary>
        public RecipeItemsData RecipeDeviceLoad(string selectedSubrecipeName, string recipeGuid)
        {
            if (recipeDataSet.Tables[DataSetHelper.TableName(RecipeDocument.RecipeEntity)].DefaultView.Count == 0)
            {
                throw new WarningException(Strings.RecipeGuidMismatchFormat);
            }

            ExecutionResult res = new ExecutionResult();
            res.ResultState = true;

            // Only table 0's row filter is saved, and on failure that one filter is put back on
            // every table.
            var previousRowFilter = string.Empty;
            if (recipeDataSet.Tables.Count > 0)
            {
                previousRowFilter = recipeDataSet.Tables[0].DefaultView.RowFilter;
            }

            Guid recipeId;
            try
            {
                recipeId = Guid.Parse(recipeGuid);
            }
            catch
            {
                throw new WarningException(Strings.RecipeGuidMismatchFormat);
            }

            if (ReadEntityHelper != null)
            {
                // Each table's view is limited to current rows whose primary key equals the
                // requested GUID. After a successful read these filters stay in place.
                for (int idx = 0; idx < recipeDataSet.Tables.Count; idx++)
                {
                    if (recipeDataSet.Tables[idx].DefaultView.RowStateFilter != DataViewRowState.CurrentRows)
                    {
                        recipeDataSet.Tables[idx].DefaultView.RowStateFilter = DataViewRowState.CurrentRows;
                    }
                    recipeDataSet.Tables[idx].DefaultView.RowFilter = string.Format(Strings.DataSetOIDEqualToIndexFilter, recipeDataSet.Tables[idx].PrimaryKey[0].ColumnName, recipeGuid);
                }

                var variants = new Opc.Ua.VariantCollection();

                if (RecipeDocument.RecipeEntity.IsReadable())
                {
                    var rootDataValues = RecipeDocument.RecipeEntity.GetFlatDataValuesCollection().Where(dvl => dvl.IsReadable() && string.IsNullOrEmpty(dvl.StartingAddress)).ToList();
                    if (rootDataValues.Count > 0)
                    {
                        variants = DataSetHelper.GetDBValues(rootDataValues, recipeDataSet, recipeId, true);
                        res = ReadEntityHelper.Execute(RecipeDocument.RecipeEntity.StartingAddress, variants.ToArray(), 0);
                        if (res.ResultState)
                        {
                            // Values read back are written into the DataSet stage by stage. A
                            // later failure leaves the values from earlier stages already stored.
                            DataSetHelper.SetDBValues(rootDataValues, recipeDataSet, (Opc.Ua.VariantCollection)res.OutputValues, true);
                        }
                    }
                }

                if (res.ResultState)
                {
                    foreach (var recipeGroup in RecipeDocument.RecipeEntity.Groups.Where(grp => grp.IsReadable()).ToList())
                    {
                        // The group selection matches RecipeDeviceSave: values used in
                        // communication, no own address, sorted by OID.
                        var groupDataValues = recipeGroup.DataValues
                            .Where(dvl => dvl.UseInCommunication && string.IsNullOrEmpty(dvl.StartingAddress))
                            .OrderBy(dvl => dvl.OID)
                            .ToList();
                        if (groupDataValues.Count > 0)
                        {
                            variants = DataSetHelper.GetDBValues(groupDataValues, recipeDataSet, recipeId, true);
                            res = ReadEntityHelper.Execute(recipeGroup.StartingAddress, variants.ToArray(), 0);
                        }
                        if (!res.ResultState)
                        {
                            break;
                        }
                        DataSetHelper.SetDBValues(groupDataValues, recipeDataSet, (Opc.Ua.VariantCollection)res.OutputValues, true);
                    }
                }

                if (res.ResultState)
                {
                    var addressedDataValues = RecipeDocument.RecipeEntity.GetFlatDataValuesCollection().Where(dvl => dvl.IsReadable() && !string.IsNullOrEmpty(dvl.StartingAddress)).ToList();
                    var singleDataValue = new List<UFDataValueEntity>();
                    foreach (var dataValue in addressedDataValues)
                    {
                        // Addressed values are read one at a time, in the same way as the single
                        // writes in RecipeDeviceSave.
                        singleDataValue.Add(dataValue);
                        variants = DataSetHelper.GetDBValues(singleDataValue, recipeDataSet, recipeId, true);
                        res = ReadEntityHelper.Execute(dataValue.StartingAddress, variants.ToArray(), 0);
                        if (!res.ResultState)
                        {
                            break;
                        }
                        DataSetHelper.SetDBValues(singleDataValue, recipeDataSet, (Opc.Ua.VariantCollection)res.OutputValues, true);
                        singleDataValue.Clear();
                    }
                }

                if (res.ResultState)
                {
                    var tagDataValues = RecipeDocument.RecipeEntity.GetFlatDataValuesCollection().Where(dvl => dvl.IsTagIOReferenceValid()).ToList();
                    if (tagDataValues.Count > 0)
                    {
                        variants = DataSetHelper.GetDBValues(tagDataValues, recipeDataSet, recipeId, false);
                        res = ReadEntityHelper.Execute(variants.ToArray());
                        if (res.ResultState)
                        {
                            DataSetHelper.SetDBValues(tagDataValues, recipeDataSet, (Opc.Ua.VariantCollection)res.OutputValues, false);
                        }
                    }
                }
            }

            // A captured exception is rethrown without restoring the row filters. Only a plain
            // failure resets them before throwing.
            if (res.ExceptionInfo != null)
            {
                throw res.ExceptionInfo;
            }

            if (!res.ResultState)
            {
                for (int idx = 0; idx < recipeDataSet.Tables.Count; idx++)
                {
                    if (recipeDataSet.Tables[idx].DefaultView.RowStateFilter != DataViewRowState.CurrentRows)
                    {
                        recipeDataSet.Tables[idx].DefaultView.RowStateFilter = DataViewRowState.CurrentRows;
                    }
                    recipeDataSet.Tables[idx].DefaultView.RowFilter = previousRowFilter;
                }

                throw new WarningException(Strings.RecipeGuidMismatchFormat);
            }

            // The display items are rebuilt from the DataSet, so they include the values just
            // read.
            return GetRecipeItems(selectedSubrecipeName);
        }

        /// <summary>
        /// Holds one column's value for a table that has no row yet for the recipe. It is applied
        /// once all values of that recipe have been collected.
        /// </summary>
        private class ColumnValue
        {
            public object ColumnName;
            public object Value;
        }

        /// <summary>
        /// Returns the shared DataSet itself, changed in place. The pending changes are re-parsed
        /// as JSON and expected to have this shape: group name (empty for the main table), then
        /// recipe ID, then data value name, then value. Only recipe IDs equal to stringRecipeGuid,
        /// ignoring case, are applied.
        /// </summary>
        private DataSet ApplyPendingChanges(string recipeFilePath, object pendingChanges, string stringRecipeGuid, string newRecipePrefix, out Guid newRecipeGuid, bool bDeleting = false)
        {
            var recipeName = Path.GetFileNameWithoutExtension(recipeFilePath);
            var originalDataset = recipeDataSet;
            try
            {
                // A string that does not parse as a GUID marks a new recipe and gets a fresh GUID.
                // For example, prefix "new_" with "new_Batch1" gives a new GUID and the name
                // "Batch1".
                newRecipeGuid = Guid.Parse(stringRecipeGuid);
            }
            catch
            {
                newRecipeGuid = Guid.NewGuid();
            }
            if (bDeleting)
            {
                // Rows already marked Deleted are filtered out, because reading a deleted row's
                // values throws. The list is built before Delete runs because deleting an added
                // row removes it from the collection being enumerated.
                foreach (DataRow item in originalDataset.Tables.Cast<DataTable>()
                    .SelectMany(tb => tb.Rows.Cast<DataRow>())
                    .Where(row => row.RowState != DataRowState.Deleted && row.ItemArray[0].ToString() == stringRecipeGuid)
                    .ToList())
                {
                    item.Delete();
                }
            }
            else
            {
                var changes = (JToken)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(pendingChanges));
                var newRecipeGuidString = newRecipeGuid.ToString();

                foreach (JProperty groupProperty in changes)
                {
                    // Changes with an empty group name go to the main table. Any other group name
                    // goes to a table named through GroupTableNameFormat.
                    var dataValueGroup = string.IsNullOrEmpty(groupProperty.Name)
                        ? recipeName
                        : string.Format(Strings.GroupTableNameFormat, recipeName, groupProperty.Name);

                    foreach (JProperty recipeProperty in groupProperty.Value)
                    {
                        var recipeID = recipeProperty.Name;
                        if (recipeID.ToLower() != stringRecipeGuid.ToLower())
                        {
                            continue;
                        }

                        var hasNewValues = false;
                        var newValues = new Dictionary<int, List<ColumnValue>>();

                        foreach (JProperty valueProperty in recipeProperty.Value)
                        {
                            var groupDataValues = string.IsNullOrEmpty(groupProperty.Name)
                                ? RecipeDocument.RecipeEntity.DataValues
                                : RecipeDocument.RecipeEntity.Groups.Where(grp => grp.Name == groupProperty.Name).First().DataValues;

                            var dataValueName = valueProperty.Name;
                            object value = null;
                            var dataType = groupDataValues
                                .Where(dv => dv.Name == valueProperty.Name && ((dv.UFGroupAss == null && dataValueGroup == recipeName) || dv.UFGroupAss?.Name == groupProperty.Name))
                                .FirstOrDefault()?.DataType;

                            // Boolean text is parsed first. Failing that, an integer is converted,
                            // so "0" gives false and "1" or "5" give true. Text that is neither
                            // stays null here and is then stored as the raw string.
                            if (dataType == UFUAModel.DataType.Boolean)
                            {
                                if (bool.TryParse((string)valueProperty.Value, out bool boolValue))
                                {
                                    value = boolValue;
                                }
                                else
                                {
                                    try
                                    {
                                        value = Convert.ToBoolean(Convert.ToInt32((string)valueProperty.Value));
                                    }
                                    catch
                                    {
                                    }
                                }
                            }

                            value = value ?? (string)valueProperty.Value;

                            // Pairs the target table's index with the column's index. A change
                            // aimed at a table that is not in the DataSet gives null and is
                            // skipped.
                            var tableColumn = originalDataset.Tables.Cast<DataTable>()
                                .Where(table => table.TableName == dataValueGroup)
                                .Select(table => new Tuple<int, int>(
                                    originalDataset.Tables.IndexOf(table),
                                    table.Columns.Cast<DataColumn>()
                                        .Where(column => column.ColumnName == dataValueName)
                                        .Select(column => table.Columns.IndexOf(column))
                                        .FirstOrDefault()))
                                .FirstOrDefault();

                            if (tableColumn == null)
                            {
                                continue;
                            }

                            var tableIndex = tableColumn.Item1;
                            var columnIndex = tableColumn.Item2;
                            // Existing rows are matched on the first column using the ID exactly
                            // as it was sent.
                            var rowIndexes = originalDataset.Tables[tableIndex].Rows.Cast<DataRow>()
                                .Where(row => row.ItemArray[0].ToString() == recipeID)
                                .Select(row => originalDataset.Tables[tableIndex].Rows.IndexOf(row));
                            var dataTable = originalDataset.Tables[tableIndex];

                            if (value != null && (dataType == UFUAModel.DataType.Float || dataType == UFUAModel.DataType.Double))
                            {
                                // Floating-point text arrives with the project's active-culture
                                // separator and is rewritten for the thread culture. When the
                                // project uses "," and the thread uses ".", "12,5" becomes "12.5".
                                var decimalSeparator = new CultureInfo(PlatformComponents.StringEditorComponent.GetActiveCulture(PlatformComponents.GetProjectDocument(), true)).NumberFormat.NumberDecimalSeparator;
                                value = value.ToString().Replace(decimalSeparator, Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                            }

                            // When a row exists, the cell is updated in place and null becomes
                            // DBNull. Otherwise the value waits in newValues under its table's
                            // index.
                            if (rowIndexes.Count() > 0)
                            {
                                if (value != null)
                                {
                                    dataTable.Rows[rowIndexes.First()][columnIndex] = value;
                                }
                                else
                                {
                                    dataTable.Rows[rowIndexes.First()][columnIndex] = DBNull.Value;
                                }
                            }
                            else
                            {
                                hasNewValues = true;
                                if (!newValues.ContainsKey(tableIndex))
                                {
                                    newValues.Add(tableIndex, new List<ColumnValue>());
                                }
                                newValues[tableIndex].Add(new ColumnValue { ColumnName = dataValueName, Value = value });
                            }
                        }

                        // When every value landed in an existing row, no row has to be created.
                        if (!hasNewValues)
                        {
                            continue;
                        }

                        // New rows need the main table's recipe row first. Without a main table,
                        // the collected values are dropped.
                        var recipeTable = originalDataset.Tables.Cast<DataTable>().Where(t => t.TableName == recipeName).FirstOrDefault();
                        if (recipeTable == null)
                        {
                            continue;
                        }

                        // The main recipe row is created once per GUID. It gets the GUID string,
                        // which is Guid.ToString's lowercase hyphenated form, as its key, and the
                        // sent ID minus the prefix's length as its name.
                        if (recipeTable.Rows.Cast<DataRow>().Where(row => row.ItemArray[0].ToString() == newRecipeGuidString).FirstOrDefault() == null)
                        {
                            DataRow recipeRow = recipeTable.NewRow();
                            recipeRow[recipeTable.PrimaryKey.First().ColumnName] = newRecipeGuidString;
                            recipeRow[recipeName] = stringRecipeGuid.Substring(newRecipePrefix.Length);
                            recipeTable.Rows.Add(recipeRow);
                        }

                        foreach (var newTableIndex in newValues.Keys)
                        {
                            var table = originalDataset.Tables[newTableIndex];
                            // The main table already holds the recipe's row (added above): its
                            // values go into that row, as a second row with the same key cannot be.
                            DataRow newRow = table == recipeTable
                                ? recipeTable.Rows.Cast<DataRow>().First(row => row.RowState != DataRowState.Deleted && row.ItemArray[0].ToString() == newRecipeGuidString)
                                : table.NewRow();
                            newRow[table.PrimaryKey.First().ColumnName] = newRecipeGuidString;
                            foreach (var columnValue in newValues[newTableIndex])
                            {
                                if (columnValue.Value == null)
                                {
                                    newRow[(string)columnValue.ColumnName] = DBNull.Value;
                                }
                                else
                                {
                                    newRow[(string)columnValue.ColumnName] = columnValue.Value;
                                }
                            }
                            // NewRow rows stay Detached until added. The reused main row is
                            // already attached, so only rows that are actually new are added.
                            if (newRow.RowState == DataRowState.Detached)
                                table.Rows.Add(newRow);
                        }
                    }
                }
            }

            return originalDataset;

        }

        /// <summary>
        /// The executer and the document are disposed first. Each entity helper then has its
        /// execution terminated before it is disposed.
        /// </summary>
        public void Dispose()
        {
            RecipeExecuter?.Dispose();
            RecipeDocument?.Dispose();
            WriteEntityHelper.TerminateExecution();
            WriteEntityHelper.Dispose();
            ReadEntityHelper.TerminateExecution();
            ReadEntityHelper.Dispose();
        }
    }
}
