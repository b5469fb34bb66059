/*
 * Shows a list view's objects as markers on a mobile map widget and attaches the client-side
 * scripts that drive it. CreateControlsCore builds the Map from the model's map settings, which
 * are read once and cached. It sizes and centers the map, optionally adds a route, then attaches
 * script strings for marker click, map click, long click and initialization.
 * AssignDataSourceToControl binds the markers to an unpaged client data source, and the
 * initialization script rebuilds the markers and the default route from it on each load or change.
 * Setup subscribes to the application's config event so one shared marker popup view is added per
 * popup id, and Dispose removes that subscription.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Maps.Mobile.Editors;
using DevExpress.ExpressApp.Maps.Mobile.Helpers;
using DevExpress.ExpressApp.Mobile;
using DevExpress.ExpressApp.Mobile.Editors;
using DevExpress.ExpressApp.Mobile.Localization;
using DevExpress.ExpressApp.Mobile.MobileModel;
using DevExpress.ExpressApp.Model;

namespace DevExpress.ExpressApp.Maps.Mobile.Editors {
    /// <summary>
    /// Uses temporary selection and reports at most one selected object; the localization event
    /// lets subscribers change the caption of the popup button generated for this editor.
    /// </summary>
    public class MobileMapsListEditor : MobileListEditorBase, ISupportLocalizationCustomization {
        private object selectedObject;
        /// <summary>
        /// Kept from the constructor; it supplies the popup view id, the detail view id and the key
        /// property name.
        /// </summary>
        IModelListView modelListView;
        /// <summary>
        /// Built on the first CreateControlsCore call and reused after that.
        /// </summary>
        MapSettings mapSettings;

        public Map MapViewer { get { return Control as Map; } }
        public override SelectionType SelectionType { get { return SelectionType.TemporarySelection; } }

        /// <summary>
        /// Returns an empty array when nothing is selected, otherwise a one-element array.
        /// </summary>
        public override IList GetSelectedObjects() {
            if(selectedObject == null) { return new object[0]; }
            return new object[] { selectedObject };
        }
        /// <summary>
        /// Does nothing on the server; the initialization script rebuilds the markers on the client
        /// whenever the data source raises changed.
        /// </summary>
        public override void Refresh() { }
        /// <summary>
        /// Subscribes after base setup so the config event can add the marker popup view; Dispose
        /// removes this same handler.
        /// </summary>
        public override void Setup(CollectionSourceBase collectionSource, XafApplication application) {
            base.Setup(collectionSource, application);
            (application as MobileApplication).CustomizeApplicationConfig += MobileMapsListEditor_CustomizeApplicationConfig;
        }

        private void MobileMapsListEditor_CustomizeApplicationConfig(object sender, CustomizeApplicationConfigEventArgs e) {
            // The popup id is derived from the list view model, so editors for the same list view
            // resolve to the same id and the check below keeps a single copy in the config.
            string popupViewId = MapsMobileModule.MarkerPopupViewNameFromListView(modelListView);
            if(IsNeedCreateMarkerPopupView(popupViewId, e.ApplicationConfig)) {
                var markerPopupView = CreateMarkerPopupView(popupViewId);
                e.ApplicationConfig.Views.Add(markerPopupView);
            }
        }
        /// <summary>
        /// Linear scan by Id that returns true only when no existing view has that id; a second
        /// editor for the same list view finds the first editor's popup and returns false.
        /// </summary>
        private bool IsNeedCreateMarkerPopupView(string popupViewId, ApplicationConfig appConfig) {
            foreach(ViewConfig currentViewConfig in appConfig.Views) {
                if(currentViewConfig.Id == popupViewId) {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Forwards the template's localization event to this editor only while Create runs,
        /// because the button caption is localized then; the handler is detached before the
        /// template is returned.
        /// </summary>
        private ViewConfig CreateMarkerPopupView(string popupViewId) {
            var template = new MarkerPopupWindowTemplate();
            template.CustomizeLocalizedValue += markerPopupWindowTemplate_CustomizeLocalizedValue;
            template.Create(popupViewId);
            template.CustomizeLocalizedValue -= markerPopupWindowTemplate_CustomizeLocalizedValue;
            return template;
        }

        private void markerPopupWindowTemplate_CustomizeLocalizedValue(object sender, LocalizeValueEventArgs e) {
            OnCustomizeLocalization(e);
        }

        /// <summary>
        /// The dataSource argument is not used; a model data source is created from the collection
        /// source instead. Paging is turned off so the client loads the whole list rather than one
        /// page of markers.
        /// </summary>
        protected override void AssignDataSourceToControl(object dataSource) {
            if(MapViewer != null && collectionSource != null) {
                DataSource modelDataSource = CreateDataSource();
                modelDataSource.Paginate = false;
                modelDataSource.RefreshOnViewShown = "whenChanges";
                ((Map)Control).MarkersDataSource = ViewModelManager.BindToDataSource(modelDataSource.Id);
            }
        }
        /// <summary>
        /// The client function sets skipViewRefresh and reads the detail view id (with '$View'
        /// appended), the show-details flag and the key property name from the map model. It takes
        /// the clicked record's key and opens the popup view. The five values passed match the five
        /// parameters that MarkerPopupWindowTemplate.Create declares, so renaming one side breaks
        /// the other.
        /// </summary>
        protected virtual void AssignOnMarkerClick(Map map) {
            string popupViewId = MapsMobileModule.MarkerPopupViewNameFromListView(modelListView);
            map.OnMarkerClick =
$@"(function(originalMarker) {{ 
                                    $model.skipViewRefresh = true; 
                                    var detailViewId = $data.model.markersDetailViewId + '$View'; 
                                    var showDetailsEnabled = $data.model.isShowDetailsEnabled; 
                                    var keyPropertyName = $data.model.objectKeyPropertyName; 
                                    var objectId = originalMarker[keyPropertyName]; 
                                    $functions.navigateToView(""{popupViewId}"", {{marker: marker, isShowDetailsEnabled: showDetailsEnabled, detailViewId: detailViewId, currentObjectId: objectId, keyPropertyName: keyPropertyName}}); 
                               }}) ";
        }

        /// <summary>
        /// Runs on the client when the map initializes: it loads the list data source and rebuilds
        /// the markers on load and on every change. A record is skipped when the search box is
        /// non-empty and its Title does not start with that text, ignoring case; searching 'ber'
        /// keeps 'Berlin' and drops 'Hamburg'. Each marker takes Latitude, Longitude and Title,
        /// with the title HTML-encoded when encodeHtml is set, plus an optional icon and a click
        /// handler. Custom marker, data-source and initialize hooks run when their strings are
        /// present.
        /// </summary>
        private void AssignOnInitialized(Map map) {
            map.OnInitialized =
@"   var mapInstance = $data.component; 
                                        var dataSource = $data.model.listViewDataSource();                                         

                                        var appendMarkers = function() { 
                                            var markers = []; 
                                            var originalMarkers = dataSource.items(); 

                                            for (var currentMarkerIndex = 0; currentMarkerIndex < originalMarkers.length; currentMarkerIndex++) { 
                                                (function (currentMarkerIndex) {
                                                    var originalMarker = originalMarkers[currentMarkerIndex]; 

                                                    var skipCurrentMarker = false; 
                                                    if($model._FullTextSearchInputValue) { 
                                                        var lowerCaseTitle = originalMarker.Title.toLowerCase(); 
                                                        var lowerCaseSearchString = $model._FullTextSearchInputValue.toLowerCase(); 

                                                        if(!lowerCaseTitle.startsWith(lowerCaseSearchString)) 
                                                            skipCurrentMarker = true; 
                                                    } 

                                                    if(!skipCurrentMarker) {
                                                        var latlng = [originalMarker.Latitude, originalMarker.Longitude]; 

                                                        var marker = { 
                                                            location: latlng, 
                                                            title: originalMarker.Title 
                                                        }; 

                                                        if($data.model.encodeHtml) { 
                                                            marker.title = DevExpress.ExpressApp.Mobile.encodeHtml(marker.title); 
                                                        }

                                                        if($data.model.iconSrcPropertyName) {
                                                            marker.iconSrc = originalMarker[$data.model.iconSrcPropertyName]; 
                                                        }

                                                        marker.onClick = function() { 
                                                            var markerClickFunction = eval($data.model.markerClickFunction);                                                             
                                                            markerClickFunction(originalMarker); 
                                                        }; 
                                                        
                                                        var customMarkerProcessingFunctionString = $data.model.customMarkerProcessingFunction; 
                                                        if(customMarkerProcessingFunctionString != undefined) { 
                                                            var customMarkerProcessingFunction = eval(customMarkerProcessingFunctionString); 
                                                            customMarkerProcessingFunction(mapInstance, marker, originalMarker); 
                                                        } 

                                                        markers.push.apply(markers, [marker]); 
                                                    }
                                                })(currentMarkerIndex);                                                 
                                            } 

                                            mapInstance.option(""markers"", markers); 

                                            var routesData = $data.model.routesData; 
                                            if(routesData) { 
                                                var useDefaultRoute = routesData.length === 1 && routesData[0].locations === undefined; 
                                                if(useDefaultRoute) { 
                                                    var routes = [];
                                                    if(markers.length > 1) { 
                                                        var defaultRoute = $.extend({}, routesData[0]); 
                                                        var locations = []; 
                                                        for (var currentMarkerIndex = 0; currentMarkerIndex < markers.length; currentMarkerIndex++) { 
                                                            var currentMarkerLocation = markers[currentMarkerIndex].location; 
                                                            locations.push.apply(locations, [currentMarkerLocation]); 
                                                        } 
                                                        defaultRoute.locations = locations; 
                                                        routes = [defaultRoute]; 
                                                    }
                                                    mapInstance.option(""routes"", routes); 
                                                } else { 
                                                    mapInstance.option(""routes"", routesData); 
                                                }
                                            } 
                                            var customProcessDataSourceFunctionString = $data.model.customProcessDatasourceFunction; 
                                            if(customProcessDataSourceFunctionString != undefined) { 
                                                var customProcessDataSourceFunction = eval(customProcessDataSourceFunctionString); 
                                                customProcessDataSourceFunction(mapInstance, originalMarkers); 
                                            } 
                                        }; 
                                        dataSource.load().done(function(){ appendMarkers(); }); 
                                        dataSource.on(""changed"", (function(){ appendMarkers(); })); 
                                        
                                        var customInitializeFunctionString = $data.model.customInitializeFunction; 
                                        if(customInitializeFunctionString != undefined) { 
                                            var customInitializeFunction = eval(customInitializeFunctionString); 
                                            customInitializeFunction(mapInstance); 
                                        } ";
        }
        /// <summary>
        /// Replaces any existing routes with one route that has no locations. When the client's
        /// routesData holds only such a route, the init script fills its locations with every shown
        /// marker's position in order. Three markers give one route through three points; a single
        /// marker gives no route at all.
        /// </summary>
        protected virtual void AppendRoutes(Map map, RouteSettings routeSettings) {
            Route route = new Route() {
                Weight = routeSettings.Weight,
                Opacity = routeSettings.Opacity,
                Mode = Route.GetModeValue(routeSettings.Mode),
                Color = Route.GetColorValue(routeSettings.Color)
            };
            map.Routes = new List<Route>();
            map.Routes.Add(route);
        }
        /// <summary>
        /// AutoAdjust starts true and IsShowDetailsEnabled is always true here; the map id comes
        /// from the model node.
        /// </summary>
        protected override object CreateControlsCore() {
            if(mapSettings == null) {
                mapSettings = MapsMobileModule.MapSettingsFromModel((IModelMobileMaps)Model, application);
            }
            var map = new Map() {
                Id = Model.Id,
                Key = mapSettings.GoogleApiKey,
                ZoomLevel = mapSettings.ZoomLevel,
                MapType = mapSettings.Type.ToString().ToLower(),
                AutoAdjust = true,
                IsShowDetailsEnabled = true,
                ControlsEnabled = mapSettings.IsControlsEnabled,
                MarkersDetailViewId = GetMarkersDetailViewId(),
                ObjectKeyPropertyName = GetObjectKeyPropertyName()
            };
            // Zero means fill the container: a Height of 0 becomes '100%' and a Height of 300
            // becomes '300px'; width follows the same rule.
            string height = mapSettings.Height == 0 ? "100%" : mapSettings.Height.ToString() + "px";
            string width = mapSettings.Width == 0 ? "100%" : mapSettings.Width.ToString() + "px";
            map.AddStyle("height", height);
            map.AddStyle("width", width);
            // A center of exactly 0,0 counts as unset and leaves AutoAdjust on; any other point,
            // such as 52.5,13.4, fixes the center and turns AutoAdjust off.
            bool shouldAssignCenter = mapSettings.Center.Latitude != 0 || mapSettings.Center.Longitude != 0;
            if(shouldAssignCenter) {
                map.AutoAdjust = false;
                map.Center = mapSettings.Center;
            }
            // A route is added only when routing is enabled; otherwise map.Routes is left as Map
            // creates it.
            if(mapSettings.IsRouteEnabled) {
                AppendRoutes(map, mapSettings.RouteSettings);
            }
            // The handler scripts are assigned after all settings; each assigner is virtual except
            // the private initialization one.
            AssignOnMarkerClick(map);
            AssignOnClick(map);
            AssignOnLongClick(map);
            AssignOnInitialized(map);
            return map;
        }
        /// <summary>
        /// On a map click the script sets the view model's current object to the focused-object
        /// script, which OnCustomGetFocusedObjectClientSideScript makes into the clicked
        /// coordinates.
        /// </summary>
        protected virtual void AssignOnClick(Map map) {
            map.OnClick =
$@"$model.CurrentObject = {GetFocusedObjectClientSideScript()};";
        }
        /// <summary>
        /// Sets a script that yields an object literal holding the clicked location's lat and lng,
        /// then calls base with that script already in args.
        /// </summary>
        protected override void OnCustomGetFocusedObjectClientSideScript(CustomClientScriptEventArgs args) {
            args.Script =
@"{ 
                        Latitude: $data.location.lat, 
                        Longitude: $data.location.lng
                    }";
            base.OnCustomGetFocusedObjectClientSideScript(args);
        }

        /// <summary>
        /// On a long click the script opens the detail view id with '$Edit' appended as a New
        /// action, prefilling the new object with the clicked Latitude and Longitude.
        /// </summary>
        protected virtual void AssignOnLongClick(Map map) {
            map.OnLongClick =
$@"
                var detailViewId = $data.model.markersDetailViewId + '$Edit';
                DevExpress.ExpressApp.Mobile.navigateToView({{ viewId: detailViewId, currentObjectNew: {GetFocusedObjectClientSideScript()}, actionId: 'New', actionParameter: {{ idPath: null }}, $model:$model, $global:$global, $functions:$functions }});";
        }
        /// <summary>
        /// Target of the popup's show-details button and of the long-click New action;
        /// modelListView.DetailView must be set or this dereference throws.
        /// </summary>
        private string GetMarkersDetailViewId() {
            return modelListView.DetailView.Id;
        }
        /// <summary>
        /// Name of the class's key member; the client reads each marker record's id through it and
        /// passes that id to the popup.
        /// </summary>
        private string GetObjectKeyPropertyName() {
            return ((IModelObjectView)modelListView).ModelClass.TypeInfo.KeyMember.Name;
        }

        /// <summary>
        /// Keeps the list view model for the lookups above; selection starts empty.
        /// </summary>
        public MobileMapsListEditor(IModelListView model)
            : base(model) {
            modelListView = model;
            selectedObject = null;
        }

        /// <summary>
        /// Hides the base Control with a dictionary-typed view of the same object.
        /// </summary>
        public new Dictionary<string, object> Control { get { return (Dictionary<string, object>)base.Control; } }
        /// <summary>
        /// Removes the handler added in Setup, so the application no longer holds or calls this
        /// editor after disposal.
        /// </summary>
        public override void Dispose() {
            if(application != null) {
                application.CustomizeApplicationConfig -= MobileMapsListEditor_CustomizeApplicationConfig;
            }
            base.Dispose();
        }
        public event EventHandler<LocalizeValueEventArgs> CustomizeLocalizedValue;

        /// <summary>
        /// Raised for values that the popup template localizes while it is being created.
        /// </summary>
        protected virtual void OnCustomizeLocalization(LocalizeValueEventArgs args) {
            if(CustomizeLocalizedValue != null) { CustomizeLocalizedValue.Invoke(this, args); }
        }
    }
}
