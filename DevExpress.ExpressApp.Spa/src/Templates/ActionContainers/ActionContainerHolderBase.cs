/*
 * Base class for building a client component that hosts the actions of a set of action containers.
 * CreateControl creates the main component, builds a command for each action of each container,
 * and hands that command to RegisterCommand so the subclass can place it. Containers are created
 * on first use and then reused, and SetView supplies the view that subclasses consult. Each
 * command gets an 18-pixel icon made from the action's image, drawn white when
 * NeedToInvertMainColor returns true and dark otherwise.
 */
using System.Collections.Generic;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Spa.Model;
using DevExpress.ExpressApp.Spa.Utils;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Utils;

namespace DevExpress.ExpressApp.Spa.Templates.ActionContainers {
    public abstract class ActionContainerHolderBase {
        protected abstract IList<IActionContainer> CreateContainers();
        protected abstract Component CreateMainComponent();
        protected abstract void RegisterCommand(Command actionCommand, ActionBase action, Component container, IActionContainer actionContainer);
        protected virtual bool NeedToInvertMainColor(Command actionCommand, ActionBase action) {
            return false;
        }
        protected virtual Command CreateActionCommand(ActionBase action, Component container, IActionContainer actionContainer) {
            CommandActionBaseItem actionItem = CreateCommandActionItem(action, actionContainer);
            // The command is built by the item wrapper first, so its own settings are in place
            // before the icon is set.
            Command command = actionItem.CreateControl();
            PatchSvgSettings settings = new PatchSvgSettings();
            settings.ImageSize = 18;
            settings.MainColor = NeedToInvertMainColor(command, action) ? "#FFF" : "#333";
            command.Icon = ImageToStringHelper.GetImageBase64(action.ImageName, settings);
            return command;
        }

        protected virtual CommandActionBaseItem CreateCommandActionItem(ActionBase action, IActionContainer actionContainer) {
            // The checks run in order and the first match wins; every other action type becomes a
            // plain button item.
            if(action is ParametrizedAction) {
                return new ParameterizedCommandActionItem(action);
            }
            if(action is SingleChoiceAction) {
                return new SingleChoiceActionCommandItem(action);
            }
            return new ButtonCommandActionItem(action);
        }

        protected View View => view;
        public string Id { get; set; }
        public void SetView(View view) {
            this.view = view;
        }
        public IList<IActionContainer> GetContainers() {
            // Creation is recorded by a flag, not by a null check, so even a null result from
            // CreateContainers is cached and not requested again.
            if(!containersWereCreated) {
                containersWereCreated = true;
                containers = CreateContainers();
            }
            return containers;
        }
        /// <summary>
        /// The first call triggers container creation through GetContainers. Later calls reuse
        /// those containers but build a new main component and new commands.
        /// </summary>
        public virtual Component CreateControl() {
            Component mainComponent = CreateMainComponent();
            foreach(IActionContainer actionContainer in GetContainers()) {
                foreach(ActionBase action in actionContainer.Actions) {
                    Command actionControl = CreateActionCommand(action, mainComponent, actionContainer);
                    RegisterCommand(actionControl, action, mainComponent, actionContainer);
                }
            }
            return mainComponent;
        }
        private View view;
        private bool containersWereCreated;
        private IList<IActionContainer> containers;
    }
}
