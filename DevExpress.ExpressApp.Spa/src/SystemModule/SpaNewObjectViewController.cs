/*
 * Changes how the New action behaves. On the client side, picking an item opens a window showing
 * the default detail view of the picked class in view mode. Each state update rebuilds the
 * action's items from the descendant items. The client script handler is attached in OnActivated
 * and detached in OnDeactivated, before the base deactivation runs.
 */
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Spa.Actions;
using DevExpress.ExpressApp.SystemModule;
using System;
using System.Collections.Generic;

namespace DevExpress.ExpressApp.Spa.SystemModule {
    public class SpaNewObjectViewController : NewObjectViewController {
        protected override void OnActivated() {
            base.OnActivated();
            NewObjectAction.GetClientScriptsManager().CustomizeOnExecuteClientScript += NewObjectAction_CustomizeOnExecuteClientScript;
        }
        protected override void OnDeactivated() {
            NewObjectAction.GetClientScriptsManager().CustomizeOnExecuteClientScript -= NewObjectAction_CustomizeOnExecuteClientScript;
            base.OnDeactivated();
        }
        private void NewObjectAction_CustomizeOnExecuteClientScript(object sender, CustomClientScriptEventArgs e) {
            // The cast throws InvalidCastException if the event args are of any other type. The
            // item's Data must hold a Type, because it is cast for the model class lookup.
            var singleChoiceCustomClientScriptEventArgs = (SingleChoiceCustomClientScriptEventArgs)e;
            if(singleChoiceCustomClientScriptEventArgs.ChoiceActionItem != null) {
                var modelClass = Application.Model.BOModel.GetClass((Type)singleChoiceCustomClientScriptEventArgs.ChoiceActionItem.Data);
                ((SpaApplication)Application).WindowManager.CreateWindow(modelClass.DefaultDetailView, ViewEditMode.View);
            }
        }

        protected override void UpdateActionState() {
            base.UpdateActionState();
            // Clearing and refilling happen inside one BeginUpdate/EndUpdate pair, and the finally
            // block still ends the update if CollectDescendantItems throws.
            NewObjectAction.BeginUpdate();
            try {
                NewObjectAction.Items.Clear();
                IList<ChoiceActionItem> items = CollectDescendantItems();
                NewObjectAction.Items.AddRange(items);
            } finally {
                NewObjectAction.EndUpdate();
            }
            // This is raised after the items are rebuilt, so handlers see the final item list.
            OnUpdateNewObjectAction();
        }
    }
}
