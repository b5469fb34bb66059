/*
 * Builds the mobile map control that shows one object's location property as a single marker. The
 * view-mode control is made by CreateMapControl, which reads map settings from the model once,
 * caches them in mapSettings, sets size, zoom, type and optional center, and then calls
 * AssignOnInitialized to attach client script. That script keeps the map component on the client
 * model and draws the marker it finds on the current object under the property name passed as
 * MarkerPropertyName. Edit mode only calls the base view-mode read.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Maps.Mobile.Helpers;
using DevExpress.ExpressApp.Mobile;
using DevExpress.ExpressApp.Mobile.Editors;
using DevExpress.ExpressApp.Mobile.Localization;
using DevExpress.ExpressApp.Mobile.MobileModel;
using DevExpress.ExpressApp.Model;

namespace DevExpress.ExpressApp.Maps.Mobile.Editors {
    /// <summary>
    /// Shows the location of a single record's property as one marker in view mode.
    /// </summary>
    public class MobileMapsPropertyEditor : MobileObjectPropertyEditor {
        /// <summary>
        /// Filled on the first CreateMapControl call and reused afterwards, because it is assigned
        /// only while null, so later model changes are not picked up by this editor instance.
        /// </summary>
        MapSettings mapSettings;
        public MobileMapsPropertyEditor(Type objectType, IModelMemberViewItem model)
            : base(objectType, model) {
        }
        /// <summary>
        /// Each call builds a new Map, but every map from the same editor shares the cached
        /// settings.
        /// </summary>
        protected override object CreateViewModeControlCore() {
            return CreateMapControl();
        }
        protected override void ReadViewModeValueCore() {
            // The marker is not copied into the control here; the client script's updateMap looks
            // it up on the current object under the property name set in CreateMapControl.
            BindToCurrentObjectProperty();
        }
        protected override void ReadEditModeValueCore() {
            // Edit mode reads values the same way as the base view mode and does not bind the map.
            base.ReadViewModeValueCore();
        }
        /// <summary>
        /// Virtual so a derived editor can supply its own script. The script reads
        /// customInitializeFunction, markerPropertyName and encodeHtml from the client model. If
        /// the marker is undefined, the markers option is cleared to an empty array, and the custom
        /// function still runs. The marker name is captured in a closure once, at initialization.
        /// The location array is built in latitude, longitude order. The tooltip is HTML-encoded
        /// only when encodeHtml is true.
        /// </summary>
        protected virtual void AssignOnInitialized(Map map) {
            // evalFunction wraps text in parentheses when it neither starts with "(" nor ends with
            // ")" so that an anonymous function literal evaluates as an expression. updateMap
            // redraws the single marker from the current object's marker property and runs the
            // custom initialize function after each redraw. The raw map object is kept in
            // OriginalMapInstance once the map reports ready.
            map.OnInitialized =
@"   var mapInstance = $data.component; 
                                        $model.MapInstance = $data.component; 

                                        mapInstance.on(""ready"", function(e){     
                                            $model.OriginalMapInstance = e.originalMap; 
                                        }); 

                                        var evalFunction = function (functionText) {
                                            var preparedFunctionText = functionText;
                                            if (!functionText.startsWith('(') && !functionText.endsWith(')')) {
                                                preparedFunctionText = '(' + preparedFunctionText + ')';
                                            }
                                            return eval(preparedFunctionText);
                                        };

                                        var customInitializeFunctionString = $data.model.customInitializeFunction; 
                                        if(customInitializeFunctionString != undefined) { 
                                            mapInstance.customInitializeFunction = evalFunction(customInitializeFunctionString);                                             
                                        } 

                                        $model.updateMapMarker = function(mapInstance, originalMarker) { 
                                            if(originalMarker == undefined) { 
                                                mapInstance.option(""markers"", []); 
                                                if(mapInstance.customInitializeFunction != undefined) { 
                                                    mapInstance.customInitializeFunction(mapInstance); 
                                                } 
                                                return; 
                                            } 
                                            var latlng = [originalMarker.Latitude, originalMarker.Longitude]; 

                                            var marker = { 
                                                location: latlng, 
                                                tooltip: originalMarker.Title 
                                            }; 

                                            if($data.model.encodeHtml) { 
                                                marker.tooltip = DevExpress.ExpressApp.Mobile.encodeHtml(marker.tooltip); 
                                            } 

                                            mapInstance.option(""markers"", [marker]); 
                                            
                                            if(mapInstance.customInitializeFunction != undefined) { 
                                                mapInstance.customInitializeFunction(mapInstance); 
                                            } 
                                        }; 

                                        (function (markerPropertyName) {
                                            $model.getMarkerFromCurrentObject = function(currentObject) { 
                                                return currentObject[markerPropertyName]; 
                                            }; 
                                        })($data.model.markerPropertyName);                                                                               

                                        $model.updateMap = function() { 
                                            $model.updateMapMarker($model.MapInstance, $model.getMarkerFromCurrentObject($model.CurrentObject));                           
                                        };                                         
                                        
                                        $model.updateMap();  ";
        }
        /// <summary>
        /// Model is cast to IModelMobileMaps, so a model node that does not implement it throws
        /// InvalidCastException on the first call.
        /// </summary>
        protected virtual Component CreateMapControl() {
            if(mapSettings == null) {
                mapSettings = MapsMobileModule.MapSettingsFromModel((IModelMobileMaps)Model, Application);
            }
            // MapType is the lower-cased name of the settings' Type value, so a value named
            // Roadmap becomes "roadmap". AutoAdjust starts true and is switched off further down
            // only when a center is applied.
            var map = new Map() {
                Id = Model.Id,
                Key = mapSettings.GoogleApiKey,
                ZoomLevel = mapSettings.ZoomLevel,
                MapType = mapSettings.Type.ToString().ToLower(),
                AutoAdjust = true,
                ControlsEnabled = mapSettings.IsControlsEnabled,
                MarkerPropertyName = PropertyName
            };
            // Unlike the list editor, a zero height falls back to a fixed 300px so the map is
            // visible inside a detail form.
            string height = mapSettings.Height == 0 ? "300px" : mapSettings.Height.ToString() + "px";
            // A zero width stretches to the container. Any other width is taken as pixels, so a
            // Width of 250 becomes "250px".
            string width = mapSettings.Width == 0 ? "100%" : mapSettings.Width.ToString() + "px";
            // A 0,0 center means unset, the same rule as in the list editor.
            bool shouldAssignCenter = mapSettings.Center.Latitude != 0 || mapSettings.Center.Longitude != 0;
            // AutoAdjust is turned off exactly when a center is assigned, so the two are never
            // both set on the map. A center of 0,0 leaves AutoAdjust on.
            if(shouldAssignCenter) {
                map.AutoAdjust = false;
                map.Center = mapSettings.Center;
            }
            // Height and width always go out as CSS styles on the control, with their fallbacks
            // already applied.
            map.AddStyle("height", height);
            map.AddStyle("width", width);
            // The script is attached last, after every property and style has been set, so the
            // returned map carries its OnInitialized handler.
            AssignOnInitialized(map);
            return map;
        }
    }
}
