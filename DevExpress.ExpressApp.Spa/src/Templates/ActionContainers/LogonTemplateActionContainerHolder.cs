/*
 * Lays out the logon window's actions. Only the Logon category is collected, each action command
 * is appended in order to a vertical StackPanel, and button commands are widened to fill it.
 */
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Spa.Actions;
using DevExpress.ExpressApp.Spa.Model;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Templates.ActionContainers;
using DevExpress.Persistent.Base;
using System.Collections.Generic;

namespace DevExpress.ExpressApp.Spa.Templates.ActionContainers
{
    public class LogonTemplateActionContainerHolder : ActionContainerHolderBase
    {
        protected override Component CreateMainComponent()
        {
            return new StackPanel();
        }

        protected override IList<IActionContainer> CreateContainers()
        {
            return new List<IActionContainer>() { new SimpleActionContainer(PredefinedCategory.Logon.ToString()) };
        }

        protected override void RegisterCommand(Command actionCommand, ActionBase action, Component container, IActionContainer actionContainer)
        {
            ((StackPanel)container).Components.Add(actionCommand);
        }

        protected override Command CreateActionCommand(ActionBase action, Component container, IActionContainer actionContainer)
        {
            var command = base.CreateActionCommand(action, container, actionContainer);
            var buttonCommand = command as ButtonCommand;
            if (buttonCommand != null)
            {
                // An existing width entry is kept; 100% is set only when there is no style or no
                // width yet.
                if (buttonCommand.Style == null || buttonCommand.Style.ContainsKey("width") == false)
                    buttonCommand.SetStyle("width", "100%");
                // The command with Id "Logon" also becomes the default button and gets a 20px top
                // margin.
                if (buttonCommand.Id == "Logon")
                {
                    buttonCommand.ButtonType = ButtonType.Default;
                    buttonCommand.SetStyle("marginTop", "20px");
                }
            }
            return command;
        }
    }
}
