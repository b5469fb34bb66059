using System.Runtime.Serialization;
using DocumentManager.ComponentService;
using OPCUAViewModel;

namespace UFProjectManager
{
    /// <summary>
    /// What a project keeps about one of its screens for the start page and the map: its place
    /// (fixed or from two tags), its tile, and who sees it.
    /// </summary>
    [DataContract(Name = "ControllerData", Namespace = "http://vendor.example")]
    public class UFControllerData
    {
        [DataMember]
        public double Latitude { get; set; }

        [DataMember]
        public double Longitude { get; set; }

        [DataMember]
        public OPCUAEntityReference LatitudeTag { get; set; }

        [DataMember]
        public OPCUAEntityReference LongitudeTag { get; set; }

        /// <summary>The tile's colour as ARGB.</summary>
        [DataMember]
        public uint IdentityColor { get; set; }

        [DataMember]
        public TileSize TileSize { get; set; }

        [DataMember]
        public bool Hidden { get; set; }

        [DataMember]
        public string UsersVisibility { get; set; }

        [DataMember]
        public string RolesVisibility { get; set; }

        [DataMember]
        public double MapMinZoomLevel { get; set; }

        [DataMember]
        public double MapMaxZoomLevel { get; set; }

        public bool HasGeoCoordinates => LatitudeTag != null || LongitudeTag != null || Latitude != 0 || Longitude != 0;
    }

    /// <summary>The folders of a project that hold its resources.</summary>
    public static class ResidentDefinitions
    {
        /// <summary>The project's screens.</summary>
        public const string Local = "Screens";
    }

    public static class DirectoryNames
    {
        public const string REPORTS = "Reports";
    }
}
