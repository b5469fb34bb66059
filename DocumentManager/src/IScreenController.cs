using System;
using System.Collections.Generic;

namespace DocumentManager.ComponentService
{
    /// <summary>The size a screen's tile takes on the start page.</summary>
    public enum TileSize
    {
        XSmall,
        Small,
        Medium,
        Large,
        XLarge
    }

    /// <summary>
    /// A group of screens shown as one section of the start page and the map (a project with its
    /// screens; its child projects are the groups below it), and what each screen shows there:
    /// tile size and colour, who may see it, and its place on the map.
    /// </summary>
    public interface IScreenController
    {
        string GetTitle();

        Uri GetFilePath();

        List<Uri> GetScreenLists(IDocumentManager screenManager);

        List<IScreenController> GetScreenControllers(IDocumentManager screenManager);

        System.Windows.Media.Color GetIdentityColor(Uri screen);

        TileSize TileSize(Uri screen);

        bool GetHasGeoCoordinates(Uri screen);

        double GetLatitude(Uri screen);

        double GetLongitude(Uri screen);

        string GetUsersVisibility(Uri screen);

        string GetRolesVisibility(Uri screen);

        double GetMapMinZoomLevelVisibility(Uri screen);

        double GetMapMaxZoomLevelVisibility(Uri screen);

        string GetLatitudeTag(Uri screen);

        string GetLongitudeTag(Uri screen);
    }
}
