/*
 * Builds the body of the Gantt dialog for managing resources. It has a text box with an Add button
 * beneath it, then a full-width list box with a Delete button beneath it. PopulateContentGroup
 * adds these items to the content group in that order. Localize later looks two of them up by the
 * names given here and sets their captions.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Utils;
using DevExpress.Web;
using DevExpress.Web.Internal;
using DevExpress.Web.ASPxGantt.Internal;
using DevExpress.Web.FormLayout.Internal.RuntimeHelpers;

namespace DevExpress.Web.ASPxGantt.Forms {
    public class ResourcesForm : GanttDialogBase {

        protected ASPxTextBox Text { get; private set; }
        protected ASPxListBox ResourcesList { get; private set; }
        protected ASPxButton AddButton { get; private set; }
        protected ASPxButton DeleteButton { get; private set; }

        protected override void PopulateContentGroup(LayoutGroup group) {
            // The item name "TxbText" is the key Localize uses to find this item, so the two
            // places must keep the same name.
            Text = DialogsHelper.CreateEditor<ASPxTextBox>(group.Items, "TxbText", "dx-justification", LayoutItemCaptionLocation.Top, 1, true, true, Editors); ;
            AddButton = CreateDialogButton("BtnAdd", "Add");
            AddButton.ID = "AddButton";
            LayoutItem newItemButtonContainer = DialogsHelper.CreateItem(group.Items, "", new Control[] { AddButton });

            ResourcesList = DialogsHelper.CreateEditor<ASPxListBox>(group.Items, "LstResources", "dx-justification", LayoutItemCaptionLocation.Top, 1, true, true, Editors);
            // A width of 100 percent makes the list box span the full width of its layout item.
            ResourcesList.Width = Unit.Percentage(100);

            DeleteButton = CreateDialogButton("BtnDelete", "Delete");
            DeleteButton.ID = "DeleteButton";
            // Both button items are created with an empty name, so Localize does not reach them;
            // their labels come from CreateDialogButton instead.
            LayoutItem buttonsContainer = DialogsHelper.CreateItem(group.Items, "", new Control[] { DeleteButton });
            newItemButtonContainer.HorizontalAlign = buttonsContainer.HorizontalAlign = FormLayoutHorizontalAlign.Left;
        }

        protected override void Localize() {
            MainFormLayout.FindItemOrGroupByName("TxbText").Caption = "Text";
            MainFormLayout.FindItemOrGroupByName("LstResources").Caption = "Resources";
        }

        protected override string GetDialogCssClassName() {
            return "dxgtDlgResourcesForm";
        }
    }
}
