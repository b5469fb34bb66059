/*
 * Declares an empty internal class with no members.
 */
namespace DevExpress.Web.ASPxGantt {
    #region For internal use!

    internal class GanttToolboxBitmapAccess {
    }
    #endregion For internal use!
}
