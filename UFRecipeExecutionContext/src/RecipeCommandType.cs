using System.Resources;
using Utilities;

namespace UFRecipeExecutionContext
{
    /// <summary>
    /// Recipe command types.
    /// </summary>
    public enum RecipeCommandType
    {
        /// <summary>
        /// Show is pinned to 0; the rest count up by one in declared order. Project files store
        /// these names and the web client sends these numbers, so both stay as they are.
        /// </summary>
        Show = 0,        Load, Save, Remove, Activate, Read, Export, Import,

        // The recipe executer's other commands: Edit, and ReadAndLoad (load the recipe the read
        // tag names); the program steps share the same command queue.
        Edit, ReadAndLoad, PMMacro, SetValue, SystemMacro, Clip, Delay, Formula, OPCUA,

        // The names the executer and its command tags give the same commands.
        ShowValues = Show, SaveValues = Save, DeleteValues = Remove, Delete = Remove,
        Write = Activate, ReadValues = Read, ExportValues = Export, ImportValues = Import, EditValues = Edit
    }
}
