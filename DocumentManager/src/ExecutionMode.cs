namespace DocumentManager.ComponentService
{
    /// <summary>
    /// How a document manager runs a document. Design (the default) opens it without running.
    /// </summary>
    public enum ExecutionMode
    {
        Design,
        Interactive,
        iMagPRO1,
        EquipmentExecute,
        ReplaceExecution
    }

    /// <summary>
    /// The folders a document can be asked for through IDocument.GetSpecialFolder.
    /// </summary>
    public enum SpecialFolders
    {
    }
}
