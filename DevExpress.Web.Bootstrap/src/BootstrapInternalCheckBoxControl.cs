/*
 * Builds the markup for a Bootstrap check box or radio button: a root element that holds an input,
 * an optional label with icon and text, and an optional validation error image or text.
 * CreateControlHierarchy builds the element tree from the owner's settings.
 * PrepareControlHierarchy later sets render elements, classes and input attributes on the controls
 * created there. The layout depends on the Bootstrap mode: in Bootstrap 3 the input sits inside
 * the label, while in other modes it sits beside the label. All data comes from the
 * IBSInternalCheckBoxOwner passed in, read at the moment it is needed.
 */
namespace DevExpress.Web.Bootstrap {
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using DevExpress.Web;
	using DevExpress.Web.Internal;
	using DevExpress.Web.Bootstrap.Internal;

	public class BootstrapInternalCheckBoxControl : ASPxInternalWebControl {
		protected internal WebControl LabelControl { get; set; }
		protected internal WebControl InputControl { get; set; }
		protected internal LiteralControl TextControl { get; set; }
		protected WebControl ImageControl { get; private set; }
		protected internal BootstrapEditErrorImageControl ErrorImageControl { get; set; }
		protected IBSInternalCheckBoxOwner Owner { get; private set; }
		/// <summary>
		/// Read once from the configuration in the constructor, so the mode is fixed for the
		/// control's lifetime.
		/// </summary>
		private bool IsBootstrap3 { get; set; }

		public BootstrapInternalCheckBoxControl(IBSInternalCheckBoxOwner owner)
			: this(owner, BootstrapConfigurationSettings.Configuration) { }

		protected internal BootstrapInternalCheckBoxControl(IBSInternalCheckBoxOwner owner, IBootstrapConfiguration bootstrapConfig) {
			this.Owner = owner;
			this.IsBootstrap3 = bootstrapConfig.BootstrapMode == BootstrapMode.Bootstrap3;
		}

		/// <summary>
		/// In Bootstrap 3 inline mode the root itself renders as a label (see TagKey), so no
		/// separate label element is created.
		/// </summary>
		protected bool IsInlineLabel { get { return Owner.InlineMode && IsBootstrap3; } }
		protected bool RequireRenderLabelElement {
			get {
				if(IsInlineLabel)
					return false;
				// Example: not Bootstrap 3, not custom, no error frame, empty LabelText and no
				// icon gives false. No label is created, and PrepareControlHierarchy then sets the
				// input's position to static.
				return IsBootstrap3 || Owner.IsCustom || HasErrorFrame || RequireRenderLabelText;
			}
		}
		private bool RequireRenderLabelText {
			// An icon alone is enough to require the text part; with empty LabelText the literal
			// later shows "&nbsp;".
			get { return !Owner.HideText && (!string.IsNullOrEmpty(Owner.LabelText) || NeedImage); }
		}
		protected bool HasErrorFrame {
			get { return Owner.CheckEdit != null && Owner.CheckEdit.IsErrorFrameRequired; }
		}

		protected override bool HasRootTag() {
			return true;
		}
		protected override HtmlTextWriterTag TagKey {
			get { return !IsInlineLabel ? HtmlTextWriterTag.Div : HtmlTextWriterTag.Label; }
		}

		protected override void ClearControlFields() {
			LabelControl = null;
			InputControl = null;
			ErrorImageControl = null;
		}
		protected override void CreateControlHierarchy() {
			if(RequireRenderLabelElement)
				LabelControl = RenderUtils.CreateWebControl(HtmlTextWriterTag.Label);
			// Text goes into the label when one exists, otherwise straight into the root.
			WebControl textContainer = LabelControl ?? this;
			// Bootstrap 3 nests the input inside the label, or inside the root when it is the
			// inline label; other modes place it under the root.
			WebControl inputParentContainer = !IsBootstrap3 ? this : textContainer;
			// The input is created before the label is added, so in non-Bootstrap 3 modes it comes
			// before the label among the root's children.
			CreateInput(inputParentContainer);
			if(LabelControl != null)
				Controls.Add(LabelControl);
			CreateTextContainerContent(textContainer);
		}
		private void CreateTextContainerContent(WebControl container) {
			if(RequireRenderLabelText) {
				TextControl = new LiteralControl(Owner.LabelText);
				if(IsBootstrap3) {
					if(NeedImage)
						CreateImage(container);
					container.Controls.Add(TextControl);
				} else {
					// Outside Bootstrap 3, the icon and text are wrapped together in a span inside
					// the container.
					WebControl textContainer = RenderUtils.CreateWebControl(HtmlTextWriterTag.Span);
					if(NeedImage)
						CreateImage(textContainer);
					textContainer.Controls.Add(TextControl);
					container.Controls.Add(textContainer);
				}
			}
			if(HasErrorFrame) {
				switch(Owner.CheckEdit.ValidationSettings.ErrorDisplayMode) {
					case ErrorDisplayMode.None:
						break;
					case ErrorDisplayMode.ImageWithTooltip:
						ErrorImageControl = new BootstrapEditErrorImageControl(Owner.CheckEdit);
						container.Controls.Add(ErrorImageControl);
						break;
					// Other display modes show error text: inside the text container outside
					// Bootstrap 3, but at root level after the label in Bootstrap 3.
					default:
						if(!IsBootstrap3)
							container.Controls.Add(new BootstrapEditErrorTextControl(Owner.CheckEdit));
						else
							Controls.Add(new BootstrapEditErrorTextControl(Owner.CheckEdit));
						break;
				}
			}
		}
		protected void CreateInput(WebControl container) {
			InputControl = RenderUtils.CreateWebControl(HtmlTextWriterTag.Input);
			container.Controls.Add(InputControl);
		}

		protected override void PrepareControlHierarchy() {
			base.PrepareControlHierarchy();
			// The root's render element is chosen from the inline, custom and radio flags by
			// GetRenderElement.
			BootstrapRenderUtils.SetRenderElement(this, GetRenderElement(Owner.InputType == "radio"));
			if(LabelControl != null) {
				BootstrapRenderUtils.SetRenderElement(LabelControl, Owner.IsCustom ? BootstrapRenderElement.CheckControlLabel : BootstrapRenderElement.Label);
			} else
				BootstrapRenderUtils.SetPosition(InputControl, BootstrapPosition.Static);
			// The text is reset here from LabelText, so a change made after the hierarchy was
			// built still renders; empty text becomes a non-breaking space so the label keeps
			// visible content.
			if(TextControl != null) TextControl.Text = string.IsNullOrEmpty(Owner.LabelText) ? "&nbsp;" : Owner.LabelText;
			if(ImageControl != null)
				BootstrapRenderUtils.PrepareIconControl(ImageControl, Owner.Icon, false, DesignMode);
			if(HasErrorFrame) {
				RenderUtils.AppendDefaultDXClassName(this, "dxbs-edit-error-frame");
				// At design time a requested error frame is shown statically: as a has-error state
				// on the root in Bootstrap 3, otherwise as an invalid input.
				if(Owner.CheckEdit.DesignMode && Owner.CheckEdit.ShowErrorFrame) {
					if(IsBootstrap3)
						BootstrapRenderUtils.SetRenderState(this, BootstrapRenderState.HasError);
					else
						BootstrapRenderUtils.SetRenderElement(InputControl, BootstrapRenderElement.InvalidFormControl);
				}
			}
			PrepareInput();
		}
		private BootstrapRenderElement GetRenderElement(bool isRadio) {
			if(Owner.InlineMode)
				return GetInlineModeRenderElement(isRadio);
			if(Owner.IsCustom)
				return isRadio ? BootstrapRenderElement.CustomRadioButton : BootstrapRenderElement.CustomCheckBox;
			return isRadio ? BootstrapRenderElement.RadioButton : BootstrapRenderElement.CheckBox;
		}
		private BootstrapRenderElement GetInlineModeRenderElement(bool isRadio) {
			if(Owner.IsCustom)
				return isRadio ? BootstrapRenderElement.CustomInlineRadioButton : BootstrapRenderElement.CustomInlineCheckBox;
			return isRadio ? BootstrapRenderElement.InlineRadioButton : BootstrapRenderElement.InlineCheckBox;
		}
		private void CreateImage(WebControl imageContainer) {
			ImageControl = BootstrapRenderUtils.CreateIconControl();
			RenderUtils.AppendDefaultDXClassName(ImageControl, "image");
			imageContainer.Controls.Add(ImageControl);
		}
		protected bool NeedImage {
			get { return !string.IsNullOrEmpty(Owner.Icon); }
		}

		/// <summary>
		/// Called last in PrepareControlHierarchy, after CreateInput has set InputControl.
		/// </summary>
		protected void PrepareInput() {
			if(!string.IsNullOrEmpty(Owner.InputID))
				InputControl.ID = Owner.InputID;
			BootstrapRenderUtils.SetRenderElement(InputControl, Owner.IsCustom ? BootstrapRenderElement.CheckControlInput : BootstrapRenderElement.FormControl);
			RenderUtils.PrepareInput(InputControl, Owner.InputType, string.Empty, string.Empty);
			// Indeterminate is marked with a data-value attribute because it has no HTML attribute
			// of its own; unchecked emits neither attribute.
			if(Owner.CheckState == CheckState.Indeterminate)
				RenderUtils.SetStringAttribute(InputControl, "data-value", "indeterminate");
			else if(Owner.CheckState == CheckState.Checked)
				RenderUtils.SetStringAttribute(InputControl, "checked", "checked");
			// The input is disabled when either this control or the owner is disabled.
			if(!IsEnabled() || !Owner.Enabled)
				RenderUtils.SetStringAttribute(InputControl, "disabled", "disabled");
		}
	}
}
