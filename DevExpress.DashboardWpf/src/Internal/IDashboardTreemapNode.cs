/*
 * Read-only treemap node: label, color, value and tooltip, with Children forming a tree flagged by
 * IsRoot and IsLeaf.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace DevExpress.DashboardWpf.Internal {
    public interface IDashboardTreemapNode {
        string Label { get; }
        IEnumerable<IDashboardTreemapNode> Children { get; }
        Color Color { get; }
        bool IsLeaf { get; }
        bool IsRoot { get; }
        object Value { get; }
        object ToolTip { get; }

    }
}
