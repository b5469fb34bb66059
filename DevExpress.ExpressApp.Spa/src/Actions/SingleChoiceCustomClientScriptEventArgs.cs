/*
 * Adds the choice item of a single-choice action to the client script arguments, so a script can
 * be given for each item.
 */
using DevExpress.ExpressApp.Actions;

namespace DevExpress.ExpressApp.Spa.Actions {
    public class SingleChoiceCustomClientScriptEventArgs : CustomClientScriptEventArgs {
        public SingleChoiceCustomClientScriptEventArgs(SingleChoiceAction action, ChoiceActionItem choiceActionItem) : base(action) {
            ChoiceActionItem = choiceActionItem;
        }
        public ChoiceActionItem ChoiceActionItem { get; set; }
    }
}
