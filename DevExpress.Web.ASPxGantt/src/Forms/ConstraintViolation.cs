/*
 * Builds a dialog that offers three choices in a vertical radio list, with only an OK button in
 * the footer. The base class calls PopulateContentGroup while it creates child controls, which
 * makes the list. PrepareChildControls runs later and fills the list with items valued 0, 1 and 2,
 * with 0 selected at the start.
 */
namespace DevExpress.Web.ASPxGantt.Forms {
	using System;
	using System.Web.UI;
	using System.Collections.Generic;
	using System.Web.UI.WebControls;
	using DevExpress.Web.FormLayout.Internal.RuntimeHelpers;
	using DevExpress.Web.Internal;
	using DevExpress.Web.Internal.Dialogs;
	public class ConstraintViolation : GanttDialogBase {
		protected ASPxRadioButtonList List { get; private set; }
		protected override void PopulateContentGroup(LayoutGroup group) {
			// The list is created here but stays empty until PrepareChildControls runs, so that
			// method depends on this one running first.
			List = DialogsHelper.CreateEditor<ASPxRadioButtonList>(group.Items, "RblChose", DialogsHelper.CaptionAlignClassName, LayoutItemCaptionLocation.Top, columnSpan: 1, changeItemShowCaption: true, editors: Editors);
			MainFormLayout.FindItemOrGroupByName("RblChose").ShowCaption = DevExpress.Utils.DefaultBoolean.False;
		}

		protected override void PrepareChildControls() {
			base.PrepareChildControls();
			List.Items.Add("Do nothing", 0);
			List.Items.Add("Delete dependency", 1);
			List.Items.Add("Keep Dependency and move", 2);
			List.RepeatDirection = RepeatDirection.Vertical;
			List.Border.BorderStyle = BorderStyle.None;
			// The value type is int so that Value holds the same integers that were passed to
			// Items.Add.
			List.ValueType = typeof(int);
			List.Value = 0;
		}

		protected override void PopulateBottomItemControls(List<Control> controls) {
			var btnOk = CreateDialogButton("BtnOk", "OK");
			// SubmitButtonId matches the base class's DefaultButton, so this button acts as the
			// dialog's submit button.
			btnOk.ID = SubmitButtonId;
			controls.Add(btnOk);
		}

		protected override string GetDialogCssClassName() {
			return "dxgtDlgConstraintViolation";
		}
	}
}
