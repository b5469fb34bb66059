/*
 * Collects the Security category actions into one user-info command. CreateMainComponent builds an
 * XafUserInfoCommand with fixed text, id, location, menu placement and an inline icon, and
 * RegisterCommand adds each action command to its Items list.
 */
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Spa.Actions;
using DevExpress.ExpressApp.Spa.Model;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Templates.ActionContainers;
using System.Collections.Generic;

namespace DevExpress.ExpressApp.Spa.Templates.ActionContainers
{
    public class SecurityActionContainerHolder : ActionContainerHolderBase
    {
        /// <summary>
        /// Static and writable, so one value applies to every holder at once; while it is true, the
        /// command with Id "MyDetails" is left out.
        /// </summary>
        public static bool HideMyDetailsAction = true;
        protected override Component CreateMainComponent()
        {
            var result = new XafUserInfoCommand();
            result.Text = "My Account";
            result.Id = "cmd-user-info";
            result.Location = "after";
            result.LocateInMenu = "never";
            // The icon travels inline as a data URI instead of being looked up by image name.
            result.Icon = "data:image/svg+xml;base64,PD94bWwgdmVyc2lvbj0iMS4wIiBlbmNvZGluZz0idXRmLTgiPz48c3ZnIHZlcnNpb249IjEuMSIgaWQ9IkxheWVyXzEiIHhtbG5zPSJodHRwOi8vd3d3LnczLm9yZy8yMDAwL3N2ZyIgeG1sbnM6eGxpbms9Imh0dHA6Ly93d3cudzMub3JnLzE5OTkveGxpbmsiIHg9IjBweCIgeT0iMHB4IiB3aWR0aD0iMjJweCIgaGVpZ2h0PSIyMnB4IiB2aWV3Qm94PSIwIDAgMjIgMjIiIHN0eWxlPSJlbmFibGUtYmFja2dyb3VuZDpuZXcgMCAwIDIyIDIyOyIgeG1sOnNwYWNlPSJwcmVzZXJ2ZSI+PHBhdGggZD0iTTExLDBDNC45LDAsMCw0LjksMCwxMXM0LjksMTEsMTEsMTFzMTEtNC45LDExLTExUzE3LjEsMCwxMSwweiBNMTEsMWM1LjUsMCwxMCw0LjUsMTAsMTBjMCwyLjUtMC45LDQuNy0yLjQsNi41Yy0xLTAuOS0yLjQtMi4xLTIuNC0yLjFMMTMuNSwxNGMtMC4yLTAuMS0wLjQtMC40LTAuNC0wLjZ2LTFjMC4xLTAuMSwwLjEtMC4yLDAuMi0wLjNjMC40LTAuNSwwLjYtMS4xLDAuOC0xLjdjMC40LTAuMiwwLjctMC42LDAuNy0xLjFWOC4yYzAtMC4zLTAuMS0wLjYtMC4zLTAuOFY1LjljMC0wLjIsMC4xLTEuMS0wLjYtMS45Yy0wLjYtMC43LTEuNS0xLTIuOC0xQzkuOCwzLDguOCwzLjMsOC4yLDRDNy41LDQuOCw3LjYsNS44LDcuNiw1Ljl2MS41QzcuNCw3LjcsNy4zLDgsNy4zLDguMnYxLjJjMCwwLjQsMC4yLDAuNywwLjQsMC45YzAuMywxLDAuOCwxLjgsMSwyLjF2MC45YzAsMC4zLTAuMSwwLjUtMC40LDAuNmwtMi41LDEuNGMtMC4xLDAtMC4yLDAuMS0wLjIsMC4yYzAsMC0xLjMsMS4xLTIuMiwxLjlDMS45LDE1LjcsMSwxMy41LDEsMTFDMSw1LjUsNS41LDEsMTEsMXoiLz48L3N2Zz4=";
            // Starts empty; RegisterCommand fills it as commands are registered.
            result.Items = new List<object>();
            return result;
        }

        protected override IList<IActionContainer> CreateContainers()
        {
            return new List<IActionContainer>() { new SimpleActionContainer("Security") };
        }

        protected override void RegisterCommand(Command actionCommand, ActionBase action, Component container, IActionContainer actionContainer)
        {
            // The cast assumes container is the XafUserInfoCommand from CreateMainComponent.
            // Example: with the flag at its default of true, a "MyDetails" command is skipped and
            // every other command is added; with it set to false, all commands are added.
            if (HideMyDetailsAction == false || actionCommand.Id != "MyDetails")
            {
                    ((XafUserInfoCommand)container).Items.Add(actionCommand);
            }
        }
    }
}
