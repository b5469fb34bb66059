/*
 * Timer callbacks check the OPC UA quality of the command-tag bindings and the value-tag bindings,
 * setting or clearing a timeout flag in ExecutionState, and each timer disposes itself once it has
 * no bindings left to check. Command steps run one at a time through commandQueue. When a task
 * finishes, it is cleared and a new one starts if entries remain. The queue head is removed and
 * completed separately.
 */
using OPCUAViewModel;
using System;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using UFInterfaces;
using UFRecipeExecutionContext;
using UFRecipeSettings.UFRecipeModel;
using System.Collections.Generic;
using Opc.Ua;
using OpcUaRecipeBinding;
using App.Recipes;

namespace UFRecipeExecuter
{
    public partial class UFRecipeExecuter : IDisposable
    {
        // BEGIN: CLASS IMPLEMENTATION

        #region Implementation
        #region Methods
        #region Setup
        #region Timers
        private void CheckCommandTagQuality(object state)
        {
            List<MonitoredItemBinding> bindings = null;

            lock (monitoredItems)
            {
                // Copies the bindings under the lock so the quality loop below works on a snapshot
                // without holding monitoredItems.
                bindings = monitoredItems.ToList();
                // With no bindings left, the status timer stops itself; nulling it keeps later
                // calls from disposing it again.
                if (bindings != null && bindings.Count == 0 && statusTimer != null)
                {
                    statusTimer.Dispose();
                    statusTimer = null;
                }
            }

            if (bindings != null && bindings.Count > 0)
            {
                foreach (var item in bindings)
                {
                    // One bad quality is enough: the flag is set and the method returns, skipping
                    // the clear at the end.
                    if (StatusCode.IsBad(item.Quality))
                    {
                        ExecutionState |= RecipeExecutionStateEnum.TimeoutOnConnectCommandTags;
                        return;
                    }
                }
            }

            // Reached only when no binding reports bad quality, including when there are none, so
            // the timeout flag is cleared.
            ExecutionState &= ~RecipeExecutionStateEnum.TimeoutOnConnectCommandTags;
        }
        private void CheckValueTagQuality(object state)
        {
            List<MonitoredItemBinding> bindings = null;

            lock (contextsById)
            {
                // Same snapshot-and-stop pattern as the command check, applied to the value-tag
                // bindings and pollTimer.
                bindings = contextsById.Values.ToList();
                if (bindings != null && bindings.Count == 0 && pollTimer != null)
                {
                    pollTimer.Dispose();
                    pollTimer = null;
                }
            }

            if (bindings != null && bindings.Count > 0)
            {
                foreach (var item in bindings)
                {
                    if (StatusCode.IsBad(item.Quality))
                    {
                        ExecutionState |= RecipeExecutionStateEnum.TimeoutOnConnectValueTags;
                        return;
                    }
                }
            }

            ExecutionState &= ~RecipeExecutionStateEnum.TimeoutOnConnectValueTags;
        }
        #endregion
        #region Task Implementation
        private void OnCommandTaskCompleted(Task task)
        {
            lock (commandQueue)
            {
                // Reset under the commandQueue lock before deciding on a restart; if entries
                // remain, StartExecutionTask is called to run them.
                executionTask = null;

                if (commandQueue.Count > 0)
                {
                    StartExecutionTask();
                }
            }
        }
        #endregion
        #region NodeId Tag Implementation
        private void ProcessCommandQueue()
        {
            RecipeCommandStep queueEntity = null;

            lock (commandQueue)
            {
                queueEntity = commandQueue[0] as RecipeCommandStep;
                commandQueue.RemoveAt(0);

                if (queueEntity.IsCommandAction)
                {
                    // Only command actions are counted in activeCommandCount, so only they
                    // decrement it when leaving the queue.
                    activeCommandCount--;
                }
            }

            // Complete is called after the lock is released, so its work does not hold
            // commandQueue.
            queueEntity.Complete();
        }
        #endregion
        #endregion
        #endregion
        #endregion
    }
}
