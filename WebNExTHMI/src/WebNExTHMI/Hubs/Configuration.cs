/*
 * Project-wide settings held as public fields, with defaults so that unset fields still give
 * usable values; the class has no methods, and nothing in it uses the configuration or Raygun
 * imports.
 */
namespace WebNExTHMI.Hubs
{
    using Microsoft.Extensions.Configuration;
    using Mindscape.Raygun4Net;
    using Mindscape.Raygun4Net.AspNetCore;
    using System.Collections.Generic;

    public class Configuration {
        public string projectTitle;
        public int startType;
        public string startupScreen;
        /// <summary>
        /// With the defaults, login is off but the debug window is on, so a new instance shows
        /// debugging without any sign-in.
        /// </summary>
        public bool requireLogin = false;
        public bool showDebugWindow = true;
        public bool forceMainPageAR = false;
        public bool enableUserManager = false;
        public int autoLogoutSeconds = -1; // never
        public int minRequiredPasswordLength = 6;
        public IEnumerable<string> availableLanguages;
        public string projectCulture = "en-US";
        public int screenDelayUnloadMSecs = 2000;
        // App Bar Screens (in order to support two apps)
        public string topScreen;
        public string bottomScreen;
        public string leftScreen;
        public string rightScreen;

        public string appbartopScreen;
        public string appbarbottomScreen;
        public string appbarleftScreen;
        public string appbarrightScreen;

        /// <summary>
        /// All four edge screen sizes default to 40; the top and bottom values are heights and the
        /// left and right values are widths.
        /// </summary>
        public double topScreenHeight = 40;
        public double bottomScreenHeight = 40;
        public double leftScreenWidth = 40;
        public double rightScreenWidth = 40;

        // Maps
        public string mapProvider = "OpenStreetMaps";
        public string mapProviderKey;
        public string mapJsonSource;
    }
}
