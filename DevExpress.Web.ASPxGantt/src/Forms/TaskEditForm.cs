/*
 * Builds the body of the Gantt task-editing dialog: a title box, start and end date-time pickers,
 * a progress spinner, a resources token box and a button that opens the resources manager.
 * PopulateContentGroup creates each editor through DialogsHelper, adds it to the content group and
 * keeps a reference to it in a property. Localize afterwards assigns captions by looking the items
 * up under the names passed here.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Utils;
using DevExpress.Web;
using DevExpress.Web.Internal;
using DevExpress.Web.FormLayout.Internal.RuntimeHelpers;

namespace DevExpress.Web.ASPxGantt.Forms {
    public class TaskEditForm : GanttDialogBase {

        protected ASPxTextBox Name { get; private set; }
        protected ASPxSpinEdit Percentage { get; private set; }
        protected ASPxDateEdit Start { get; private set; }
        protected ASPxDateEdit End { get; private set; }

        protected ASPxTokenBox Resources { get; private set; }
        protected ASPxButton ResourceButton { get; private set; }

      

        protected override void PopulateContentGroup(LayoutGroup group) {
            Name = DialogsHelper.CreateEditor<ASPxTextBox>(group.Items, "TxbName", "dx-justification", LayoutItemCaptionLocation.Left, 1, true, true, Editors); ;
            Start = DialogsHelper.CreateEditor<ASPxDateEdit>(group.Items, "DateStart", "dxre-dialogEditor", LayoutItemCaptionLocation.NotSet, 1, true, true, Editors);
            End = DialogsHelper.CreateEditor<ASPxDateEdit>(group.Items, "DateEnd", "dxre-dialogEditor", LayoutItemCaptionLocation.NotSet, 1, true, true, Editors);
            // Both date editors show a time section and share one edit and display format:
            // day/month/year, then a 12-hour clock with an AM/PM designator. A value therefore
            // reads the same while it is typed and when it is shown.
            Start.TimeSectionProperties.Visible = End.TimeSectionProperties.Visible = true;
            Start.EditFormatString = End.EditFormatString = "dd/MM/yyyy hh:mm tt";
            Start.DisplayFormatString = End.DisplayFormatString = "dd/MM/yyyy hh:mm tt";

            Percentage = DialogsHelper.CreateEditor<ASPxSpinEdit>(group.Items, "SpnPercentage", "dx-justification", LayoutItemCaptionLocation.Left, 1, true, true, Editors);
            // The spinner is limited to 0 through 100 and, with the Float number type, accepts
            // fractional progress values.
            Percentage.MinValue = 0;
            Percentage.MaxValue = 100;
            Percentage.NumberType = SpinEditNumberType.Float;

            Resources = DialogsHelper.CreateEditor<ASPxTokenBox>(group.Items, "TkbResources", "dx-justification", LayoutItemCaptionLocation.Left, 1, true, true, Editors);
            // With custom tokens disabled, only entries in the token box's item list can be chosen
            // as resources.
            Resources.AllowCustomTokens = false;

            ResourceButton = CreateDialogButton("BtnResources", "Resources Manager"); 
            ResourceButton.ID = "ResourcesButton";
            ResourceButton.RenderMode = ButtonRenderMode.Outline;
            // The button sits in its own item named "ButtonResources", with its caption hidden and
            // left alignment, so it appears as a bare button under the editors.
            LayoutItem buttonsContainer = DialogsHelper.CreateItem(group.Items, "ButtonResources", new Control[] { ResourceButton });
            buttonsContainer.HorizontalAlign = FormLayoutHorizontalAlign.Left;
            buttonsContainer.ShowCaption = DefaultBoolean.False;
        }
        
        

        /// <summary>
        /// Each name here must match the one passed to CreateEditor in PopulateContentGroup. The
        /// resources button item is not given a caption.
        /// </summary>
        protected override void Localize() {
            MainFormLayout.FindItemOrGroupByName("TxbName").Caption = "Title";
            MainFormLayout.FindItemOrGroupByName("SpnPercentage").Caption = "Progress";
            MainFormLayout.FindItemOrGroupByName("DateStart").Caption = "Start";
            MainFormLayout.FindItemOrGroupByName("DateEnd").Caption = "End";
            MainFormLayout.FindItemOrGroupByName("TkbResources").Caption = "Resources";
        }

        protected override string GetDialogCssClassName() {
            return "dxgtDlgTaskEditForm";
        }
    }
}
