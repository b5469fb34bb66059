/*
 * Picks WPF data templates for dashboard grid columns, gauge views, map layers and map legends,
 * and declares the non-generic theme key markup extensions used by those selectors and the themes.
 * Each selector keeps one DataTemplate property per case, and every setter seals the template it
 * stores. SelectTemplate reads a type value from the bound item, gets a resource provider from the
 * base class, and calls GetResource with the matching theme key plus a getter and setter for the
 * matching property. The grid selector lets the column view model choose first and asks for the
 * theme default only when that choice is null.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.DashboardWpf.Internal;
using DevExpress.Xpf.PivotGrid;

namespace DevExpress.Xpf.Dashboard.Themes {
    /// <summary>
    /// Column template selector whose choice is mostly made by the column view model. The view
    /// model receives this selector and the provider, and this class adds a theme default for when
    /// the view model returns nothing.
    /// </summary>
    public class GridColumnGeneratorTemplateSelector : DashboardDataTemplateSelector<GridItemThemeKeyExtension, GridItemThemeKeys> {
        /// <summary>
        /// Backing fields for the six template properties. In this class they are written only
        /// through the property setters, so any template stored here has been sealed.
        /// </summary>
        DataTemplate deltaTemplate, sparklineTemplate, startEndSparklineTemplate, defaultDashboardColumnTemplate, hiddenColumnTemplate, hyperlinkColumnTemplate;
        /// <summary>
        /// Sealing makes the template read-only, so a later attempt to modify it throws instead of
        /// changing columns already built from it. The null-conditional call lets null be assigned
        /// to clear the slot without an exception. Every template property in this file follows the
        /// same pattern.
        /// </summary>
        public DataTemplate DeltaTemplate {
            get {
                return deltaTemplate;
            }
            set {
                deltaTemplate = value;
                deltaTemplate?.Seal();
            }
        }
        public DataTemplate SparklineTemplate {
            get {
                return sparklineTemplate;
            }
            set {
                sparklineTemplate = value;
                sparklineTemplate?.Seal();
            }
        }
        public DataTemplate StartEndSparklineTemplate {
            get {
                return startEndSparklineTemplate;
            }
            set {
                startEndSparklineTemplate = value;
                startEndSparklineTemplate?.Seal();
            }
        }
        /// <summary>
        /// Fallback slot read by SelectTemplate when the view model picks no template; it is tied
        /// to the DefaultDashboardColumnTemplate theme key.
        /// </summary>
        public DataTemplate DefaultDashboardColumnTemplate {
            get {
                return defaultDashboardColumnTemplate;
            }
            set {
                defaultDashboardColumnTemplate = value;
                defaultDashboardColumnTemplate?.Seal();
            }
        }
        public DataTemplate HiddenColumnTemplate {
            get {
                return hiddenColumnTemplate;
            }
            set {
                hiddenColumnTemplate = value;
                hiddenColumnTemplate?.Seal();
            }
        }
        public DataTemplate HyperlinkColumnTemplate {
            get {
                return hyperlinkColumnTemplate;
            }
            set {
                hyperlinkColumnTemplate = value;
                hyperlinkColumnTemplate?.Seal();
            }
        }
        /// <summary>
        /// The direct cast throws InvalidCastException for any item that is not an
        /// IGridColumnViewModel, so this selector belongs only where items are column view models.
        /// The container is converted with an as cast, so a non-FrameworkElement container reaches
        /// GetResourceProvider as null.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container) {
            var provider = GetResourceProvider(container as FrameworkElement);
            DataTemplate result = ((IGridColumnViewModel)item).SelectColumnTemplate(this, provider);
            // Example: a plain column whose view model returns null skips this return and resolves
            // the default column template through the theme key instead.
            if(result != null)
                return result;
            // The setter lambda routes any template the provider stores through
            // DefaultDashboardColumnTemplate, so it is sealed like one assigned in XAML.
            return provider.GetResource(GridItemThemeKeys.DefaultDashboardColumnTemplate, () => DefaultDashboardColumnTemplate, x => DefaultDashboardColumnTemplate = x);
        }
    }
    /// <summary>
    /// Chooses one of seven gauge layouts, circular or linear, from the item's ViewType; each
    /// layout has its own template property and theme key.
    /// </summary>
    public class GaugeViewTypeTemplateSelector : DevExpress.DashboardWpf.Internal.DashboardDataTemplateSelector<GaugeItemThemeKeyExtension, GaugeItemThemeKeys> {
        #region fields
        DataTemplate circularFullTemplate;
        DataTemplate circularHalfTemplate;
        DataTemplate circularQuarterRightTemplate;
        DataTemplate circularQuarterLeftTemplate;
        DataTemplate circularThreeFourthTemplate;
        DataTemplate linearHorizontalTemplate;
        DataTemplate linearVerticalTemplate;
        #endregion
        #region properties
        public DataTemplate CircularFullTemplate {
            get {
                return circularFullTemplate;
            }
            set {
                circularFullTemplate = value;
                circularFullTemplate?.Seal();
            }
        }
        public DataTemplate CircularHalfTemplate {
            get {
                return circularHalfTemplate;
            }
            set {
                circularHalfTemplate = value;
                circularHalfTemplate?.Seal();
            }
        }
        public DataTemplate CircularQuarterRightTemplate {
            get {
                return circularQuarterRightTemplate;
            }
            set {
                circularQuarterRightTemplate = value;
                circularQuarterRightTemplate?.Seal();
            }
        }
        public DataTemplate CircularQuarterLeftTemplate {
            get {
                return circularQuarterLeftTemplate;
            }
            set {
                circularQuarterLeftTemplate = value;
                circularQuarterLeftTemplate?.Seal();
            }
        }
        public DataTemplate CircularThreeFourthTemplate {
            get {
                return circularThreeFourthTemplate;
            }
            set {
                circularThreeFourthTemplate = value;
                circularThreeFourthTemplate?.Seal();
            }
        }
        public DataTemplate LinearHorizontalTemplate {
            get {
                return linearHorizontalTemplate;
            }
            set {
                linearHorizontalTemplate = value;
                linearHorizontalTemplate?.Seal();
            }
        }
        public DataTemplate LinearVerticalTemplate {
            get {
                return linearVerticalTemplate;
            }
            set {
                linearVerticalTemplate = value;
                linearVerticalTemplate?.Seal();
            }
        }
        #endregion
        /// <summary>
        /// Unlike the grid selector, this uses an as cast, so an item that does not implement
        /// IGaugeViewTypeProvider yields null, meaning no template is chosen, instead of an
        /// exception.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container) {
            var viewModel = item as IGaugeViewTypeProvider;
            if(viewModel == null)
                return null;
            var provider = GetResourceProvider(container as FrameworkElement);
            // Each case pairs a theme key with the property of the same name. For example,
            // CircularHalf uses ViewTypeCircularHalfTemplate and CircularHalfTemplate. Any
            // ViewType value outside these seven cases returns null, so a new view type needs a
            // key, a property and a case here.
            switch(viewModel.ViewType) {
                case GaugeViewType.CircularFull:
                    return provider.GetResource(GaugeItemThemeKeys.ViewTypeCircularFullTemplate, () => CircularFullTemplate, x => CircularFullTemplate = x);
                case GaugeViewType.CircularHalf:
                    return provider.GetResource(GaugeItemThemeKeys.ViewTypeCircularHalfTemplate, () => CircularHalfTemplate, x => CircularHalfTemplate = x);
                case GaugeViewType.CircularQuarterLeft:
                    return provider.GetResource(GaugeItemThemeKeys.ViewTypeCircularQuarterLeftTemplate, () => CircularQuarterLeftTemplate, x => CircularQuarterLeftTemplate = x);
                case GaugeViewType.CircularQuarterRight:
                    return provider.GetResource(GaugeItemThemeKeys.ViewTypeCircularQuarterRightTemplate, () => CircularQuarterRightTemplate, x => CircularQuarterRightTemplate = x);
                case GaugeViewType.CircularThreeFourth:
                    return provider.GetResource(GaugeItemThemeKeys.ViewTypeCircularThreeFourthTemplate, () => CircularThreeFourthTemplate, x => CircularThreeFourthTemplate = x);
                case GaugeViewType.LinearHorizontal:
                    return provider.GetResource(GaugeItemThemeKeys.ViewTypeLinearHorizontalTemplate, () => LinearHorizontalTemplate, x => LinearHorizontalTemplate = x);
                case GaugeViewType.LinearVertical:
                    return provider.GetResource(GaugeItemThemeKeys.ViewTypeLinearVerticalTemplate, () => LinearVerticalTemplate, x => LinearVerticalTemplate = x);
                default:
                    return null;
            }
        }
    }
    /// <summary>
    /// Chooses a map layer template from the item's LayerType, with five layer kinds, each backed
    /// by its own sealed property and map theme key.
    /// </summary>
    public class MapLayerTemplateSelector : DevExpress.DashboardWpf.Internal.DashboardDataTemplateSelector<MapItemThemeKeyExtension, MapItemThemeKeys> {
        #region fields
        DataTemplate dashboardsLayerTemplate, geoPointLayerTemplate, clusteredGeoPointLayerTemplate, bubbleLayerTemplate, pieLayerTemplate;
        #endregion
        #region properties
        public DataTemplate DashboardsLayerTemplate {
            get {
                return dashboardsLayerTemplate;
            }
            set {
                dashboardsLayerTemplate = value;
                dashboardsLayerTemplate?.Seal();
            }
        }
        public DataTemplate GeoPointLayerTemplate {
            get {
                return geoPointLayerTemplate;
            }
            set {
                geoPointLayerTemplate = value;
                geoPointLayerTemplate?.Seal();
            }
        }
        public DataTemplate ClusteredGeoPointLayerTemplate {
            get {
                return clusteredGeoPointLayerTemplate;
            }
            set {
                clusteredGeoPointLayerTemplate = value;
                clusteredGeoPointLayerTemplate?.Seal();
            }
        }
        public DataTemplate BubbleLayerTemplate {
            get {
                return bubbleLayerTemplate;
            }
            set {
                bubbleLayerTemplate = value;
                bubbleLayerTemplate?.Seal();
            }
        }
        public DataTemplate PieLayerTemplate {
            get {
                return pieLayerTemplate;
            }
            set {
                pieLayerTemplate = value;
                pieLayerTemplate?.Seal();
            }
        }
        #endregion
        public override DataTemplate SelectTemplate(object item, DependencyObject container) {
            // Items that are not layer type providers get null rather than an exception.
            var viewModel = item as IMapLayerTypeProvider;
            if(viewModel == null)
                return null;
            // The container must be an interactivity Behavior whose AssociatedObject is a
            // MapControl. Both explicit casts throw InvalidCastException otherwise, and a null
            // container throws NullReferenceException when AssociatedObject is read. The map
            // control, not the behavior, is passed to GetResourceProvider.
            var map = (DevExpress.Xpf.Map.MapControl)((Mvvm.UI.Interactivity.Behavior)container).AssociatedObject;
            var provider = GetResourceProvider(map);
            // Example: LayerType Bubble resolves MapItemThemeKeys.BubbleLayerTemplate through
            // BubbleLayerTemplate. A LayerType value with no case here returns null.
            switch(viewModel.LayerType) {
                case MapLayerType.Dashboards:
                    return provider.GetResource(MapItemThemeKeys.DashboardsLayerTemplate, () => DashboardsLayerTemplate, x => DashboardsLayerTemplate = x);
                case MapLayerType.GeoPoint:
                    return provider.GetResource(MapItemThemeKeys.GeoPointLayerTemplate, () => GeoPointLayerTemplate, x => GeoPointLayerTemplate = x);
                case MapLayerType.ClusteredGeoPoint:
                    return provider.GetResource(MapItemThemeKeys.ClusteredGeoPointLayerTemplate, () => ClusteredGeoPointLayerTemplate, x => ClusteredGeoPointLayerTemplate = x);
                case MapLayerType.Bubble:
                    return provider.GetResource(MapItemThemeKeys.BubbleLayerTemplate, () => BubbleLayerTemplate, x => BubbleLayerTemplate = x);
                case MapLayerType.Pie:
                    return provider.GetResource(MapItemThemeKeys.PieLayerTemplate, () => PieLayerTemplate, x => PieLayerTemplate = x);
                default:
                    return null;
            }
        }
    }
    /// <summary>
    /// Chooses a map legend template from the item's LegendType. The eight slots are grouped by
    /// layer family, dashboard, bubble and pie, and each family has color list and color scale
    /// variants. Bubble and pie also have a size variant.
    /// </summary>
    public class MapLegendTemplateSelector : DevExpress.DashboardWpf.Internal.DashboardDataTemplateSelector<MapItemThemeKeyExtension, MapItemThemeKeys> {
        #region fields
        DataTemplate dashboardColorListTemplate, dashboardColorScaleTemplate;
        DataTemplate bubbleColorListTemplate, bubbleColorScaleTemplate, bubbleSizeTemplate;
        DataTemplate pieColorListTemplate, pieColorScaleTemplate, pieSizeTemplate;
        #endregion
        #region properties
        public DataTemplate DashboardColorListTemplate {
            get {
                return dashboardColorListTemplate;
            }
            set {
                dashboardColorListTemplate = value;
                dashboardColorListTemplate?.Seal();
            }
        }
        public DataTemplate DashboardColorScaleTemplate {
            get {
                return dashboardColorScaleTemplate;
            }
            set {
                dashboardColorScaleTemplate = value;
                dashboardColorScaleTemplate?.Seal();
            }
        }
        public DataTemplate BubbleColorListTemplate {
            get {
                return bubbleColorListTemplate;
            }
            set {
                bubbleColorListTemplate = value;
                bubbleColorListTemplate?.Seal();
            }
        }
        public DataTemplate BubbleColorScaleTemplate {
            get {
                return bubbleColorScaleTemplate;
            }
            set {
                bubbleColorScaleTemplate = value;
                bubbleColorScaleTemplate?.Seal();
            }
        }
        public DataTemplate BubbleSizeTemplate {
            get {
                return bubbleSizeTemplate;
            }
            set {
                bubbleSizeTemplate = value;
                bubbleSizeTemplate?.Seal();
            }
        }
        public DataTemplate PieColorListTemplate {
            get {
                return pieColorListTemplate;
            }
            set {
                pieColorListTemplate = value;
                pieColorListTemplate?.Seal();
            }
        }
        public DataTemplate PieColorScaleTemplate {
            get {
                return pieColorScaleTemplate;
            }
            set {
                pieColorScaleTemplate = value;
                pieColorScaleTemplate?.Seal();
            }
        }
        public DataTemplate PieSizeTemplate {
            get {
                return pieSizeTemplate;
            }
            set {
                pieSizeTemplate = value;
                pieSizeTemplate?.Seal();
            }
        }
        #endregion
        public override DataTemplate SelectTemplate(object item, DependencyObject container) {
            // As with layers, an item that does not implement IMapLegendTypeProvider gives null
            // rather than an exception.
            var viewModel = item as IMapLegendTypeProvider;
            if(viewModel == null)
                return null;
            // This follows the same container rule as the layer selector: a Behavior attached to a
            // MapControl, or the casts throw.
            var map = (DevExpress.Xpf.Map.MapControl)((Mvvm.UI.Interactivity.Behavior)container).AssociatedObject;
            var provider = GetResourceProvider(map);
            // Property names drop the word Legend that the theme keys carry. For example, PieSize
            // maps to PieSizeLegendTemplate and PieSizeTemplate. An unmatched LegendType returns
            // null.
            switch(viewModel.LegendType) {
                case MapLegendType.DashboardColorList:
                    return provider.GetResource(MapItemThemeKeys.DashboardColorListLegendTemplate, () => DashboardColorListTemplate, x => DashboardColorListTemplate = x);
                case MapLegendType.DashboardColorScale:
                    return provider.GetResource(MapItemThemeKeys.DashboardColorScaleLegendTemplate, () => DashboardColorScaleTemplate, x => DashboardColorScaleTemplate = x);
                case MapLegendType.BubbleColorList:
                    return provider.GetResource(MapItemThemeKeys.BubbleColorListLegendTemplate, () => BubbleColorListTemplate, x => BubbleColorListTemplate = x);
                case MapLegendType.BubbleColorScale:
                    return provider.GetResource(MapItemThemeKeys.BubbleColorScaleLegendTemplate, () => BubbleColorScaleTemplate, x => BubbleColorScaleTemplate = x);
                case MapLegendType.BubbleSize:
                    return provider.GetResource(MapItemThemeKeys.BubbleSizeLegendTemplate, () => BubbleSizeTemplate, x => BubbleSizeTemplate = x);
                case MapLegendType.PieColorList:
                    return provider.GetResource(MapItemThemeKeys.PieColorListLegendTemplate, () => PieColorListTemplate, x => PieColorListTemplate = x);
                case MapLegendType.PieColorScale:
                    return provider.GetResource(MapItemThemeKeys.PieColorScaleLegendTemplate, () => PieColorScaleTemplate, x => PieColorScaleTemplate = x);
                case MapLegendType.PieSize:
                    return provider.GetResource(MapItemThemeKeys.PieSizeLegendTemplate, () => PieSizeTemplate, x => PieSizeTemplate = x);
                default:
                    return null;
            }
        }
    }
    /// <summary>
    /// Each class below is an empty subclass that fixes ThemeKeyExtensionBase to one key enum. XAML
    /// cannot name a generic type directly, so these non-generic types let theme dictionaries use
    /// the keys as markup extensions.
    /// </summary>
    public class BoundImageItemThemeKeyExtension : Xpf.Utils.Themes.ThemeKeyExtensionBase<BoundImageItemThemeKeys> {

    }

    public class ImageItemThemeKeyExtension : Xpf.Utils.Themes.ThemeKeyExtensionBase<ImageItemThemeKeys> {

    }

    public class ComboBoxItemThemeKeyExtension : Xpf.Utils.Themes.ThemeKeyExtensionBase<ComboBoxItemThemeKeys> {

    }

    /// <summary>
    /// Used as the key extension type for GaugeViewTypeTemplateSelector above, paired with
    /// GaugeItemThemeKeys.
    /// </summary>
    public class GaugeItemThemeKeyExtension : Xpf.Utils.Themes.ThemeKeyExtensionBase<GaugeItemThemeKeys> {

    }

    public class ListBoxItemThemeKeyExtension : Xpf.Utils.Themes.ThemeKeyExtensionBase<ListBoxItemThemeKeys> {

    }

    public class DateFilterItemThemeKeyExtension : Xpf.Utils.Themes.ThemeKeyExtensionBase<DateFilterItemThemeKeys> {

    }

    public class DeltaValuePresenterThemeKeyExtension : Xpf.Utils.Themes.ThemeKeyExtensionBase<DeltaValuePresenterThemeKeys> {

    }

    public class CardItemThemeKeyExtension : Xpf.Utils.Themes.ThemeKeyExtensionBase<CardItemThemeKeys> {

    }

    public class ChartItemThemeKeyExtension : Xpf.Utils.Themes.ThemeKeyExtensionBase<ChartItemThemeKeys> {

    }

    /// <summary>
    /// Used as the key extension type for GridColumnGeneratorTemplateSelector, paired with
    /// GridItemThemeKeys.
    /// </summary>
    public class GridItemThemeKeyExtension : Xpf.Utils.Themes.ThemeKeyExtensionBase<GridItemThemeKeys> {

    }

    /// <summary>
    /// Shared by both map selectors, the layer selector and the legend selector, paired with
    /// MapItemThemeKeys.
    /// </summary>
    public class MapItemThemeKeyExtension : Xpf.Utils.Themes.ThemeKeyExtensionBase<MapItemThemeKeys> {

    }

    public class TreemapItemThemeKeyExtension : Xpf.Utils.Themes.ThemeKeyExtensionBase<TreemapItemThemeKeys> {

    }

    public class TextBoxItemThemeKeyExtension : Xpf.Utils.Themes.ThemeKeyExtensionBase<TextBoxItemThemeKeys> {

    }

    public class PivotItemThemeKeyExtension : Xpf.Utils.Themes.ThemeKeyExtensionBase<PivotItemThemeKeys> {

    }

    public class TreeViewItemThemeKeyExtension : Xpf.Utils.Themes.ThemeKeyExtensionBase<TreeViewItemThemeKeys> {

    }

    public class RangeItemThemeKeyExtension : Xpf.Utils.Themes.ThemeKeyExtensionBase<RangeItemThemeKeys> {

    }

    public class PieItemThemeKeyExtension : Xpf.Utils.Themes.ThemeKeyExtensionBase<PieItemThemeKeys> {

    }

    public class DashboardLayoutItemThemeKeyExtension : Xpf.Utils.Themes.ThemeKeyExtensionBase<DashboardLayoutItemThemeKeys> {

    }

    /// <summary>
    /// Key extension for DashboardControlThemeKeys. Like the others, it adds no members and only
    /// fixes the generic argument.
    /// </summary>
    public class DashboardControlThemeKeyExtension : Xpf.Utils.Themes.ThemeKeyExtensionBase<DashboardControlThemeKeys> {

    }
}
