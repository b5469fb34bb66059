using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using DocumentManager.ComponentService;
using Utilities;

namespace UFProjectManager
{
    /// <summary>
    /// A project as a section of the start page and the map: its screens (the screen manager's
    /// files in its screens folder), its child projects below it, and what it keeps about each
    /// screen (UFControllerData).
    /// </summary>
    public class UFProjectScreenController : IScreenController
    {
        readonly UFProjectDocument project;

        public UFProjectScreenController(UFProjectDocument project)
        {
            this.project = project;
        }

        UFControllerData Data(Uri screen) => project.GetControllerData(screen, true);

        public string GetTitle() => project.Title;

        public Uri GetFilePath() => new Uri(project.FilePath);

        public List<Uri> GetScreenLists(IDocumentManager screenManager)
        {
            string folder = Path.Combine(project.ProjectFolder, screenManager.TypeLabel);
            if (!Directory.Exists(folder))
                return new List<Uri>();
            return Directory.GetFiles(folder, "*" + screenManager.FileType, SearchOption.AllDirectories).OrderBy(f => f).Select(f => new Uri(f)).ToList();
        }

        public List<IScreenController> GetScreenControllers(IDocumentManager screenManager) => project.GetScreenControllers(screenManager);

        public Color GetIdentityColor(Uri screen)
        {
            uint argb = Data(screen)?.IdentityColor ?? 0;
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }

        public TileSize TileSize(Uri screen) => Data(screen)?.TileSize ?? DocumentManager.ComponentService.TileSize.XSmall;

        public bool GetHasGeoCoordinates(Uri screen) => Data(screen)?.HasGeoCoordinates ?? false;

        public double GetLatitude(Uri screen) => Data(screen)?.Latitude ?? 0;

        public double GetLongitude(Uri screen) => Data(screen)?.Longitude ?? 0;

        public string GetUsersVisibility(Uri screen) => Data(screen)?.UsersVisibility;

        public string GetRolesVisibility(Uri screen) => Data(screen)?.RolesVisibility;

        public double GetMapMinZoomLevelVisibility(Uri screen) => Data(screen)?.MapMinZoomLevel ?? 0;

        public double GetMapMaxZoomLevelVisibility(Uri screen) => Data(screen)?.MapMaxZoomLevel ?? 0;

        public string GetLatitudeTag(Uri screen) => XmlHelper.ToXml(Data(screen)?.LatitudeTag);

        public string GetLongitudeTag(Uri screen) => XmlHelper.ToXml(Data(screen)?.LongitudeTag);
    }
}
