/*
 * Gives Gantt dialogs a shared control tree: an outer panel holds a wrapper panel, which holds a
 * form layout with one content group and a footer of buttons. CreateChildControls builds the tree
 * and calls the abstract PopulateContentGroup, where each dialog adds its editors, and
 * PopulateBottomItemControls, which adds the footer buttons (OK and Cancel by default).
 * PrepareChildControls runs afterwards and sets client names with the dxgtDialog_ prefix, the
 * default submit button and the CSS classes, then calls Localize. Buttons made by
 * CreateDialogButton and editors in Editors are reported to the base as the dialog's child buttons
 * and edits. Message is a small dialog with one label and one OK button.
 */
namespace DevExpress.Web.ASPxGantt.Forms {
	using System;
	using System.ComponentModel;
	using System.Web.UI;
	using System.Collections.Generic;
	using System.Linq;
	using DevExpress.Data;
	using DevExpress.Web.FormLayout.Internal.RuntimeHelpers;
	using DevExpress.Web.Utils;
	using DevExpress.Web.ASPxTreeList;
	using DevExpress.Web.Internal;
	using DevExpress.Data.Helpers;
	using DevExpress.Web.Internal.Dialogs;
	using System.Web.UI.WebControls;
	using DevExpress.Utils;
#pragma warning disable 1591
	[ToolboxItem(false)]
	public class GanttDialogFormLayout : DialogFormLayoutBase {

		/// <summary>
		/// Gives the same dxgtDialog_ prefix as GanttDialogBase.GetClientInstanceName, so layout
		/// and dialog names share one client namespace.
		/// </summary>
		public override string GetClientInstanceName(string name) {
			return "dxgtDialog_" + name;
		}

		public override string GetControlCssPrefix() {
			return "dxgt-";
		}
		public override string GetLocalizedText(Enum value) {
			return "";
		}
	}
	[ToolboxItem(false)]
	public abstract class GanttDialogBase : GanttDialogUserControl {

		/// <summary>
		/// PrepareChildControls makes this ID the wrapper panel's default button, so each dialog
		/// must give its submit button this ID.
		/// </summary>
		protected const string SubmitButtonId = "SubmitButton";

		protected ASPxPanel MainPanel { get; private set; }
		protected ASPxPanel FormLayoutWrapper { get; private set; }
		protected IFormLayout MainFormLayout { get; private set; }
		protected string GetClientInstanceName(string name) {
			return "dxgtDialog_" + name;
		}

		/// <summary>
		/// Editors already holds the editors that subclasses pass to DialogsHelper.CreateEditor,
		/// and PopulateEditList lets a subclass add more before the array is taken.
		/// </summary>
		protected override ASPxEditBase[] GetChildDxEdits() {
			PopulateEditList(Editors);
			return Editors.ToArray();
		}

		protected virtual void PopulateEditList(List<ASPxEditBase> list) { }

		/// <summary>
		/// ButtonsList holds every button made through CreateDialogButton, and the hook can add
		/// others before the array is taken.
		/// </summary>
		protected override ASPxButton[] GetChildDxButtons() {
			PopulateButtonList(ButtonsList);
			return ButtonsList.ToArray();

		}

		protected virtual void PopulateButtonList(List<ASPxButton> list) { }
		protected override void CreateChildControls() {
			base.CreateChildControls();
			MainPanel = DialogUtils.ControlProvider.CreateControl<ASPxPanel>();
			MainPanel.ID = "dxpMainPanel";
			this.Controls.Add(MainPanel);

			FormLayoutWrapper = DialogUtils.ControlProvider.CreateControl<ASPxPanel>();
			MainPanel.Controls.Add(FormLayoutWrapper);

			var mainFormLayout = DialogUtils.ControlProvider.CreateControl<IFormLayout>();
			MainFormLayout = mainFormLayout;
			MainFormLayout.Styles.LayoutGroup.Paddings.Padding = Unit.Pixel(0);
			FormLayoutWrapper.Controls.Add(MainFormLayout);
			var group = DialogsHelper.CreateGroup(MainFormLayout.Items);
			// The top padding is copied from the left padding so that both insets of the content
			// group are equal.
			group.Paddings.PaddingTop = group.Paddings.PaddingLeft;
			group.CssClass = "dxgt-dialogContentGroup";
			group.GroupBoxDecoration = DevExpress.Web.GroupBoxDecoration.None;

			// The subclass content is added after MainFormLayout exists, so subclasses can find
			// their items by name in it.
			PopulateContentGroup(group);
			group.GroupBoxStyle.CssClass = "dxgt-dialogFirstLGB";
			var controls = new List<Control>();
			PopulateBottomItemControls(controls);
			// The footer is inserted after the content group is filled, so it comes after that
			// group in the layout's items.
			var footerItem = DialogsHelper.InsertTableView(MainFormLayout.Items, "Footer", 1, controls.ToArray());
			footerItem.ShowCaption = DevExpress.Utils.DefaultBoolean.False;
			footerItem.HorizontalAlign = FormLayoutHorizontalAlign.NotSet;
			footerItem.ParentContainerStyle.CssClass = "dxgt-dialogFooter";
			// Adaptivity is set last, after every item exists. Subclasses override
			// SetupAdaptivityMode to change it.
			SetupAdaptivityMode();
		}

		protected abstract void PopulateContentGroup(LayoutGroup group);

		/// <summary>
		/// MainPanel, FormLayoutWrapper and MainFormLayout are used here, so this method must run
		/// after CreateChildControls has set them.
		/// </summary>
		protected override void PrepareChildControls() {
			base.PrepareChildControls();
			MainPanel.EnableClientSideAPI = true;
			MainPanel.ClientInstanceName = GetClientInstanceName("MainPanel");
			FormLayoutWrapper.DefaultButton = SubmitButtonId;
			FormLayoutWrapper.CssClass = "dxgt-dialogWrapperPanel";
			MainFormLayout.ClientInstanceName = GetClientInstanceName("FormLayout");
			// The cast requires the created IFormLayout to be a WebControl.
			RenderUtils.AppendDefaultDXClassName((WebControl)MainFormLayout, GetDialogCssClassName());
			DialogsHelper.ApplyCommonSettings(MainFormLayout);
			// Localize runs last, so overrides see controls that are fully set up.
			Localize();
		}

		protected virtual void SetupAdaptivityMode() {
			MainFormLayout.SettingsAdaptivity.AdaptivityMode = FormLayoutAdaptivityMode.SingleColumnWindowLimit;
			// 420 is the window inner width at which the layout switches to a single column.
			MainFormLayout.SettingsAdaptivity.SwitchToSingleColumnAtWindowInnerWidth = 420;
		}

		/// <summary>
		/// Only OK gets SubmitButtonId. Cancel keeps its generated ID and is not the default
		/// button.
		/// </summary>
		protected virtual void PopulateBottomItemControls(List<Control> controls) {
			var btnOk = CreateDialogButton("BtnOk", "OK");
			btnOk.ID = SubmitButtonId;
			var btnCancel = CreateDialogButton("BtnCancel", "Cancel");
			controls.Add(btnOk);
			controls.Add(btnCancel);
		}

		protected List<ASPxButton> ButtonsList = new List<ASPxButton>();
		protected List<ASPxEditBase> Editors = new List<ASPxEditBase>();
		protected abstract string GetDialogCssClassName();

		protected virtual void Localize() { }

		/// <summary>
		/// Each button is added to ButtonsList, which GetChildDxButtons reports. AutoPostBack is
		/// false, so a click does not post the page back.
		/// </summary>
		protected ASPxButton CreateDialogButton(string name,string text) {
			var btn = DialogUtils.ControlProvider.CreateControl<ASPxButton>();
			btn.CssClass="dxgtDlgFooterBtn";
			btn.AutoPostBack = false;
			btn.Text = text;
			btn.ClientInstanceName = GetClientInstanceName(name);
			ButtonsList.Add(btn);
			return btn;
		}
	}

	public class Message : GanttDialogBase {
		protected ASPxLabel message { get; private set; }
		protected override void PopulateContentGroup(LayoutGroup group) {
			message= DialogsHelper.CreateEditor<ASPxLabel>(group.Items, "Message", DialogsHelper.CaptionAlignClassName, LayoutItemCaptionLocation.Top, columnSpan: 1, changeItemShowCaption: true, editors: Editors);
			// The item is looked up by the name given to CreateEditor so the label shows without a
			// caption.
			MainFormLayout.FindItemOrGroupByName("Message").ShowCaption = DevExpress.Utils.DefaultBoolean.False;
		}
		protected override void PopulateBottomItemControls(List<Control> controls) {
			var btnOk = CreateDialogButton("BtnOk", "OK");
			btnOk.ID = SubmitButtonId;
			controls.Add(btnOk);
		}
		protected override string GetDialogCssClassName() {
			return "dxgtDlgMessage";
		}
	}
}
#pragma warning restore 1591
