using System;
using App.Recipes;
using DocumentManager.ComponentService;
using OpcUaRecipeBinding;
using OPCUAViewModel;
using UFRecipeExecutionContext;
using UFRecipeSettings.UFRecipeModel;

namespace UFRecipeExecuter
{
    public partial class UFRecipeExecuter : IDisposable
    {
        /// <summary>
        /// Shows the stored recipe named by Index on the value tags: its values are loaded from
        /// the database and written to each value tag once the tag is connected.
        /// </summary>
        private void ShowValues(RecipeExecutionContext c, IDocument parent)
        {
            CommandScope scope = new CommandScope();
            scope.Executer = this;
            scope.ExecutionContext = c;
            if (string.IsNullOrEmpty(c.Index))
            {
                ExecutionState = RecipeExecutionStateEnum.ErrorOnLoadingValues;
                log.WarnFormat(Properties.Resources.ExecutingCommandWarning, c.CommandType, RecipeDocument.Title);
                ResetCommandTag(c);
                return;
            }
            RecipeCommandStep step = new RecipeCommandStep(scope.ExecutionContext, scope.LoadValues);
            try
            {
                EnqueueCommand(step);
            }
            catch (Exception err)
            {
                ExecutionState &= ~RecipeExecutionStateEnum.ErrorOnLoadingValues;
                ExecutionState |= RecipeExecutionStateEnum.ErrorOnLoadingValues;
                log.Error(err.Message);
                ResetCommandTag(c);
            }
        }

        /// <summary>
        /// The recipe's values go to the value tags as for ShowValues; they are edited there and
        /// SaveValues stores them.
        /// </summary>
        private void EditValues(RecipeExecutionContext c, IDocument parent)
        {
            ShowValues(c, parent);
        }

        /// <summary>
        /// A value tag bound for a command reported its value: the command's step for that tag.
        /// </summary>
        private void OnMonitoredItemChanged(MonitoredItemViewModel monitoredItem, RecipeExecutionContext context)
        {
            switch (context.CommandType)
            {
                case RecipeCommandType.SaveValues:
                    new ItemSubscriptionScope { Executer = this, MonitoredItem = monitoredItem, ExecutionContext = context }.UpdateValues();
                    break;
                case RecipeCommandType.ReadValues:
                    ReadValues(monitoredItem, context);
                    break;
                case RecipeCommandType.Write:
                    WriteRecipeValues(monitoredItem, context);
                    break;
                case RecipeCommandType.ImportValues:
                    ImportValues(monitoredItem, context);
                    break;
                default:
                    LoadValues(monitoredItem, context);
                    break;
            }
        }

        /// <summary>
        /// Forgets the values earlier loads gave their defaults to; with clearState, the state
        /// flags too.
        /// </summary>
        private void ResetState(bool clearState)
        {
            pendingIds.Clear();
            if (clearState)
                ExecutionState = RecipeExecutionStateEnum.None;
        }

        private sealed partial class ItemSubscriptionScope
        {
            public UFRecipeExecuter Executer;
            public MonitoredItemViewModel MonitoredItem;
            public RecipeExecutionContext ExecutionContext;
        }

        private sealed partial class ExecutionClosure
        {
            public UFRecipeExecuter Executer;
            public IDocument Document;
            public RecipeExecutionContext Context;
        }

        private sealed partial class ContextClosure
        {
            internal void SaveValues() => Executer.SavingTableValues(Context);
        }

        private sealed partial class CommandExecuteState
        {
            internal void WriteValues() => Executer.WriteValues(Document, Context);
        }

        private sealed class DeleteValuesScope
        {
            public UFRecipeExecuter Executer;
            public RecipeExecutionContext Context;

            internal void DeleteValues() => Executer.DeletingTableValues(Context);
        }

        private sealed class ExecutionScope
        {
            public UFRecipeExecuter Executer;
            public RecipeExecutionContext Context;

            internal void ExportValues() => Executer.Export(Context);
        }

        private sealed class DataValueHandlerScope
        {
            public UFRecipeExecuter Executer;
            public RecipeExecutionContext Context;

            internal void ImportValues() => Executer.Import(Context);
        }

        /// <summary>
        /// What the commands do with each binding, and which values and groups they take: a
        /// value shown on a tag, a value written to and read from a field tag, the whole recipe
        /// or a group at its method address (in OID order), a value at an address of its own.
        /// </summary>
        private sealed class DataValueFilters
        {
            internal static readonly DataValueFilters Instance = new DataValueFilters();

            internal void StartItem(MonitoredItemBinding item) => item.RegisterObservers();

            internal void DisposeItem(MonitoredItemBinding item) => item.Dispose();

            /// <summary>The value its tag holds now becomes the value's own.</summary>
            internal void WrapDataValueReferences(UFDataValueEntity v) => v.SetValue(v.TagDataValue?.MonitoredItemViewModel?.DataValue?.Value);

            internal bool HasValidTagReference(UFDataValueEntity v) => v.TagDataValue != null;

            internal bool HasValidTagIOReference(UFDataValueEntity v) => v.IsTagIOReferenceValid();

            internal bool IsWritableAddressed(UFDataValueEntity v) => v.IsWritable() && string.IsNullOrEmpty(v.StartingAddress);

            internal bool IsReadableAddressed(UFDataValueEntity v) => v.IsReadable() && string.IsNullOrEmpty(v.StartingAddress);

            internal bool IsGroupWritable(UFGroupEntity g) => g.IsWritable();

            internal bool IsGroupReadable(UFGroupEntity g) => g.IsReadable();

            internal bool HasCommunicationAddress(UFDataValueEntity v) => v.UseInCommunication && string.IsNullOrEmpty(v.StartingAddress);

            internal int GetOid(UFDataValueEntity v) => v.OID;

            internal bool IsWritableWithAddress(UFDataValueEntity v) => v.IsWritable() && !string.IsNullOrEmpty(v.StartingAddress);

            internal bool IsReadableWithAddress(UFDataValueEntity v) => v.IsReadable() && !string.IsNullOrEmpty(v.StartingAddress);
        }
    }
}
