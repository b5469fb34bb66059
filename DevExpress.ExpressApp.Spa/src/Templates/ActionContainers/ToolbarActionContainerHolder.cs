/*
 * Builds an Appbar toolbar from three groups of action categories: left, center and right. Each
 * category becomes a SimpleActionContainer, and the container's group sets the command's paint
 * style: image only on the left, caption and image elsewhere. Left commands are also given the
 * "before" location. Commands go into selection-independent or selection-dependent lists, and
 * every action in a detail view counts as independent. Selection-dependent commands and
 * Default-type buttons get a white icon. Root list views also get a column chooser command.
 */
using System.Collections.Generic;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Spa.Actions;
using DevExpress.ExpressApp.Spa.Model;
using DevExpress.ExpressApp.Spa.Utils;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Templates.ActionContainers;
using ButtonType = DevExpress.ExpressApp.Spa.Actions.ButtonType;

namespace DevExpress.ExpressApp.Spa.Templates.ActionContainers {
    public class ToolbarActionContainerHolder : ActionContainerHolderBase {
        /// <summary>
        /// These group lists are filled by CreateContainers and read by CalcActionLocation, and
        /// they stay empty until GetContainers first runs.
        /// </summary>
        private readonly List<IActionContainer> leftActionContainers = new List<IActionContainer>();
        private readonly List<IActionContainer> rightActionContainers = new List<IActionContainer>();
        private readonly List<IActionContainer> centerActionContainers = new List<IActionContainer>();
        private readonly List<string> leftCategories;
        private readonly List<string> centerCategories;
        private readonly List<string> rightCategories;
        
        public ToolbarActionContainerHolder(string[] leftCategories, string[] centerCategories, string[] rightCategories) {
            // The category arrays are copied, so later changes to the passed arrays do not affect
            // the holder; a null array throws ArgumentNullException.
            this.leftCategories = new List<string>(leftCategories);
            this.centerCategories = new List<string>(centerCategories);
            this.rightCategories = new List<string>(rightCategories);
        }
        private ToolbarContainerLocation CalcActionLocation(IActionContainer actionContainer) {
            // Center is checked before left. A container in neither list, including one not
            // created by this holder, counts as Right.
            if(centerActionContainers.Contains(actionContainer)) {
                return ToolbarContainerLocation.Center;
            }
            if(leftActionContainers.Contains(actionContainer)) {
                return ToolbarContainerLocation.Left;
            }
            return ToolbarContainerLocation.Right;
        }

        private enum ToolbarContainerLocation {
            Left,
            Right,
            Center
        }

        private ActionItemPaintStyle GetDefaultPaintStyle(ToolbarContainerLocation location) {
            if(location == ToolbarContainerLocation.Left) {
                return ActionItemPaintStyle.Image;
            }
            return ActionItemPaintStyle.CaptionAndImage;
        }

        private void SetItemLocation(Command actionControl, ToolbarContainerLocation location) {
            // Only left commands get a location; center and right commands keep the default.
            if(location == ToolbarContainerLocation.Left) {
                actionControl.Location = "before";
            }
        }

        protected override Component CreateMainComponent() {
            // The holder's Id becomes the toolbar's Id, and both command lists start empty for
            // RegisterCommand to fill.
            return new Appbar() {
                Id = Id,
                SelectionDependent = new List<Command>(),
                SelectionIndependent = new List<Command>()
            };
        }

        protected override IList<IActionContainer> CreateContainers() {
            // This runs once, from GetContainers. The result is ordered left, center, right, which
            // is the order in which CreateControl adds commands.
            foreach(string category in LeftCategories) {
                leftActionContainers.Add(new SimpleActionContainer(category));
            }
            foreach(string category in CenterCategories) {
                centerActionContainers.Add(new SimpleActionContainer(category));
            }
            foreach(string category in RightCategories) {
                rightActionContainers.Add(new SimpleActionContainer(category));
            }
            List<IActionContainer> result = new List<IActionContainer>(40);
            result.AddRange(leftActionContainers);
            result.AddRange(centerActionContainers);
            result.AddRange(rightActionContainers);
            return result;
        }

        protected override void RegisterCommand(Command actionCommand, ActionBase action, Component container, IActionContainer actionContainer) {
            // In a detail view every command is independent; in other views the action's
            // SelectionDependencyType decides.
            bool isIndependent = action.SelectionDependencyType == SelectionDependencyType.Independent || View is DetailView;
            if(isIndependent) {
                ((BaseToolbar)container).SelectionIndependent.Add(actionCommand);
            } else {
                ((BaseToolbar)container).SelectionDependent.Add(actionCommand);
            }
        }

        protected override Command CreateActionCommand(ActionBase action, Component container, IActionContainer actionContainer) {
            Command command = base.CreateActionCommand(action, container, actionContainer);
            SetItemLocation(command, CalcActionLocation(actionContainer));
            return command;
        }

        protected override CommandActionBaseItem CreateCommandActionItem(ActionBase action, IActionContainer actionContainer) {
            CommandActionBaseItem commandActionItem = base.CreateCommandActionItem(action, actionContainer);
            commandActionItem.DefaultPaintStyle = GetDefaultPaintStyle(CalcActionLocation(actionContainer));
            return commandActionItem;
        }

        protected override bool NeedToInvertMainColor(Command actionCommand, ActionBase action) {
            ButtonCommand buttonCommand = actionCommand as ButtonCommand;
            if(buttonCommand != null) {
                // Example: in a list view, a dependent button is always white, while an
                // independent button is white only when its ButtonType is Default. Non-button
                // commands are never inverted.
                bool isIndependent = action.SelectionDependencyType == SelectionDependencyType.Independent || View is DetailView;
                bool isPrimaryAction = !isIndependent;
                bool isPrimaryButton = buttonCommand.ButtonType == ButtonType.Default;
                return isPrimaryAction || isPrimaryButton;
            }
            return false;
        }

        public override Component CreateControl() {
            Component control = base.CreateControl();
            // The column chooser is added after the base build, so it comes last in the
            // independent list. It appears only for root list views.
            if(View != null && View.IsRoot && View is ListView) {
                ((BaseToolbar)control).SelectionIndependent.Add(new ButtonCommand { Id = "cmd-column-chooser" });
            }
            return control;
        }

        /// <summary>
        /// These return the holder's own lists, so callers can change the categories until the
        /// containers are created.
        /// </summary>
        public IList<string> LeftCategories { get { return leftCategories; } }
        public IList<string> CenterCategories { get { return centerCategories; } }
        public IList<string> RightCategories { get { return rightCategories; } }
    }
}
