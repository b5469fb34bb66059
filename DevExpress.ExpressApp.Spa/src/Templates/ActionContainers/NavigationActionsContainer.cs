/*
 * An action container that turns its first action into a Navigation control when that action is a
 * SingleChoiceAction. Otherwise, including when it holds no actions, CreateControls returns null.
 * Any further actions are ignored.
 */
using System.Linq;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Spa.Model;
using DevExpress.ExpressApp.Templates.ActionContainers;

namespace DevExpress.ExpressApp.Spa.Templates.ActionContainers {
    public class NavigationActionsContainer : SimpleActionContainer {
        public NavigationActionsContainer(string containerId) : base(containerId) { }
        public Navigation CreateControls() {
            SingleChoiceAction action = this.Actions.FirstOrDefault() as SingleChoiceAction;
            if(action != null) {
                NavigationSingleChoiceActionItem navigationSingleChoiceActionItem = new NavigationSingleChoiceActionItem(action);
                return navigationSingleChoiceActionItem.CreateControls();
            }
            return null;
        }
    }
}
