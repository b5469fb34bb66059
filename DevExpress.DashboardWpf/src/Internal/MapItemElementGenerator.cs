/*
 * Builds map layers and legends from view-model collections. When LayersSource or LegendsSource
 * changes, the new source is wrapped in an ObservableCollectionConverter and passed to
 * ItemsAttachedBehaviorCore, which fills the MapControl's own Layers or Legends from the items
 * using the matching template, template selector and style. Changes to those template properties
 * are forwarded to the same core. After legends are regenerated, each legend is linked to the
 * generated layer whose data context reports the same layer type. The layers must therefore
 * already exist when the legends source changes.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Bars.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Map;
using ItemsAttachedBehavior = DevExpress.Xpf.Core.ItemsAttachedBehaviorCore<DevExpress.DashboardWpf.Internal.MapItemElementGenerator, DevExpress.Xpf.Map.VectorLayer>;
using IgnorePropertiesConsistencyCheck = DevExpress.Xpf.Core.Native.IgnoreDependencyPropertiesConsistencyCheckerAttribute;

namespace DevExpress.DashboardWpf.Internal
{
    public class MapItemElementGenerator : Behavior<MapControl>
    {
        #region Dependency Properties

        public static readonly DependencyProperty LayersSourceProperty;
        public static readonly DependencyProperty LayerStyleProperty;
        public static readonly DependencyProperty LayerTemplateProperty;
        public static readonly DependencyProperty LayerTemplateSelectorProperty;
        public static readonly DependencyProperty LegendsSourceProperty;
        public static readonly DependencyProperty LegendStyleProperty;
        public static readonly DependencyProperty LegendTemplateProperty;
        public static readonly DependencyProperty LegendTemplateSelectorProperty;

        /// <summary>
        /// Passed to ItemsAttachedBehaviorCore as the slot for its per-collection state, one for
        /// layers and one for legends. They are registered directly in the static constructor
        /// instead of through DependencyPropertyRegistrator.
        /// </summary>
        [IgnorePropertiesConsistencyCheck]
        static readonly DependencyProperty LayersAttachedBehaviorProperty;

        [IgnorePropertiesConsistencyCheck]
        static readonly DependencyProperty LegendsAttachedBehaviorProperty;
        #endregion

        /// <summary>
        /// Backing fields for the lazily created Layers and Legends; generation writes into the
        /// MapControl's Layers and Legends, not into these.
        /// </summary>
        ObservableCollection<VectorLayer> layers;
        ObservableCollection<ItemsLayerLegend> legends;

        public MapItemElementGenerator()
        {
        }

        static MapItemElementGenerator()
        {
            // The style, template and selector properties of each kind share one change handler;
            // only the two Source properties run full regeneration.
            DependencyPropertyRegistrator<MapItemElementGenerator>.New()
                .Register(d => d.LayersSource, out LayersSourceProperty, null,
                (d, e) => d.OnLayersSourceChanged(e))
                .Register(d => d.LayerStyle, out LayerStyleProperty, null,
                (d, e) => d.OnLayerTemplatePropertyChanged(e))
                .Register(d => d.LayerTemplate, out LayerTemplateProperty, null,
                (d, e) => d.OnLayerTemplatePropertyChanged(e))
                .Register(d => d.LayerTemplateSelector, out LayerTemplateSelectorProperty, null,
                (d, e) => d.OnLayerTemplatePropertyChanged(e))
                .Register(d => d.LegendsSource, out LegendsSourceProperty, null,
                (d, e) => d.OnLegendsSourceChanged(e))
                .Register(d => d.LegendStyle, out LegendStyleProperty, null,
                (d, e) => d.OnLegendTemplatePropertyChanged(e))
                .Register(d => d.LegendTemplate, out LegendTemplateProperty, null,
                (d, e) => d.OnLegendTemplatePropertyChanged(e))
                .Register(d => d.LegendTemplateSelector, out LegendTemplateSelectorProperty, null,
                (d, e) => d.OnLegendTemplatePropertyChanged(e));
            LayersAttachedBehaviorProperty = DependencyProperty.Register("LayersAttachedBehavior", typeof(ItemsAttachedBehavior), typeof(MapItemElementGenerator), new PropertyMetadata(null));
            LegendsAttachedBehaviorProperty = DependencyProperty.Register("LegendsAttachedBehavior", typeof(ItemsAttachedBehaviorCore<MapItemElementGenerator, ItemsLayerLegend>), typeof(MapItemElementGenerator), new PropertyMetadata(null));
        }

        public ObservableCollection<VectorLayer> Layers
        {
            // Created on first read and kept afterwards; nothing in this class adds items to it.
            get { return layers ?? (layers = new ObservableCollection<VectorLayer>()); }
        }
        public IEnumerable LayersSource
        {
            get { return (IEnumerable)GetValue(LayersSourceProperty); }
            set { SetValue(LayersSourceProperty, value); }
        }
        public Style LayerStyle
        {
            get { return (Style)GetValue(LayerStyleProperty); }
            set { SetValue(LayerStyleProperty, value); }
        }
        public DataTemplate LayerTemplate
        {
            get { return (DataTemplate)GetValue(LayerTemplateProperty); }
            set { SetValue(LayerTemplateProperty, value); }
        }
        public DataTemplateSelector LayerTemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(LayerTemplateSelectorProperty); }
            set { SetValue(LayerTemplateSelectorProperty, value); }
        }
        public ObservableCollection<ItemsLayerLegend> Legends
        {
            get { return legends ?? (legends = new ObservableCollection<ItemsLayerLegend>()); }
        }
        public IEnumerable LegendsSource
        {
            get { return (IEnumerable)GetValue(LegendsSourceProperty); }
            set { SetValue(LegendsSourceProperty, value); }
        }
        public Style LegendStyle
        {
            get { return (Style)GetValue(LegendStyleProperty); }
            set { SetValue(LegendStyleProperty, value); }
        }
        public DataTemplate LegendTemplate
        {
            get { return (DataTemplate)GetValue(LegendTemplateProperty); }
            set { SetValue(LegendTemplateProperty, value); }
        }
        public DataTemplateSelector LegendTemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(LegendTemplateSelectorProperty); }
            set { SetValue(LegendTemplateSelectorProperty, value); }
        }

        /// <summary>
        /// Attaching does no extra work. Each handler returns early while AssociatedObject is null,
        /// so a source set before attachment is not processed until it changes again.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
        }
        protected override void OnDetaching()
        {
            base.OnDetaching();
        }

        void OnLayersSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            // Changes raised before the behavior is attached are dropped here.
            if (AssociatedObject == null)
            {
                return;
            }

            // The new value is replaced by a converter with an identity selector, so the core
            // receives the converter instead of the raw source; a value that is not an IEnumerable
            // leaves Source null.
            ObservableCollectionConverter<object, object> converter = new ObservableCollectionConverter<object, object>();
            converter.Source = e.NewValue as IEnumerable;
            converter.Selector = item => item;

            // The old value passes through unchanged; only the new value is swapped for the
            // converter.
            DependencyPropertyChangedEventArgs newArgs = new DependencyPropertyChangedEventArgs(e.Property, e.OldValue, converter);

            // New items are created as plain VectorLayer instances and placed in the MapControl's
            // Layers collection; the remaining arguments are positional options of the core.
            ItemsAttachedBehavior.OnItemsSourcePropertyChanged(this, newArgs, LayersAttachedBehaviorProperty, LayerTemplateProperty, LayerTemplateSelectorProperty, LayerStyleProperty,
                x => x.AssociatedObject.Layers, x => new VectorLayer(), null, null, null, null, true, true, null, false);
        }
        void OnLayerTemplatePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (AssociatedObject == null)
            {
                return;
            }

            // Routed to the layer core through LayersAttachedBehaviorProperty, so legend templates
            // are not affected.
            ItemsAttachedBehavior.OnItemsGeneratorTemplatePropertyChanged(this, e, LayersAttachedBehaviorProperty);
        }
        void OnLegendsSourceChanged(DependencyPropertyChangedEventArgs e) {
            if(AssociatedObject == null) {
                return;
            }

            ObservableCollectionConverter<object, object> converter = new ObservableCollectionConverter<object, object>();
            converter.Source = e.NewValue as IEnumerable;
            converter.Selector = item => item;

            DependencyPropertyChangedEventArgs newArgs = new DependencyPropertyChangedEventArgs(e.Property, e.OldValue, converter);

            // The legend factory returns null, unlike the layer factory, which builds a
            // VectorLayer; legends go into the MapControl's Legends collection.
            ItemsAttachedBehaviorCore<MapItemElementGenerator, ItemsLayerLegend>.OnItemsSourcePropertyChanged(this, newArgs, LegendsAttachedBehaviorProperty, 
                    LegendTemplateProperty, LegendTemplateSelectorProperty, LegendStyleProperty,
                    (x) => x.AssociatedObject.Legends, x => null, null, null, null, null, true, true, null, false);

            // Example: a legend whose DataContext reports the same LayerType as a layer's
            // DataContext gets that layer; with no match, Layer is set to null. Legends without an
            // IMapLayerTypeProvider context, and legends that are not ItemsLayerLegend, are left
            // alone.
            foreach(MapLegendBase legend in AssociatedObject.Legends) {
                if(legend.DataContext is IMapLayerTypeProvider) {
                    VectorLayer layer = GetVectorLayerFromLayerType(((IMapLayerTypeProvider)legend.DataContext).LayerType);
                    (legend as ItemsLayerLegend).Do(x => x.Layer = layer);
                }
            }
        }
        VectorLayer GetVectorLayerFromLayerType(MapLayerType layerType) {
            // A layer whose DataContext is not an IMapLayerTypeProvider counts as non-matching.
            // The first match wins, and a matching layer that is not a VectorLayer yields null.
            LayerBase layer = AssociatedObject.Layers.Where(x => (x.DataContext as IMapLayerTypeProvider).Return(y => y.LayerType == layerType, () => false)).FirstOrDefault();
            return layer as VectorLayer;
        }
        void OnLegendTemplatePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (AssociatedObject == null)
            {
                return;
            }

            // Routed to the legend core through LegendsAttachedBehaviorProperty.
            ItemsAttachedBehaviorCore<MapItemElementGenerator, ItemsLayerLegend>.OnItemsGeneratorTemplatePropertyChanged(this, e, LegendsAttachedBehaviorProperty);
        }
    }
}
