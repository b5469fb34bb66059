/*
 * Picks the template for a dashboard chart series from its ChartSeriesType. Each template is
 * resolved through a DashboardResourceProvider keyed by ChartItemThemeKeys. For each type the
 * provider is handed the matching theme key, plus a getter and a setter for one of this selector's
 * properties, so any template it assigns passes through that property's sealing setter. Several
 * types share a template: HighLowClose and Stock both use the stock template, and a type with no
 * case of its own gets the bar template. Items that are not IChartSeriesItem get no template.
 */
using System.ComponentModel.Design.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using DevExpress.DashboardWpf;
using DevExpress.Xpf.Charts;


namespace DevExpress.Xpf.Dashboard.Themes {
    public class SeriesTemplateSelector : DevExpress.DashboardWpf.Internal.DashboardDataTemplateSelector<ChartItemThemeKeyExtension, ChartItemThemeKeys> {

        /// <summary>
        /// Backing fields for the properties below; each holds either null or a template that its
        /// setter has sealed.
        /// </summary>
        DataTemplate barSeriesTemplate;
        DataTemplate stackedBarSeriesTemplate;
        DataTemplate fullStackedBarSeriesTemplate;
        DataTemplate pointSeriesTemplate;
        DataTemplate lineSeriesTemplate;
        DataTemplate stackedLineSeriesTemplate;
        DataTemplate fullStackedLineSeriesTemplate;
        DataTemplate stepLineSeriesTemplate;
        DataTemplate splineSeriesTemplate;
        DataTemplate areaSeriesTemplate;
        DataTemplate stackedAreaSeriesTemplate;
        DataTemplate fullStackedAreaSeriesTemplate;
        DataTemplate stepAreaSeriesTemplate;
        DataTemplate splineAreaSeriesTemplate;
        DataTemplate stackedSplineAreaSeriesTemplate;
        DataTemplate fullStackedSplineAreaSeriesTemplate;
        DataTemplate rangeAreaSeriesTemplate;
        DataTemplate rangeBarSeriesTemplate;
        DataTemplate bubbleSeriesTemplate;
        DataTemplate stockSeriesTemplate;
        DataTemplate candleStickTemplate;

        /// <summary>
        /// Used for Bar series and for every series type the switch in SelectTemplate does not
        /// name. A non-null value is sealed on assignment so it can no longer be modified; null
        /// just clears the field. Every property below follows the same pattern.
        /// </summary>
        public DataTemplate BarSeriesTemplate {
            get {
                return barSeriesTemplate;
            }
            set {
                barSeriesTemplate = value;
                if (barSeriesTemplate != null)
                    barSeriesTemplate.Seal();
            }
        }
        /// <summary>
        /// Returned for StackedBar series, under the StackedBarSeriesTemplate theme key.
        /// </summary>
        public DataTemplate StackedBarSeriesTemplate {
            get {
                return stackedBarSeriesTemplate;
            }
            set {
                stackedBarSeriesTemplate = value;
                if (stackedBarSeriesTemplate != null)
                    stackedBarSeriesTemplate.Seal();
            }
        }
        /// <summary>
        /// Returned for FullStackedBar series, under the FullStackedBarSeriesTemplate theme key.
        /// </summary>
        public DataTemplate FullStackedBarSeriesTemplate {
            get {
                return fullStackedBarSeriesTemplate;
            }
            set {
                fullStackedBarSeriesTemplate = value;
                if (fullStackedBarSeriesTemplate != null)
                    fullStackedBarSeriesTemplate.Seal();
            }
        }
        /// <summary>
        /// Returned for Point series, under the PointSeriesTemplate theme key.
        /// </summary>
        public DataTemplate PointSeriesTemplate {
            get {
                return pointSeriesTemplate;
            }
            set {
                pointSeriesTemplate = value;
                if (pointSeriesTemplate != null)
                    pointSeriesTemplate.Seal();
            }
        }
        /// <summary>
        /// Returned for Line series, under the LineSeriesTemplate theme key.
        /// </summary>
        public DataTemplate LineSeriesTemplate {
            get {
                return lineSeriesTemplate;
            }
            set {
                lineSeriesTemplate = value;
                if (lineSeriesTemplate != null)
                    lineSeriesTemplate.Seal();
            }
        }
        /// <summary>
        /// Returned for StackedLine series, under the StackedLineSeriesTemplate theme key.
        /// </summary>
        public DataTemplate StackedLineSeriesTemplate {
            get {
                return stackedLineSeriesTemplate;
            }
            set {
                stackedLineSeriesTemplate = value;
                if (stackedLineSeriesTemplate != null)
                    stackedLineSeriesTemplate.Seal();
            }
        }
        /// <summary>
        /// Returned for FullStackedLine series, under the FullStackedLineSeriesTemplate theme key.
        /// </summary>
        public DataTemplate FullStackedLineSeriesTemplate {
            get {
                return fullStackedLineSeriesTemplate;
            }
            set {
                fullStackedLineSeriesTemplate = value;
                if (fullStackedLineSeriesTemplate != null)
                    fullStackedLineSeriesTemplate.Seal();
            }
        }
        /// <summary>
        /// Returned for StepLine series, under the StepLineSeriesTemplate theme key.
        /// </summary>
        public DataTemplate StepLineSeriesTemplate {
            get {
                return stepLineSeriesTemplate;
            }
            set {
                stepLineSeriesTemplate = value;
                if (stepLineSeriesTemplate != null)
                    stepLineSeriesTemplate.Seal();
            }
        }
        /// <summary>
        /// Returned for Spline series, under the SplineSeriesTemplate theme key.
        /// </summary>
        public DataTemplate SplineSeriesTemplate {
            get {
                return splineSeriesTemplate;
            }
            set {
                splineSeriesTemplate = value;
                if (splineSeriesTemplate != null)
                    splineSeriesTemplate.Seal();
            }
        }
        /// <summary>
        /// Returned for Area series, under the AreaSeriesTemplate theme key.
        /// </summary>
        public DataTemplate AreaSeriesTemplate {
            get {
                return areaSeriesTemplate;
            }
            set {
                areaSeriesTemplate = value;
                if (areaSeriesTemplate != null)
                    areaSeriesTemplate.Seal();
            }
        }
        /// <summary>
        /// Returned for StackedArea series, under the StackedAreaSeriesTemplate theme key.
        /// </summary>
        public DataTemplate StackedAreaSeriesTemplate {
            get {
                return stackedAreaSeriesTemplate;
            }
            set {
                stackedAreaSeriesTemplate = value;
                if (stackedAreaSeriesTemplate != null)
                    stackedAreaSeriesTemplate.Seal();
            }
        }
        /// <summary>
        /// Returned for FullStackedArea series, under the FullStackedAreaSeriesTemplate theme key.
        /// </summary>
        public DataTemplate FullStackedAreaSeriesTemplate {
            get {
                return fullStackedAreaSeriesTemplate;
            }
            set {
                fullStackedAreaSeriesTemplate = value;
                if (fullStackedAreaSeriesTemplate != null)
                    fullStackedAreaSeriesTemplate.Seal();
            }
        }
        /// <summary>
        /// Returned for StepArea series, under the StepAreaSeriesTemplate theme key.
        /// </summary>
        public DataTemplate StepAreaSeriesTemplate {
            get {
                return stepAreaSeriesTemplate;
            }
            set {
                stepAreaSeriesTemplate = value;
                if (stepAreaSeriesTemplate != null)
                    stepAreaSeriesTemplate.Seal();
            }
        }
        /// <summary>
        /// Returned for SplineArea series, under the SplineAreaSeriesTemplate theme key.
        /// </summary>
        public DataTemplate SplineAreaSeriesTemplate {
            get {
                return splineAreaSeriesTemplate;
            }
            set {
                splineAreaSeriesTemplate = value;
                if (splineAreaSeriesTemplate != null)
                    splineAreaSeriesTemplate.Seal();
            }
        }
        /// <summary>
        /// Returned for StackedSplineArea series, under the StackedSplineAreaSeriesTemplate theme
        /// key.
        /// </summary>
        public DataTemplate StackedSplineAreaSeriesTemplate {
            get {
                return stackedSplineAreaSeriesTemplate;
            }
            set {
                stackedSplineAreaSeriesTemplate = value;
                if (stackedSplineAreaSeriesTemplate != null)
                    stackedSplineAreaSeriesTemplate.Seal();
            }
        }
        /// <summary>
        /// Returned for FullStackedSplineArea series, under the FullStackedSplineAreaSeriesTemplate
        /// theme key.
        /// </summary>
        public DataTemplate FullStackedSplineAreaSeriesTemplate {
            get {
                return fullStackedSplineAreaSeriesTemplate;
            }
            set {
                fullStackedSplineAreaSeriesTemplate = value;
                if (fullStackedSplineAreaSeriesTemplate != null)
                    fullStackedSplineAreaSeriesTemplate.Seal();
            }
        }
        /// <summary>
        /// Returned for RangeArea series, under the RangeAreaSeriesTemplate theme key.
        /// </summary>
        public DataTemplate RangeAreaSeriesTemplate {
            get {
                return rangeAreaSeriesTemplate;
            }
            set {
                rangeAreaSeriesTemplate = value;
                if (rangeAreaSeriesTemplate != null)
                    rangeAreaSeriesTemplate.Seal();
            }
        }
        /// <summary>
        /// Returned for the SideBySideRangeBar series type, so the enum value and the property and
        /// key names differ: look for SideBySideRangeBar, not RangeBar, in the switch.
        /// </summary>
        public DataTemplate RangeBarSeriesTemplate {
            get {
                return rangeBarSeriesTemplate;
            }
            set {
                rangeBarSeriesTemplate = value;
                if (rangeBarSeriesTemplate != null)
                    rangeBarSeriesTemplate.Seal();
            }
        }
        /// <summary>
        /// Returned for the Weighted series type under the BubbleSeriesTemplate key; no case in the
        /// switch is named Bubble.
        /// </summary>
        public DataTemplate BubbleSeriesTemplate {
            get {
                return bubbleSeriesTemplate;
            }
            set {
                bubbleSeriesTemplate = value;
                if (bubbleSeriesTemplate != null)
                    bubbleSeriesTemplate.Seal();
            }
        }

        /// <summary>
        /// Shared by two series types: HighLowClose and Stock both resolve through the
        /// StockSeriesTemplate key to this property.
        /// </summary>
        public DataTemplate StockSeriesTemplate {
            get {
                return stockSeriesTemplate;
            }
            set {
                stockSeriesTemplate = value;
                if (stockSeriesTemplate != null)
                    stockSeriesTemplate.Seal();
            }
        }

        /// <summary>
        /// Returned for CandleStick series. Its theme key is CandleStickTemplate, without the
        /// Series part that every other key in the switch carries.
        /// </summary>
        public DataTemplate CandleStickTemplate {
            get {
                return candleStickTemplate;
            }
            set {
                candleStickTemplate = value;
                if (candleStickTemplate != null)
                    candleStickTemplate.Seal();
            }
        }

        /// <summary>
        /// Returns null when the item is not an IChartSeriesItem. Otherwise it returns whatever
        /// GetResource yields for the key chosen by the item's SeriesType, with the property getter
        /// and setter passed alongside.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container) {
            DevExpress.DashboardWpf.Internal.IChartSeriesItem chartSeriesItem = item as DevExpress.DashboardWpf.Internal.IChartSeriesItem;
            // The provider is fetched before the item check, so this call runs even when null is
            // then returned; a container that is not a FrameworkElement reaches
            // GetResourceProvider as null.
            DevExpress.DashboardWpf.Internal.DashboardResourceProvider<ChartItemThemeKeyExtension, ChartItemThemeKeys> resourceProvider = GetResourceProvider(container as FrameworkElement);
            if(chartSeriesItem == null)
                return null;
            // Every case has the same shape: a theme key plus lambdas over the matching property.
            // They let the provider read the current template and store a new one through the
            // setter, which seals it.
            switch(chartSeriesItem.SeriesType) {
                case DevExpress.DashboardWpf.Internal.ChartSeriesType.Bar:
                    return resourceProvider.GetResource(ChartItemThemeKeys.BarSeriesTemplate, () => this.BarSeriesTemplate, x => this.BarSeriesTemplate = x);
                case DevExpress.DashboardWpf.Internal.ChartSeriesType.StackedBar:
                    return resourceProvider.GetResource(ChartItemThemeKeys.StackedBarSeriesTemplate, () => this.StackedBarSeriesTemplate, x => this.StackedBarSeriesTemplate = x);
                case DevExpress.DashboardWpf.Internal.ChartSeriesType.FullStackedBar:
                    return resourceProvider.GetResource(ChartItemThemeKeys.FullStackedBarSeriesTemplate, () => this.FullStackedBarSeriesTemplate, x => this.FullStackedBarSeriesTemplate = x);
                case DevExpress.DashboardWpf.Internal.ChartSeriesType.Point:
                    return resourceProvider.GetResource(ChartItemThemeKeys.PointSeriesTemplate, () => this.PointSeriesTemplate, x => this.PointSeriesTemplate = x);
                case DevExpress.DashboardWpf.Internal.ChartSeriesType.Line:
                    return resourceProvider.GetResource(ChartItemThemeKeys.LineSeriesTemplate, () => this.LineSeriesTemplate, x => this.LineSeriesTemplate = x);
                case DevExpress.DashboardWpf.Internal.ChartSeriesType.StackedLine:
                    return resourceProvider.GetResource(ChartItemThemeKeys.StackedLineSeriesTemplate, () => this.StackedLineSeriesTemplate, x => this.StackedLineSeriesTemplate = x);
                case DevExpress.DashboardWpf.Internal.ChartSeriesType.FullStackedLine:
                    return resourceProvider.GetResource(ChartItemThemeKeys.FullStackedLineSeriesTemplate, () => this.FullStackedLineSeriesTemplate, x => this.FullStackedLineSeriesTemplate = x);
                case DevExpress.DashboardWpf.Internal.ChartSeriesType.StepLine:
                    return resourceProvider.GetResource(ChartItemThemeKeys.StepLineSeriesTemplate, () => this.StepLineSeriesTemplate, x => this.StepLineSeriesTemplate = x);
                case DevExpress.DashboardWpf.Internal.ChartSeriesType.Spline:
                    return resourceProvider.GetResource(ChartItemThemeKeys.SplineSeriesTemplate, () => this.SplineSeriesTemplate, x => this.SplineSeriesTemplate = x);
                case DevExpress.DashboardWpf.Internal.ChartSeriesType.Area:
                    return resourceProvider.GetResource(ChartItemThemeKeys.AreaSeriesTemplate, () => this.AreaSeriesTemplate, x => this.AreaSeriesTemplate = x);
                case DevExpress.DashboardWpf.Internal.ChartSeriesType.StackedArea:
                    return resourceProvider.GetResource(ChartItemThemeKeys.StackedAreaSeriesTemplate, () => this.StackedAreaSeriesTemplate, x => this.StackedAreaSeriesTemplate = x);
                case DevExpress.DashboardWpf.Internal.ChartSeriesType.FullStackedArea:
                    return resourceProvider.GetResource(ChartItemThemeKeys.FullStackedAreaSeriesTemplate, () => this.FullStackedAreaSeriesTemplate, x => this.FullStackedAreaSeriesTemplate = x);
                case DevExpress.DashboardWpf.Internal.ChartSeriesType.StepArea:
                    return resourceProvider.GetResource(ChartItemThemeKeys.StepAreaSeriesTemplate, () => this.StepAreaSeriesTemplate, x => this.StepAreaSeriesTemplate = x);
                case DevExpress.DashboardWpf.Internal.ChartSeriesType.SplineArea:
                    return resourceProvider.GetResource(ChartItemThemeKeys.SplineAreaSeriesTemplate, () => this.SplineAreaSeriesTemplate, x => this.SplineAreaSeriesTemplate = x);
                case DevExpress.DashboardWpf.Internal.ChartSeriesType.StackedSplineArea:
                    return resourceProvider.GetResource(ChartItemThemeKeys.StackedSplineAreaSeriesTemplate, () => this.StackedSplineAreaSeriesTemplate, x => this.StackedSplineAreaSeriesTemplate = x);
                case DevExpress.DashboardWpf.Internal.ChartSeriesType.FullStackedSplineArea:
                    return resourceProvider.GetResource(ChartItemThemeKeys.FullStackedSplineAreaSeriesTemplate, () => this.FullStackedSplineAreaSeriesTemplate, x => this.FullStackedSplineAreaSeriesTemplate = x);
                case DevExpress.DashboardWpf.Internal.ChartSeriesType.RangeArea:
                    return resourceProvider.GetResource(ChartItemThemeKeys.RangeAreaSeriesTemplate, () => this.RangeAreaSeriesTemplate, x => this.RangeAreaSeriesTemplate = x);
                case DevExpress.DashboardWpf.Internal.ChartSeriesType.SideBySideRangeBar:
                    return resourceProvider.GetResource(ChartItemThemeKeys.RangeBarSeriesTemplate, () => this.RangeBarSeriesTemplate, x => this.RangeBarSeriesTemplate = x);
                case DevExpress.DashboardWpf.Internal.ChartSeriesType.Weighted:
                    return resourceProvider.GetResource(ChartItemThemeKeys.BubbleSeriesTemplate, () => this.BubbleSeriesTemplate, x => this.BubbleSeriesTemplate = x);
                // HighLowClose has no body and falls through to the Stock case, so both get the
                // stock template.
                case DevExpress.DashboardWpf.Internal.ChartSeriesType.HighLowClose:
                case DevExpress.DashboardWpf.Internal.ChartSeriesType.Stock:
                    return resourceProvider.GetResource(ChartItemThemeKeys.StockSeriesTemplate, () => this.StockSeriesTemplate, x => this.StockSeriesTemplate = x);
                case DevExpress.DashboardWpf.Internal.ChartSeriesType.CandleStick:
                    return resourceProvider.GetResource(ChartItemThemeKeys.CandleStickTemplate, () => this.CandleStickTemplate, x => this.CandleStickTemplate = x);
                // Any value without its own case resolves exactly as Bar does, using the same key
                // and the same property.
                default:
                    return resourceProvider.GetResource(ChartItemThemeKeys.BarSeriesTemplate, () => this.BarSeriesTemplate, x => this.BarSeriesTemplate = x);
            }            
        }
    }
}
