/*
 * Manages the recipe executer's run cycle: Start binds each valid recipe command tag to a handler,
 * then starts the periodic command-tag quality check and verification, and Stop tears the timers
 * down again. Commands go into commandQueue keyed by identity, and one background task, created on
 * demand and cancelled through cancellationSource, processes that queue. The sync and poll timer
 * methods share one pattern: copy the shared collection under its lock, replace or clear the
 * timer, then start or dispose the filter items outside the lock. ExecutionState flags are set and
 * cleared as each phase begins and ends.
 */
using System;
using System.Collections.Generic;
using UFRecipeExecutionContext;
using UFRecipeSettings.UFRecipeModel;
using OPCUAViewModel;
using Opc.Ua;
using System.Threading.Tasks;
using Opc.Ua.Client;
using ViewModelLib;
using System.Threading;
using ValueEntryRecordDataContainer = System.Collections.Generic.List<System.Tuple<UFRecipeSettings.UFRecipeModel.UFDataValueEntity, System.Data.IDataParameter>>;
using System.Linq;
using OpcUaRecipeBinding;
using App.Recipes;

namespace UFRecipeExecuter
{
    public partial class UFRecipeExecuter : IDisposable
    {
        #region public Methods
        /// <summary>
        /// Initialize the OPCUA notification
        /// </summary>
        /// <param name="recipeName"></param>
        private void Start(string recipeName)
        {
            // Makes Start run once per start/stop cycle; a second call is ignored, so a different
            // recipeName passed then does not replace RecipeName.
            if (isStarted)
            {
                return;
            }
            isStarted = true;
            RecipeDocument.UpdateSessionSettings();
            RecipeName = recipeName;
            // Plain assignment, not a bitwise OR, so any flags left from an earlier run are
            // dropped here.
            ExecutionState = RecipeExecutionStateEnum.Initialization;
            ResetState(false);
            lock (monitoredItems)
            {
                // A tag is bound only if it is present and valid; missing or invalid tags are
                // skipped without error. The index tag goes to ExecuteSyncCommand; load, save,
                // delete, write and read all share DispatchTagChange; list and state go to
                // UpdateList and WriteValues with false as the last argument.
                if (RecipeDocument.RecipeEntity.TagRecipeIndex != null && RecipeDocument.RecipeEntity.TagRecipeIndex.IsValid)
                {
                    monitoredItems.Add(new MonitoredItemBinding(this, RecipeDocument.RecipeEntity.TagRecipeIndex, ExecuteSyncCommand, true));
                }
                if (RecipeDocument.RecipeEntity.TagRecipeLoad != null && RecipeDocument.RecipeEntity.TagRecipeLoad.IsValid)
                {
                    monitoredItems.Add(new MonitoredItemBinding(this, RecipeDocument.RecipeEntity.TagRecipeLoad, DispatchTagChange, true));
                }
                if (RecipeDocument.RecipeEntity.TagRecipeSave != null && RecipeDocument.RecipeEntity.TagRecipeSave.IsValid)
                {
                    monitoredItems.Add(new MonitoredItemBinding(this, RecipeDocument.RecipeEntity.TagRecipeSave, DispatchTagChange, true));
                }
                if (RecipeDocument.RecipeEntity.TagRecipeDelete != null && RecipeDocument.RecipeEntity.TagRecipeDelete.IsValid)
                {
                    monitoredItems.Add(new MonitoredItemBinding(this, RecipeDocument.RecipeEntity.TagRecipeDelete, DispatchTagChange, true));
                }
                if (RecipeDocument.RecipeEntity.TagRecipeWrite != null && RecipeDocument.RecipeEntity.TagRecipeWrite.IsValid)
                {
                    monitoredItems.Add(new MonitoredItemBinding(this, RecipeDocument.RecipeEntity.TagRecipeWrite, DispatchTagChange, true));
                }
                if (RecipeDocument.RecipeEntity.TagRecipeRead != null && RecipeDocument.RecipeEntity.TagRecipeRead.IsValid)
                {
                    monitoredItems.Add(new MonitoredItemBinding(this, RecipeDocument.RecipeEntity.TagRecipeRead, DispatchTagChange, true));
                }
                if (RecipeDocument.RecipeEntity.TagRecipeList != null && RecipeDocument.RecipeEntity.TagRecipeList.IsValid)
                {
                    monitoredItems.Add(new MonitoredItemBinding(this, RecipeDocument.RecipeEntity.TagRecipeList, UpdateList, false));
                }
                if (RecipeDocument.RecipeEntity.TagRecipeState != null && RecipeDocument.RecipeEntity.TagRecipeState.IsValid)
                {
                    monitoredItems.Add(new MonitoredItemBinding(this, RecipeDocument.RecipeEntity.TagRecipeState, WriteValues, false));
                }
            }

            // The command-quality timer is created only if at least one binding was added above.
            StartSyncTimer();
            StartVerification();
            // Clears only the Initialization bit, so flags set by the timer or verification stay
            // in place.
            ExecutionState &= ~RecipeExecutionStateEnum.Initialization;
        }


        /// <summary>
        /// Terminate OPCUA Notification
        /// </summary>
        private void Stop()
        {
            // Stop does nothing unless Start has run, which matches the guard in Start.
            if (isStarted)
            {
                isStarted = false;
                ExecutionState = RecipeExecutionStateEnum.Finalization;
                // StopSyncTimer empties monitoredItems, so the next Start rebuilds every binding
                // from the recipe entity.
                StopSyncTimer();
                StopPollTimer();
                // Set to None once both timers are stopped, replacing Finalization and any
                // remaining flags.
                ExecutionState = RecipeExecutionStateEnum.None;
            }
        }

        private void EnqueueCommand(RecipeCommandStep command)
        {
            lock (commandQueue)
            {
                // Only command actions count toward the limit: with MaxPendingActions at 5 and 5
                // active, a sixth action throws OverflowException, but a step that is not a
                // command action is still queued.
                if (activeCommandCount >= Properties.Settings.Default.MaxPendingActions && command.IsCommandAction)
                {
                    throw new System.OverflowException(String.Format(Properties.Resources.MaxPendingActionsExceeded, command.Identity));
                }

                if (command.IsCommandAction)
                {
                    ++activeCommandCount;
                }
                // The indexer adds or replaces, so a command with an Identity already in the queue
                // takes the earlier entry's place.
                commandQueue[command.Identity] = command;
                // Called while commandQueue is locked, so checking and creating the task cannot
                // run at the same time as another enqueue.
                StartExecutionTask();
            }
        }

        #region Callbacks
        /// <summary>
        /// The null check allows a single processing task at a time; callers are expected to hold
        /// the commandQueue lock, as EnqueueCommand does.
        /// </summary>
        private void StartExecutionTask()
        {
            if (executionTask == null)
            {
                executionTask = Task.Factory.StartNew(ProcessCommandQueue, cancellationSource.Token);
                executionTask.ContinueWith(OnCommandTaskCompleted, cancellationSource.Token);
            }
        }

        private void StopExecutionTask()
        {
            Task lastTask = null;

            #region Cancel Run Command Processing
            // Cancel comes first so the running task can see the token before this method waits
            // for it.
            cancellationSource.Cancel();
            lock (commandQueue)
            {
                // The task reference is read under the lock, but the wait below happens outside
                // it, so the lock is not held while the task finishes.
                lastTask = executionTask;
            }
            if (lastTask != null)
            {
                lastTask.Wait();
            }
            // Disposed only after the wait, so the task never uses a disposed token source.
            cancellationSource.Dispose();
            #endregion
        }

        #endregion
        #endregion
       
        #region private Methods

        private void StartSyncTimer()
        {
            List<MonitoredItemBinding> list = null;
            lock (monitoredItems)
            {
                list = monitoredItems.ToList();
                if (list.Count > 0)
                {
                    if (statusTimer != null)
                    {
                        // The old timer is disposed before it is replaced, so repeated calls do
                        // not leave two timers firing.
                        statusTimer.Dispose();
                    }
                    // The first check and the interval both use defaultSyncTimeout; with 500 the
                    // first check runs at 500 ms and then every 500 ms.
                    statusTimer = new Timer(CheckCommandTagQuality, this, TimeSpan.FromMilliseconds(Properties.Settings.Default.defaultSyncTimeout), TimeSpan.FromMilliseconds(Properties.Settings.Default.defaultSyncTimeout));
                }
            }
            if (list != null && list.Count > 0)
            {
                // Items are started from the copy, outside the lock, so the filter calls never run
                // while monitoredItems is locked.
                list.ForEach(DataValueFilters.Instance.StartItem);
            }
        }

        private void StopSyncTimer()
        {
            List<MonitoredItemBinding> list = null;
            lock (monitoredItems)
            {
                list = monitoredItems.ToList();
                // The list is cleared and the timer disposed under the lock, so the timer cannot
                // be restarted against bindings that are being removed.
                monitoredItems.Clear();
                if (statusTimer != null)
                {
                    statusTimer.Dispose();
                    statusTimer = null;
                }
            }
            if (list != null && list.Count > 0)
            {
                list.ForEach(DataValueFilters.Instance.DisposeItem);
            }
            ExecutionState &= ~RecipeExecutionStateEnum.CommandMonitoring;
        }

        /// <summary>
        /// Same pattern as StartSyncTimer, but over the value contexts in contextsById, with
        /// CheckValueTagQuality as the callback.
        /// </summary>
        private void StartPollTimer()
        {
            List<MonitoredItemBinding> list = null;
            lock (contextsById)
            {
                list = contextsById.Values.ToList();
                if (list.Count > 0)
                {
                    if (pollTimer != null)
                    {
                        pollTimer.Dispose();
                    }
                    pollTimer = new Timer(CheckValueTagQuality, this, TimeSpan.FromMilliseconds(Properties.Settings.Default.defaultSyncTimeout), TimeSpan.FromMilliseconds(Properties.Settings.Default.defaultSyncTimeout));
                }
            }
            if (list != null && list.Count > 0)
            {
                list.ForEach(DataValueFilters.Instance.StartItem);
            }
        }

        private void StopPollTimer()
        {
            List<MonitoredItemBinding> list = null;
            lock (contextsById)
            {
                list = contextsById.Values.ToList();
                // Clearing contextsById here means value contexts have to be registered again
                // before StartPollTimer will create a timer.
                contextsById.Clear();
                if (pollTimer != null)
                {
                    pollTimer.Dispose();
                    pollTimer = null;
                }
            }
            if (list != null && list.Count > 0)
            {
                list.ForEach(DataValueFilters.Instance.DisposeItem);
            }
            ExecutionState &= ~RecipeExecutionStateEnum.ValueMonitoring;
        }

        private void ApplyDataValues(UFRecipeEntity recipeEntity)
        {
            // Passes each entry of the recipe's flattened data-value collection to
            // WrapDataValueReferences, in collection order.
            recipeEntity.GetFlatDataValuesCollection().ForEach(DataValueFilters.Instance.WrapDataValueReferences);
        }
        #endregion


    }
}
