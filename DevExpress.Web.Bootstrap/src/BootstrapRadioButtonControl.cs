/*
 * Renders a Bootstrap radio button by wrapping one BootstrapInternalCheckBoxControl and serving as
 * its owner. Each owner property is answered from the BootstrapRadioButton given to the
 * constructor. After the base preparation, the radio button's attributes, CSS class, client
 * visibility and radio button class are copied onto the inner control.
 */
namespace DevExpress.Web.Bootstrap {
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using DevExpress.Web;
	using DevExpress.Web.Internal;
	using DevExpress.Web.Data;
	using DevExpress.Web.Bootstrap.Internal;

	public class BootstrapRadioButtonControl : ASPxInternalWebControl, IBSInternalCheckBoxOwner {
		protected BootstrapRadioButton RadioButton { get; private set; }
		protected BootstrapInternalCheckBoxControl InternalCheckBoxControl { get; private set; }

		string IBSInternalCheckBoxOwner.LabelText {
			get { return RadioButton.GetText(); }
		}
		CheckState IBSInternalCheckBoxOwner.CheckState {
			get { return RadioButton.CheckState; }
		}
		string IBSInternalCheckBoxOwner.InputID {
			// With an external label the input gets the ID "I"; otherwise the empty string makes
			// PrepareInput leave the ID unset.
			get { return !RadioButton.HasExternalLabel ? string.Empty : "I"; }
		}
		string IBSInternalCheckBoxOwner.InputType {
			get { return RadioButton.GetInputType(); }
		}
		bool IBSInternalCheckBoxOwner.InlineMode {
			get { return RadioButton.SettingsBootstrapInternal.InlineModeInternal; }
		}
		bool IBSInternalCheckBoxOwner.HideText {
			// A radio button never hides its text, so its label text renders whenever it is
			// non-empty or an icon is set.
			get { return false; }
		}
		ASPxEdit IBSInternalCheckBoxOwner.CheckEdit {
			get { return RadioButton; }
		}
		string IBSInternalCheckBoxOwner.Icon {
			get { return RadioButton.CssClasses.GetIconCssClass(); }
		}
		bool IBSInternalCheckBoxOwner.IsCustom {
			get { return RadioButton.SettingsBootstrapInternal.IsCustom; }
		}

		public BootstrapRadioButtonControl(BootstrapRadioButton radioButton) {
			this.RadioButton = radioButton;
		}

		protected override void ClearControlFields() {
			InternalCheckBoxControl = null;
		}
		protected override void CreateControlHierarchy() {
			this.InternalCheckBoxControl = CreateInternalCheckBoxControl();
			Controls.Add(this.InternalCheckBoxControl);
		}
		/// <summary>
		/// Derived classes can override this to supply a different inner control; the default
		/// passes this wrapper as owner.
		/// </summary>
		protected virtual BootstrapInternalCheckBoxControl CreateInternalCheckBoxControl() {
			return new BootstrapInternalCheckBoxControl(this);
		}

		protected override void PrepareControlHierarchy() {
			base.PrepareControlHierarchy();
			// Attributes and classes go on the inner control rather than on this wrapper, so the
			// inner control's root element carries them.
			RenderUtils.AssignAttributes(this.RadioButton, this.InternalCheckBoxControl);
			RenderUtils.AppendDefaultDXClassName(this.InternalCheckBoxControl, this.RadioButton.CssClass);
			RenderUtils.SetVisibility(this.InternalCheckBoxControl, this.RadioButton.IsClientVisible(), true);
			RenderUtils.AppendDefaultDXClassName(InternalCheckBoxControl, this.RadioButton.CssClasses.GetRadioButtonCssClass());
		}
	}
}
