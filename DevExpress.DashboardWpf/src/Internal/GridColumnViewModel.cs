/*
 * Declares view-model contracts for grid columns and the date filter. For a column id,
 * IGridColumnViewModel gives a decimal normalized value and zero position. CalculateBounds takes
 * the same decimal pair with an integer System.Drawing rectangle and returns a rectangle. The
 * interface also supplies edit settings, delta and sparkline data, and picks a column template
 * from a selector and a grid resource provider.
 */
using System.Drawing;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Dashboard.Themes;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.XtraCharts;
using System.Windows;

namespace DevExpress.DashboardWpf.Internal {
	public interface IGridColumnViewModel {
		decimal GetZeroPosition(string columnId);
		decimal NormalizeValue(string columnId, object value);
		string DataId { get; }
		bool IgnoreDeltaColor { get; }
		string GetSparklineTextValue(int value, bool isStartValue);
		BaseEditSettings CreateEditSettings();
		DeltaValueInfo CreateDeltaValueInfo(int value);
		SparklineStyleSettings CreateSparklineEditSettings();
		System.Windows.DataTemplate SelectColumnTemplate(GridColumnGeneratorTemplateSelector selector, DashboardResourceProvider<GridItemThemeKeyExtension, GridItemThemeKeys> resourceProvider);
		Rectangle CalculateBounds(Rectangle rectangle, decimal normalizedValue, decimal zeroPosition, bool value);
	}
	public interface IDateFilterButtonModel {
		string Name { get; }
		bool IsDropDownButton { get; }
		object Context { get; }
	}
	public interface IDateFilterModel {
		DevExpress.Xpf.Editors.DateNavigator.DateNavigatorCalendarView CalendarMinimumView { get; }
	}
}
