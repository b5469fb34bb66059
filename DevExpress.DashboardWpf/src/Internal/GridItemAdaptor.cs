/*
 * Declares two small grid contracts: one for view models that receive a GridControl in BestFit,
 * and one whose IsBar flag tells whether a format condition is of bar kind.
 */
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.GridData;
using DevExpress.DashboardCommon;
using DevExpress.DashboardWpf.Internal;
using DevExpress.Xpf.Editors;
using DevExpress.Utils;
using DevExpress.Xpf.Editors.Settings;
using System.Windows;
using DevExpress.Xpf.Dashboard.Themes;
using DevExpress.Xpf.Bars;
using DevExpress.DashboardWpf.Native;
using DevExpress.Data.Utils;
using DoragData = System.Windows.DragEventArgs;
using WindowsDragDropEffects = System.Windows.DragDropEffects;

namespace DevExpress.DashboardWpf.Internal {
	public interface IGridItemViewModel {
		void BestFit(DevExpress.Xpf.Grid.GridControl grid);
	}
	public interface IGridFormatConditionInfo {
		bool IsBar { get; }
	}
}
