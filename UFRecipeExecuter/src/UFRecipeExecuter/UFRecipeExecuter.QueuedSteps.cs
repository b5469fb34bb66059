/*
 * Turns recipe requests into queued work. Each method packs its inputs (this executer, a tag or
 * document, and the execution context) into a small state object. It then checks the tag and the
 * context's Index, wraps one of the object's methods in a RecipeCommandStep and hands that step to
 * EnqueueCommand. Steps for a command context are built from the context itself, while tag-based
 * steps are built from the tag's resolved node id. When enqueueing throws, the matching error flag
 * is set in ExecutionState and the error is logged; where a context exists, its command tag is
 * also reset.
 */
using App.Recipes;
using DataReader.Helpers;
using OPCUAViewModel;
using System;
using System.Threading.Tasks;
using UFInterfaces;
using ViewModelLib;

namespace UFRecipeExecuter
{
    /// <summary>
    /// Class to implement the interface for UFRecipeExecuter
    /// </summary>
    public partial class UFRecipeExecuter : IDisposable
    {
        /// <summary>
        /// Resolves the data provider and connection string for the recipe's database. The recipe's
        /// own values are kept unless one of them is empty and LanroTixService is set. In that case
        /// both are replaced from the historian default connection: a renamed server is substituted
        /// in its data source first, then the provider and connection string are split out of it.
        /// If the service is null, empty values stay empty.
        /// </summary>
        public void CheckConnectionSource()
        {
            string connection;
            dataProvider = RecipeDocument.RecipeEntity.DataProvider;
            connectionString = RecipeDocument.RecipeEntity.ConnectionString;

            if (LanroTixService != null && (string.IsNullOrEmpty(dataProvider) || string.IsNullOrEmpty(connectionString)))
            {
                connection = LanroTixService.GetHistorianDefaultConnection(RecipeDocument, false);
                connection = RealTimeConnectionManagerViewModel.ReplaceServerRenamedOnDataSource(connection, RecipeName);
                dataProvider = XpoConversionHelper.GetDataProviderFromXpoConnection(connection);
                connectionString = XpoConversionHelper.GetConnectionStringFromXpoConnection(connection);
            }

            // checkingStates is shared and guarded by locking on itself. The key check stops a
            // second call for the same document path from throwing on Add and from resetting an
            // existing state back to None.
            lock (checkingStates)
            {
                if (!checkingStates.ContainsKey(RecipeDocument.FullPath))
                    checkingStates.Add(RecipeDocument.FullPath, RecipeCheckingStateEnum.None);
            }
        }

        /// <summary>
        /// Runs state.VerifyDatabase on a long-running task that observes cancellationSource's
        /// token and uses the current scheduler; the state object carries the owner and the force
        /// flag into the task.
        /// </summary>
        private void StartVerification(bool forceVerify = false)
        {
            var state = new ConnectionTaskState();
            state.Owner = this;
            state.ForceVerify = forceVerify;

            // Only one verification task is ever started. While verificationTask is not null, later
            // calls do nothing, even when forceVerify is true.
            if (verificationTask == null)
                verificationTask = Task.Factory.StartNew(new Action(state.VerifyDatabase), cancellationSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Current);
        }

        /// <summary>
        /// Queues a rebuild of the recipe list only when the list tag exists and is valid;
        /// otherwise the call has no effect.
        /// </summary>
        private void UpdateRecipe()
        {
            var tagRecipeList = RecipeDocument.RecipeEntity.TagRecipeList;
            if (tagRecipeList == null || !tagRecipeList.IsValid)
                return;
            UpdateList(tagRecipeList.MonitoredItemViewModel);
        }

        /// <summary>
        /// Pushes the current execution state to the state tag, and is skipped silently when that
        /// tag is missing or invalid.
        /// </summary>
        private void UpdateState()
        {
            var tagRecipeState = RecipeDocument.RecipeEntity.TagRecipeState;
            if (tagRecipeState == null || !tagRecipeState.IsValid)
                return;
            WriteValues(tagRecipeState.MonitoredItemViewModel);
        }

        /// <summary>
        /// Queues writing of the recipe values selected by the context's Index to the given
        /// document. A null or empty Index is rejected before anything is queued.
        /// </summary>
        private void ExecuteCommand(UFRecipeExecutionContext.RecipeExecutionContext context, DocumentManager.ComponentService.IDocument documentToUpdate)
        {
            var state = new CommandExecuteState();
            state.Executer = this;
            state.Document = documentToUpdate;
            state.Context = context;

            if (string.IsNullOrEmpty(state.Context.Index))
            {
                // Assignment replaces every flag in ExecutionState with ErrorOnWritingValues,
                // unlike the enqueue failure below, which keeps the other flags.
                ExecutionState = RecipeExecutionStateEnum.ErrorOnWritingValues;
                log.WarnFormat(global::UFRecipeExecuter.Properties.Resources.ExecutingCommandWarning, state.Context.CommandType, RecipeDocument.Title);
                ResetCommandTag(state.Context);
                return;
            }

            var step = new RecipeCommandStep(state.Context, new Action(state.WriteValues));
            try
            {
                EnqueueCommand(step);
            }
            catch (Exception ex)
            {
                // Clearing and then setting leaves ErrorOnWritingValues set whatever its prior
                // value, and leaves the other flags as they were.
                ExecutionState &= ~RecipeExecutionStateEnum.ErrorOnWritingValues;
                ExecutionState |= RecipeExecutionStateEnum.ErrorOnWritingValues;
                log.Error(ex.Message);
                ResetCommandTag(state.Context);
            }
        }

        private void ImportValues(MonitoredItemViewModel monitoredItem, UFRecipeExecutionContext.RecipeExecutionContext context)
        {
            var closure = new ValueImporter();
            closure.Executer = this;
            closure.MonitoredItem = monitoredItem;
            closure.Context = context;
            closure.ColumnValue = closure.Context.Index;

            // Unlike ExecuteCommand, a disposed executer, an invalid tag or an empty Index returns
            // silently: no error flag is set and the command tag is not reset.
            if (disposed || closure.MonitoredItem == null || !closure.MonitoredItem.IsValid)
                return;
            if (string.IsNullOrEmpty(closure.ColumnValue))
                return;

            // This step is keyed by the tag's resolved node id rather than by the context, and
            // carries closure.ImportRecipeValues as its action.
            var step = new RecipeCommandStep(closure.MonitoredItem.monitoredItem.ResolvedNodeId, new Action(closure.ImportRecipeValues));
            try
            {
                EnqueueCommand(step);
            }
            catch (Exception ex)
            {
                ExecutionState &= ~RecipeExecutionStateEnum.ErrorOnImportingValues;
                ExecutionState |= RecipeExecutionStateEnum.ErrorOnImportingValues;
                log.Error(ex.Message);
                ResetCommandTag(closure.Context);
            }
        }

        private void ReadValues(UFRecipeExecutionContext.RecipeExecutionContext context, DocumentManager.ComponentService.IDocument documentToUpdate)
        {
            var closure = new ExecutionClosure();
            closure.Executer = this;
            closure.Document = documentToUpdate;
            closure.Context = context;

            // Same contract as ExecuteCommand: an empty Index replaces the whole execution state
            // with ErrorOnReadingValues, logs a warning naming the command type and recipe title,
            // and resets the command tag.
            if (string.IsNullOrEmpty(closure.Context.Index))
            {
                ExecutionState = RecipeExecutionStateEnum.ErrorOnReadingValues;
                log.WarnFormat(global::UFRecipeExecuter.Properties.Resources.ExecutingCommandWarning, closure.Context.CommandType, RecipeDocument.Title);
                ResetCommandTag(closure.Context);
                return;
            }

            var step = new RecipeCommandStep(closure.Context, new Action(closure.ReadValues));
            try
            {
                EnqueueCommand(step);
            }
            catch (Exception ex)
            {
                ExecutionState &= ~RecipeExecutionStateEnum.ErrorOnReadingValues;
                ExecutionState |= RecipeExecutionStateEnum.ErrorOnReadingValues;
                log.Error(ex.Message);
                ResetCommandTag(closure.Context);
            }
        }

        private void LoadValues(MonitoredItemViewModel monitoredItem, UFRecipeExecutionContext.RecipeExecutionContext context)
        {
            var loader = new DataSetValueLoader();
            loader.Executer = this;
            loader.MonitoredItem = monitoredItem;
            loader.ExecutionContext = context;
            loader.FilterValue = loader.ExecutionContext.Index;

            if (disposed || loader.MonitoredItem == null || !loader.MonitoredItem.IsValid)
                return;
            if (string.IsNullOrEmpty(loader.FilterValue))
                return;

            // ValueNotFound is cleared before queueing, so each load starts with the flag false.
            loader.ValueNotFound = false;
            var step = new RecipeCommandStep(loader.MonitoredItem.monitoredItem.ResolvedNodeId, new Action(loader.LoadFromDataSet));
            try
            {
                EnqueueCommand(step);
            }
            catch (Exception ex)
            {
                ExecutionState &= ~RecipeExecutionStateEnum.ErrorOnLoadingValues;
                ExecutionState |= RecipeExecutionStateEnum.ErrorOnLoadingValues;
                log.Error(ex.Message);
                ResetCommandTag(loader.ExecutionContext);
            }
        }

        /// <summary>
        /// Writes the raw executionState field, not the ExecutionState property, to the state tag,
        /// then clears ErrorOnUpdatingState on success. Because the write comes before the clear, a
        /// flag left by an earlier failure is sent once more. For example, after a failed write the
        /// next successful call still sends the state with ErrorOnUpdatingState set and then clears
        /// it locally; only the call after that sends it clear.
        /// </summary>
        private void WriteValues(MonitoredItemViewModel stateTag)
        {
            if (disposed || stateTag is null || !stateTag.IsValid)
                return;

            try
            {
                stateTag.WriteValue(executionState);
                executionState &= ~RecipeExecutionStateEnum.ErrorOnUpdatingState;
            }
            catch (Exception ex)
            {
                // Failure sets the flag without rethrowing, so callers such as UpdateState never
                // see the exception.
                executionState |= RecipeExecutionStateEnum.ErrorOnUpdatingState;
                log.Error(ex.Message);
            }
        }

        private void WriteRecipeValues(MonitoredItemViewModel monitoredItem, UFRecipeExecutionContext.RecipeExecutionContext context)
        {
            var writer = new ValueWriter();
            writer.Executer = this;
            writer.MonitoredItem = monitoredItem;
            writer.ExecutionContext = context;
            writer.FilterValue = writer.ExecutionContext.Index;

            // The guards run after the writer is filled in, and an invalid tag or empty Index just
            // drops the request without touching the error state.
            if (disposed || writer.MonitoredItem == null || !writer.MonitoredItem.IsValid)
                return;
            if (string.IsNullOrEmpty(writer.FilterValue))
                return;

            var step = new RecipeCommandStep(writer.MonitoredItem.monitoredItem.ResolvedNodeId, new Action(writer.WriteRecipeValues));
            try
            {
                EnqueueCommand(step);
            }
            catch (Exception ex)
            {
                ExecutionState &= ~RecipeExecutionStateEnum.ErrorOnWritingValues;
                ExecutionState |= RecipeExecutionStateEnum.ErrorOnWritingValues;
                log.Error(ex.Message);
                ResetCommandTag(writer.ExecutionContext);
            }
        }

        /// <summary>
        /// Queues rebuilding of the list tag's row text through ItemBinding.BuildRowText. There is
        /// no execution context here, so no command tag is reset when enqueueing fails.
        /// </summary>
        private void UpdateList(MonitoredItemViewModel listTag)
        {
            var binding = new ItemBinding();
            binding.Executer = this;
            binding.MonitoredItem = listTag;

            if (disposed || binding.MonitoredItem is null || !binding.MonitoredItem.IsValid)
                return;

            var step = new RecipeCommandStep(binding.MonitoredItem.monitoredItem.ResolvedNodeId, new Action(binding.BuildRowText));
            try
            {
                EnqueueCommand(step);
            }
            catch (Exception ex)
            {
                // The flag is only ORed in, which leaves it set and keeps the other flags.
                ExecutionState |= RecipeExecutionStateEnum.ErrorOnUpdatingList;
                log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Tag-based overload of ReadValues that queues ReadValuesState.ReadRecipeValues, keyed by
        /// the tag's resolved node id and filtered by the context's Index. The overload above
        /// queues by context for a document instead.
        /// </summary>
        private void ReadValues(MonitoredItemViewModel monitoredItem, UFRecipeExecutionContext.RecipeExecutionContext context)
        {
            var state = new ReadValuesState();
            state.Executer = this;
            state.MonitoredItem = monitoredItem;
            state.ExecutionContext = context;
            state.FilterValue = state.ExecutionContext.Index;

            if (disposed || state.MonitoredItem == null || !state.MonitoredItem.IsValid)
                return;
            if (string.IsNullOrEmpty(state.FilterValue))
                return;

            var step = new RecipeCommandStep(state.MonitoredItem.monitoredItem.ResolvedNodeId, new Action(state.ReadRecipeValues));
            try
            {
                EnqueueCommand(step);
            }
            catch (Exception ex)
            {
                // As in the other methods, the flag ends set, the other flags are kept, and the
                // context's command tag is reset.
                ExecutionState &= ~RecipeExecutionStateEnum.ErrorOnReadingValues;
                ExecutionState |= RecipeExecutionStateEnum.ErrorOnReadingValues;
                log.Error(ex.Message);
                ResetCommandTag(state.ExecutionContext);
            }
        }
    }
}
