/*
 * Supplies the toolbar holder for SPA windows: a ToolbarActionContainerHolder built from three
 * category lists, given the client id "viewToolbar".
 */
using DevExpress.ExpressApp.Spa.Templates.ActionContainers;
using DevExpress.Persistent.Base;

namespace DevExpress.ExpressApp.Spa.Templates
{
    public class SpaWindowTemplate : SpaWindowTemplateBase
    {
        protected override ActionContainerHolderBase CreateToolbarActionContainerHolder()
        {
            // The three arrays fill the left, center and right category parameters. Only
            // "AccentActions" goes on the left and the center list is empty. Every other category
            // goes to the right, both the framework's predefined categories and the plain string
            // names "PopupActions", "Link" and "Diagnostic".
            var result = new ToolbarActionContainerHolder(new string[] { "AccentActions" }, 
                                                          new string[0],
                                                          new string[]{
                                                              PredefinedCategory.Export.ToString(),
                                                              "PopupActions",
                                                              "Link",
                                                              PredefinedCategory.RecordsNavigation.ToString(),
                                                              PredefinedCategory.SaveActions.ToString(),
                                                              PredefinedCategory.Edit.ToString(),
                                                              PredefinedCategory.Print.ToString(),
                                                              PredefinedCategory.Filters.ToString(),
                                                              PredefinedCategory.ObjectsCreation.ToString(),
                                                              PredefinedCategory.Reports.ToString(),
                                                              PredefinedCategory.Summary.ToString(),
                                                              PredefinedCategory.PopupActions.ToString(),
                                                              PredefinedCategory.Analysis.ToString(),
                                                              PredefinedCategory.FullTextSearch.ToString(),
                                                              PredefinedCategory.Tools.ToString(),
                                                              "Diagnostic",
                                                              PredefinedCategory.Security.ToString(),
                                                              PredefinedCategory.Unspecified.ToString(),
                                                          });
            // Each call creates a new holder, and every holder made here carries this same id.
            result.Id = "viewToolbar";
            return result;
        }
    }
}
