/*
 * Defines five control kinds for recipe items, numbered from EditDisplay to ListView.
 */
using System.Runtime.CompilerServices;
namespace WebNExTHMI.PlatformComponents
{
    public enum RecipeItemControlType
    {
        EditDisplay,
        CheckBox,
        RadioButton,
        ComboBox,
        ListView
    }
}
