using System;

namespace UFRecipeExecuter
{
    /// <summary>
    /// What a recipe executer is doing and how its last commands ended, as flags: a command sets
    /// its running flag, then its success or error flag.
    /// </summary>
    [Flags]
    public enum RecipeExecutionStateEnum
    {
        None = 0,
        Initialization = 1 << 0,
        Finalization = 1 << 1,
        CommandMonitoring = 1 << 2,
        ValueMonitoring = 1 << 3,
        Waiting = 1 << 4,

        LoadingValues = 1 << 5,
        ReadingValues = 1 << 6,
        WritingValues = 1 << 7,
        SavingValues = 1 << 8,
        DeletingValues = 1 << 9,
        ExportingValues = 1 << 10,
        ImportingValues = 1 << 11,

        SuccessfullLoadingValues = 1 << 12,
        SuccessfullReadValues = 1 << 13,
        SuccessfullWriteValues = 1 << 14,
        SuccessfullSaveValues = 1 << 15,
        SuccessfullDeleteValues = 1 << 16,
        SuccessfullExportValues = 1 << 17,
        SuccessfullImportValues = 1 << 18,
        NotFoundOnLoadingValues = 1 << 19,

        ErrorOnLoadingValues = 1 << 20,
        ErrorOnReadingValues = 1 << 21,
        ErrorOnWritingValues = 1 << 22,
        ErrorOnSavingValues = 1 << 23,
        ErrorOnDeletingValues = 1 << 24,
        ErrorOnExportingValues = 1 << 25,
        ErrorOnImportingValues = 1 << 26,
        ErrorOnUpdatingState = 1 << 27,
        ErrorOnUpdatingList = 1 << 28,
        TimeoutOnConnectCommandTags = 1 << 29,
        TimeoutOnConnectValueTags = 1 << 30,

        /// <summary>Any command running.</summary>
        Executing = LoadingValues | ReadingValues | WritingValues | SavingValues | DeletingValues | ExportingValues | ImportingValues,
        /// <summary>The import writing the imported values to the value tags.</summary>
        ImportingValuesFromOpcUa = ImportingValues,
        /// <summary>Any error.</summary>
        Error = ErrorOnLoadingValues | ErrorOnReadingValues | ErrorOnWritingValues | ErrorOnSavingValues | ErrorOnDeletingValues
            | ErrorOnExportingValues | ErrorOnImportingValues | ErrorOnUpdatingState | ErrorOnUpdatingList | TimeoutOnConnectCommandTags | TimeoutOnConnectValueTags,
    }

    /// <summary>Where the check of a recipe's database stands (per recipe file).</summary>
    public enum RecipeCheckingStateEnum
    {
        None,
        Checking,
        Error,
        Checked,

        // The names the web HMI gives the same states.
        NotChecked = None,
        FailedDatabaseCheck = Error,
    }

    /// <summary>A recipe executer's state changed.</summary>
    public class StateChangedArgs : EventArgs
    {
        public string recipeName;
        public RecipeExecutionStateEnum oldState;
        public RecipeExecutionStateEnum newState;
    }
}
