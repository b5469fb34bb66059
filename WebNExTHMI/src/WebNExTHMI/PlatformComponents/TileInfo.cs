namespace WebNExTHMI.PlatformComponents
{
    /// <summary>
    /// One screen as the start page and the map show it: its name, link and image, the section
    /// (controller) it is listed under, its tile size, who may see it and where it sits on the map.
    /// </summary>
    public class TileInfo
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public string ImageUrl { get; set; }
        public string Section { get; set; }
        public bool IsExtraSmall { get; set; }
        public bool IsLarge { get; set; }
        public bool IsExtraLarge { get; set; }
        public bool HasGeoCoordinates { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string UsersVisibility { get; set; }
        public string RolesVisibility { get; set; }
        public double MinZoomLevel { get; set; }
        public double MaxZoomLevel { get; set; }
        /// <summary>The tags (entity reference xml) whose values move the pin on the map.</summary>
        public string LatTag { get; set; }
        public string LonTag { get; set; }
    }
}
