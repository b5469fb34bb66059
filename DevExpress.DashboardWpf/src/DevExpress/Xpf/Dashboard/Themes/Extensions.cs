/*
 * Declares one enum of theme resource keys for each dashboard visual: the layout item frame, the
 * control itself, the delta value presenter, and item kinds such as chart, card, gauge, grid, map,
 * pie, pivot, range and treemap. No member has an explicit value, so members are numbered from
 * zero in declaration order. Inserting or reordering a member shifts the number of every member
 * after it, which matters wherever a key is stored or compared as an integer. Every enum begins
 * with Template, so that key is 0 in each, and most follow it with ViewStyle as 1.
 */
using System.Windows;
using System.Windows.Controls;
#region DevExpress.Xpf.Dashboard.Themes
namespace DevExpress.Xpf.Dashboard.Themes {
	/// <summary>
	/// Keys for the frame around a dashboard item. Here CaptionTemplate is 1 rather than ViewStyle,
	/// so a key's number does not match the other item enums past Template.
	/// </summary>
	public enum DashboardLayoutItemThemeKeys {
		Template,
		CaptionTemplate,
		Background, 
		BorderBrush,
		BorderThickness,
		CaptionBackground,
		WaitIndicatorForeground,
		CaptionForeground,
		CaptionFontSize,
		CaptionFontWeight,
	}
	public enum BoundImageItemThemeKeys {
		Template,
		ViewStyle,
	}
	public enum CardItemThemeKeys {
		Template,
		ViewStyle,
		Background,
		HighlightedBackground,
		HighlightedBorderBrush,
		MainTextForeground,
		CardItemBackground,
		CardItemBorderBrush,
		CardBackgroundCornerRadius,
	}
	/// <summary>
	/// The longest set. After the view-part keys come one template key per series kind, from
	/// BarSeriesTemplate at 11 through CandleStickTemplate at 31, and then the two legend brushes
	/// at 32 and 33. Adding a series key before CandleStickTemplate would move the two brushes to
	/// 33 and 34.
	/// </summary>
	public enum ChartItemThemeKeys {
		Template,
		ViewStyle,
		SeriesStyle,
		DiagramTemplate,
		DiagramStyle,
		AxisXTemplate,
		AxisXStyle,
		SecondaryAxisYTemplate,
		SecondaryAxisYStyle,
		LegendTemplate,
		LegendStyle,
		BarSeriesTemplate,
		StackedBarSeriesTemplate,
		FullStackedBarSeriesTemplate,
		PointSeriesTemplate,
		LineSeriesTemplate,
		StackedLineSeriesTemplate,
		FullStackedLineSeriesTemplate,
		StepLineSeriesTemplate,
		SplineSeriesTemplate,
		AreaSeriesTemplate,
		StackedAreaSeriesTemplate,
		FullStackedAreaSeriesTemplate,
		StepAreaSeriesTemplate,
		SplineAreaSeriesTemplate,
		StackedSplineAreaSeriesTemplate,
		FullStackedSplineAreaSeriesTemplate,
		RangeAreaSeriesTemplate,
		RangeBarSeriesTemplate,
		BubbleSeriesTemplate,
		StockSeriesTemplate,
		CandleStickTemplate,
		LegendBackgroundBrush,
		LegendForegroundBrush,
	}
	public enum ComboBoxItemThemeKeys {
		Template,
		ViewStyle,
	}
	/// <summary>
	/// Keys for the control as a whole: its dialogs and export or preview templates, title and
	/// subtitle typography, and an IsDarkTheme key next to the brush and color keys.
	/// </summary>
	public enum DashboardControlThemeKeys {
		Template,
		ParametersTemplate,
		ExportTemplate,
		PrintPreviewTemplate,
		PrintPreviewOptionsTemplate,
		ExportDialogStyle,
		ParametersDialogStyle,
		Background,
		MasterFilterIconColor,
		IsDarkTheme,
		FormatConditionBarDrawAxisBrush,
		TitleStyle,
		TitleForeground,
		TitleFontSize,
		TitleFontWeight,
		SubTitleForeground,
		SubTitleFontSize,
		SubTitleFontWeight,
		DataInspectorTemplate,
		DataInspectorStyle
	}
	public enum DateFilterItemThemeKeys {
		Template,
		ViewStyle,
		DatePickerTemplate,
		QuickButtonTemplate,
		QuickButtonTemplateSelector,
		DateNavigatorStyle,
		DatePickerPopupTemplate,
		PopupBackground,
		PopupForeground,
	}
	public enum DeltaValuePresenterThemeKeys {
		Template,
		GoodForeground,
		BadForeground,
		WarningForeground,
		NeutralForeground,
	}
	/// <summary>
	/// The seven view-type template keys, four circular halves or quarters, a full circle and two
	/// linear directions, sit beside ViewTypeTemplateSelector and are followed by gauge brush, font
	/// and scale-label keys.
	/// </summary>
	public enum GaugeItemThemeKeys {
		Template,
		ViewStyle,
		ItemContainerStyle,
		ViewTypeTemplateSelector,
		ViewTypeCircularFullTemplate,
		ViewTypeCircularHalfTemplate,
		ViewTypeCircularQuarterRightTemplate,
		ViewTypeCircularQuarterLeftTemplate,
		ViewTypeCircularThreeFourthTemplate,
		ViewTypeLinearHorizontalTemplate,
		ViewTypeLinearVerticalTemplate,
		CircularGaugeControlTemplate,
		LinearGaugeControlTemplate,
		GaugeHighlightedBackgroundBrush,
		GaugeHighlightedBorderBrush,
		GaugeCaptionForeground,
		GaugeSubCaptionForeground,
		GaugeCaptionFontSize,
		GaugeSubCaptionFontSize,
		GaugeBackgroundCornerRadius,
		GaugeScaleLabelForeground,
	}
	public enum GridItemThemeKeys {
		Template,
		ViewStyle,
		GridViewTemplate,
		GridViewStyle,
		DefaultBackgroundColor,
		DeltaTemplate,
		SparklineTemplate,
		StartEndSparklineTemplate,
		DefaultDashboardColumnTemplate,
		HiddenColumnTemplate,
		HyperlinkColumnTemplate,
	}
	public enum ImageItemThemeKeys {
		Template,
		ViewStyle,
	}
	public enum ListBoxItemThemeKeys {
		Template,
		ViewStyle,
		Foreground,
	}
	/// <summary>
	/// Cluster colors come in four magnitude steps, from tens to millions. The legend and layer
	/// template keys match MapLegendType and MapLayerType members by name, one key per member, so a
	/// new member there needs a matching key here.
	/// </summary>
	public enum MapItemThemeKeys {
		Template,
		ViewStyle,
		LayerTemplateSelector,
		LegendTemplateSelector,
		GradientColorStart,
		GradientColorEnd,
		DeltaColorGood,
		DeltaColorBad,
		DeltaColorWarning,
		ClusterColorTens,
		ClusterColorHundreds,
		ClusterColorThousands,
		ClusterColorMillions,
		GeoPointBackgroundBrush,
		GeoPointHighLightedBackgroundBrush,
		GeoPointBorderBrush,
		GeoPointDisplayTextFontSize,
		GeoPointDisplayTextFontWeight,
		DashboardColorListLegendTemplate,
		DashboardColorScaleLegendTemplate,
		BubbleColorListLegendTemplate,
		BubbleColorScaleLegendTemplate,
		BubbleSizeLegendTemplate,
		PieColorListLegendTemplate,
		PieColorScaleLegendTemplate,
		PieSizeLegendTemplate,
		DashboardsLayerTemplate,
		GeoPointLayerTemplate,
		ClusteredGeoPointLayerTemplate,
		BubbleLayerTemplate,
		PieLayerTemplate,
	}
	public enum PieItemThemeKeys {
		Template,
		ViewStyle,
		PiePointPresenterTemplate,
		ChartStyle,
		ChartDiagramTemplate,
		ChartCrosshairOptionsTemplate,
		PieHighlightedBackgroundBrush,
		PieHighlightedBorderBrush,
		PieBackgroundCornerRadius,
	}
	public enum PivotItemThemeKeys {
		Template,
		ViewStyle,
		DefaultBackgroundColor,
	}
	public enum RangeItemThemeKeys {
		Template,
		ViewStyle,
		RangeControlClientTemplate,
		RangeControlClientStyle,
		CustomPeriodDialogWindowTemplate,
		CustomPeriodDialogWindowStyle,
	}
	public enum TextBoxItemThemeKeys {
		Template,
		ViewStyle,
	}
	public enum TreeViewItemThemeKeys {
		Template,
		ViewStyle,
		TreeListViewTemplate,
		TreeListViewStyle,
	}
	public enum TreemapItemThemeKeys {
		Template,
		ViewStyle,
		ToolTipBackground,
		ToolTipForeground,
		ToolTipFontSize,
		ToolTipFontWeight
	}
}
#endregion
