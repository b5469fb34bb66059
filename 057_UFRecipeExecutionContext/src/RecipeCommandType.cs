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
        /// Show is pinned to 0; the rest count up by one in declared order.
        /// </summary>
        Show = 0,        Load, Save, Remove, Activate, Read, Export, Import
    }
}
