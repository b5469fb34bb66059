/*
 * Main window template exposing two kinds of action containers: one navigation container for the
 * views-navigation category and the containers of a security holder. GetContainers lists the
 * navigation container first, then the security ones.
 */
using DevExpress.ExpressApp.Spa.Templates.ActionContainers;
using DevExpress.ExpressApp.Templates;
using DevExpress.Persistent.Base;
using System.Collections.Generic;

namespace DevExpress.ExpressApp.Spa.Templates
{
    public class SpaMainWindowTemplate : WindowTemplateBase
    {
        private readonly SecurityActionContainerHolder securityActionContainerHolder = new SecurityActionContainerHolder();
        private NavigationActionsContainer navigationActionsContainer;

        public override ICollection<IActionContainer> GetContainers()
        {
            var result = new List<IActionContainer>();
            result.Add(NavigationActionsContainer);
            result.AddRange(securityActionContainerHolder.GetContainers());
            return result;
        }

        /// <summary>
        /// Created on first access and then reused, so every GetContainers call returns the same
        /// navigation instance.
        /// </summary>
        public NavigationActionsContainer NavigationActionsContainer => navigationActionsContainer ?? (navigationActionsContainer = new NavigationActionsContainer(PredefinedCategory.ViewsNavigation.ToString()));
        public ActionContainerHolderBase SecurityActionContainerHolder => securityActionContainerHolder;
        public override void CreateControls()
        {
        }
    }
}
