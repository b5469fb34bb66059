/*
 * Sets Gantt styling. GanttStyles gives the "dxgt" CSS prefix and a "dxgtDialog" class name.
 * GanttDialogFormStyles changes the popup defaults so the modal background copies the
 * ModalBackLite style at full opacity and the window content has zero padding.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web.ASPxGantt {
	public class GanttStyles : StylesBase {
		const string ClassNamePrefix = "dxgt";
		public const string DialogClassName = ClassNamePrefix + "Dialog";

		public GanttStyles(DevExpress.Web.Internal.ISkinOwner owner)
			: base(owner) { }
		protected internal override string GetCssClassNamePrefix() {
			return ClassNamePrefix;
		}
	}
	public class GanttDialogFormStyles : PopupControlStyles {
		public GanttDialogFormStyles(DevExpress.Web.Internal.ISkinOwner owner)
			: base(owner) { }
		protected internal override PopupControlModalBackgroundStyle GetDefaultModalBackgroundStyle() {
			var style = new PopupControlModalBackgroundStyle();
			style.CopyFrom(CreateStyleByName("ModalBackLite"));
			// Opacity is set after CopyFrom, so it replaces whatever opacity the named style
			// carries.
			style.Opacity = 1;
			return style;
		}
		protected internal override PopupWindowContentStyle GetDefaultContentStyle() {
			// The base content style is kept and only its paddings are replaced, so its other
			// defaults stay in place.
			var style = base.GetDefaultContentStyle();
			style.Paddings.Assign(new Paddings(Unit.Pixel(0)));
			return style;
		}
	}
}
