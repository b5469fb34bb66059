/*
 * Declares the application-model nodes for mobile map settings with their categories and defaults,
 * plus the choices of map type and route mode. The defaults give a width and height of 0, zoom 10,
 * a center of 0,0, controls on and a road map. Routing is off by default, with weight 6, driving
 * mode and 0.5 opacity.
 */
using System;
using System.ComponentModel;
using DevExpress.ExpressApp.Model;

namespace DevExpress.ExpressApp.Maps.Mobile {
    public interface IModelMobileMaps : IModelNode {
        IModelMobileMapSettings MobileMapSettings { get; }
    }
    public interface IModelMobileMapSettings : IModelNode {
        [Category("Geometry")]
        [DefaultValue(0)]
        int Width { get; set; }
        [Category("Geometry")]
        [DefaultValue(0)]
        int Height { get; set; }
        [Category("Appearance")]
        [DefaultValue(true)]
        bool ControlsEnabled { get; set; }
        [Category("Geometry")]
        [DefaultValue(10)]
        int ZoomLevel { get; set; }
        [Category("Geometry")]
        [DefaultValue(0.0d)]
        double CenterLatitude { get; set; }
        [Category("Geometry")]
        [DefaultValue(0.0d)]
        double CenterLongitude { get; set; }
        [Category("Appearance")]
        [DefaultValue(MapType.RoadMap)]
        MapType Type { get; set; }
        [Category("Routes")]
        [DefaultValue(false)]
        bool RouteEnabled { get; set; }
        /// <summary>
        /// Unlike the other route settings, the color declares no default value.
        /// </summary>
        [Category("Routes")]
        System.Drawing.Color RouteColor { get; set; }
        [Category("Routes")]
        [DefaultValue(6)]
        int RouteWeight { get; set; }
        [Category("Routes")]
        [DefaultValue(RouteMode.Driving)]
        RouteMode RouteMode { get; set; }
        [Category("Routes")]
        [DefaultValue(0.5)]
        double RouteOpacity { get; set; }
    }
    /// <summary>
    /// Names are sent to the client map in lower case, so RoadMap becomes 'roadmap'.
    /// </summary>
    public enum MapType {
        RoadMap,
        Satellite,
        Hybrid
    }
    public enum RouteMode {
        Driving,
        Walking
    }
}
