/*
 * Gives the Gantt control's renderer a set of shared helpers. It copies the control's attributes,
 * visibility and style onto the rendered GanttControl, builds CSS class names for the layout
 * containers, and creates the tree list through the control's initializer. Each class name is the
 * style prefix from Gantt.Styles followed by a short fixed postfix.
 */
using System.Web.UI.WebControls;
using DevExpress.Web.Internal;

namespace DevExpress.Web.ASPxGantt.Internal {
    public class GanttRenderHelper {
        /// <summary>
        /// Postfixes appended to the style prefix. With a prefix P, the chart container class is P
        /// + "GCC" and the separator bar class is P + "SPB".
        /// </summary>
        internal const string GanttContainerClassPostfix = "GC";
        internal const string GanttChartContainerClassPostfix = "GCC";
        internal const string GanttTreeListContainerClassPostfix = "TLC";
        internal const string GanttSeparatorContainerClassPostfix = "SC";
        internal const string GanttSeparatorDivClassPostfix = "SP";
        internal const string GanttSeparatorBarClassPostfix = "SPB";

        public GanttRenderHelper(ASPxGantt gantt) {
            Gantt = gantt;
        }

        public ASPxGantt Gantt { get; private set; }

        public void AssignMainControlAttributes(GanttControl control) {
            RenderUtils.AssignAttributes(Gantt, control);
            // Visibility follows the control's client-visible flag and is applied after the
            // general attributes are copied.
            RenderUtils.SetVisibility(control, Gantt.IsClientVisible(), true);
        }
        public void AssignMainControlStyle(GanttControl control) {
            GetMainControlStyle().AssignToControl(control);
        }
        public AppearanceStyleBase GetMainControlStyle() {
            return Gantt.GetControlStyle();
        }
        public string GetGanttContainerClassName() {
            return Styles.GetCssClassNamePrefix() + GanttContainerClassPostfix;
        }
        public string GetGanttChartContainerClassName() {
            return Styles.GetCssClassNamePrefix() + GanttChartContainerClassPostfix;
        }
        public string GetGanttTreeListContainerClassName() {
            return Styles.GetCssClassNamePrefix() + GanttTreeListContainerClassPostfix;
        }
        public string GetGanttSeparatorContainerClassName() {
            return Styles.GetCssClassNamePrefix() + GanttSeparatorContainerClassPostfix;
        }
        public string GetGanttSeparatorDivClassName() {
            return Styles.GetCssClassNamePrefix() + GanttSeparatorDivClassPostfix;
        }
        public string GetGanttSeparatorBarClassName() {
            return Styles.GetCssClassNamePrefix() + GanttSeparatorBarClassPostfix;
        }
        /// <summary>
        /// Being virtual, this method can be overridden. The default asks the Gantt for an
        /// initializer and lets that initializer build and set up the tree list.
        /// </summary>
        public virtual GanttTreeList CreateTreeList() {
            var treeListInitializer = Gantt.CreateTreeListInitializer();
            return treeListInitializer.CreateAndInitializeTreeList();
        }
        /// <summary>
        /// Reads through to Gantt.Styles on every access, so the class names always use the
        /// control's current prefix.
        /// </summary>
        protected internal GanttStyles Styles {
            get { return Gantt.Styles; }
        }

    }
}
