using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using WebNExTHMI.ImageDetection;
using WebNExTHMI.PlatformComponents;
using PC = WebNExTHMI.PlatformComponents.PlatformComponents;

namespace WebNExTHMI.Hubs
{
    /// <summary>
    /// The hub the browser talks to (/datadevexpress). A connection holds one of the licensed web
    /// sessions while it lasts; it reads the project's configuration, users and texts, opens
    /// screens (values come back in UpdateValues, write errors in ValueWriteError, a missing
    /// screen in ScreenNotFound), maps (mapvalues) and recipes, loads history and reports, and
    /// sends images to the screen detector (MlScreenDetected).
    /// </summary>
    public class CoreHub : Hub
    {
        static readonly WebSessions.WebSessions webSessions = new WebSessions.WebSessions(true);
        static readonly Dictionary<string, WebNExTHMI.Session.Session> sessions = new Dictionary<string, WebNExTHMI.Session.Session>();

        /// <summary>The licence's count of web sessions.</summary>
        public static long MaxSessions => webSessions.MaxSessions;

        public override async Task OnConnectedAsync()
        {
            if (!webSessions.Acquire())
                throw new HubException(string.Format("No web session is free: {0} licensed.", webSessions.MaxSessions));
            Server.remoteAddress = Context.GetHttpContext()?.Connection.LocalIpAddress?.ToString();
            lock (sessions)
                sessions[Context.ConnectionId] = new WebNExTHMI.Session.Session(Context.ConnectionId);
            await base.OnConnectedAsync();
        }

        public override async Task OnDisconnectedAsync(Exception exception)
        {
            WebNExTHMI.Session.Session session;
            lock (sessions)
            {
                if (sessions.TryGetValue(Context.ConnectionId, out session))
                    sessions.Remove(Context.ConnectionId);
            }
            if (session != null)
            {
                foreach (string page in session.DetectionPages)
                    DetectionProcessor.removeDetectionRequest(page);
                session.Dispose();
                webSessions.Release();
            }
            await base.OnDisconnectedAsync(exception);
        }

        /// <summary>The session of the calling connection.</summary>
        WebNExTHMI.Session.Session Session
        {
            get
            {
                lock (sessions)
                {
                    if (!sessions.TryGetValue(Context.ConnectionId, out WebNExTHMI.Session.Session session))
                        throw new HubException("The connection has no web session.");
                    return session;
                }
            }
        }

        #region Configuration, users and texts

        public Configuration GetConfiguration()
        {
            bool enableUserManager = PC.GetConfigurationEnableUserManager();
            return new Configuration
            {
                projectTitle = PC.GetProjectTitle(),
                startType = PC.GetConfigurationStartType(),
                startupScreen = PC.GetConfigurationStartupScreen(),
                showDebugWindow = PC.ShowDebugWindow,
                forceMainPageAR = PC.ForceMainPageAR,
                enableUserManager = enableUserManager,
                requireLogin = enableUserManager,
                autoLogoutSeconds = PC.GetConfigurationAutoLogoutSeconds(),
                minRequiredPasswordLength = PC.GetConfigurationMinRequiredPasswordLength(),
                availableLanguages = PC.GetAvailableLanguages()?.ToList(),
                projectCulture = PC.GetProjectCulture(),
                screenDelayUnloadMSecs = PC.ScreenDelayUnloadMSecs,
                topScreen = PC.GetConfigurationTopScreen(),
                bottomScreen = PC.GetConfigurationBottomScreen(),
                leftScreen = PC.GetConfigurationLeftScreen(),
                rightScreen = PC.GetConfigurationRightScreen(),
                appbartopScreen = PC.GetConfigurationAppBarTopScreen(),
                appbarbottomScreen = PC.GetConfigurationAppBarBottomScreen(),
                appbarleftScreen = PC.GetConfigurationAppBarLeftScreen(),
                appbarrightScreen = PC.GetConfigurationAppBarRightScreen(),
                topScreenHeight = PC.GetConfigurationTopScreenHeight(),
                bottomScreenHeight = PC.GetConfigurationBottomScreenHeight(),
                leftScreenWidth = PC.GetConfigurationLeftScreenWidth(),
                rightScreenWidth = PC.GetConfigurationRightScreenWidth(),
                mapProvider = string.IsNullOrEmpty(PC.MapProvider) ? new Configuration().mapProvider : PC.MapProvider,
                mapProviderKey = PC.MapProviderKey,
                mapJsonSource = PC.MapJsonSource,
            };
        }

        public int ValidateUser(string user, string password) => PC.ValidateUser(user, password);

        public bool UpdateUser(string user, string oldPassword, string newPassword) => PC.UpdateUser(user, oldPassword, newPassword);

        /// <summary>The user's role, access level and mask and electronic signature.</summary>
        public Data GetUserRole(string user)
        {
            return new Data
            {
                role = PC.GetUserRole(user),
                level = PC.GetUserAccessLevel(user),
                mask = PC.GetUserAccessMask(user),
                signature = PC.GetUserElectronicSignature(user),
            };
        }

        public IDictionary<string, string> GetListStringForCulture(string culture) => PC.GetListStringForCulture(culture);

        #endregion

        #region Screens

        /// <summary>
        /// Opens a screen (a name under the screens folder, or a path in the project) for the
        /// client under the id it chose; its XAML comes back, its values follow in UpdateValues.
        /// An id already open is closed first.
        /// </summary>
        public Data LoadScreen(string screenId, string screenName, string parameterPath)
        {
            Tuple<string, DocumentManager.ComponentService.IDocument> screen = PC.MakeAbsolute(screenName);
            string path = Path.Combine(screen.Item2.rootBase, screen.Item1.TrimStart('/', '\\'));
            UnloadScreen(screenId);
            var screenData = new ScreenData(screenId, Clients.Caller, path, screen.Item2, Session, parameterPath, null, Context.ConnectionId);
            lock (Session)
                Session.Screens[screenId] = screenData;
            var data = new Data
            {
                fullPath = screen.Item1,
                requireUserLogin = screenData.RequireUserLogin(),
                delayUnloadSecs = screenData.DelayUnloadSecs(),
                keepAlwaysInMemory = screenData.KeepAlwaysInMemory(),
            };
            if (screenData.Document == null)
            {
                data.status = -1;
                return data;
            }
            data.data = screenData.Document.GetCurrentXamlSourceText();
            data.hash = (uint)screenData.Document.GetCurrentXamlDocumentHash();
            data.listStrings = PC.GetListStringForCulture(PC.GetProjectCulture());
            return data;
        }

        public void UnloadScreen(string screenId)
        {
            ScreenData screen;
            lock (Session)
            {
                if (Session.Screens.TryGetValue(screenId, out screen))
                    Session.Screens.Remove(screenId);
            }
            screen?.Dispose();
        }

        ScreenData Screen(string screenId)
        {
            lock (Session)
            {
                if (!Session.Screens.TryGetValue(screenId, out ScreenData screen))
                    throw new HubException(string.Format("The screen {0} is not open.", screenId));
                return screen;
            }
        }

        public void KeepAlive(string screenId) => Screen(screenId).KeepAlive();

        public IDictionary<int, string> GetReferenceNameList(string screenId) => Screen(screenId).GetReferenceNameList();

        public void SetValue(string screenId, int idreference, string value) => Screen(screenId).SetValue(idreference, value);

        public void ResetStatistics(string screenId, int idreference) => Screen(screenId).ResetStatistics(idreference);

        public List<ConditionData> GetConditionStateList(string screenId, int idreference, bool sortByTimeDescending) => Screen(screenId).GetConditionStateList(idreference, sortByTimeDescending);

        public void AckReset(string screenId, int idreference, string[] list, bool isReset) => Screen(screenId).AckReset(idreference, list, isReset);

        public List<ScreenData.SimpleScheduledEvent_Web> InitSchedulerOnRuntime(string screenId, string schedulerName)
        {
            ScreenData screen = Screen(screenId);
            screen.PrepareExecution(screen.GetSessionString());
            return screen.InitSchedulerOnRuntime(schedulerName);
        }

        public void UpdateScheduler(string screenId, string schedulerName) => Screen(screenId).UpdateScheduler(schedulerName);

        #endregion

        #region Maps

        /// <summary>The start page's tiles: every visible screen, with its section.</summary>
        public List<TileInfo> GetTiles() => PC.listTilesFlat;

        /// <summary>
        /// Watches the pins of a map (the map pins of a section, or all pins for no section); their
        /// positions come in mapvalues.
        /// </summary>
        public List<TileInfo> LoadMap(string mapId)
        {
            List<TileInfo> tiles = !string.IsNullOrEmpty(mapId) && PC.mapTiles.TryGetValue(mapId, out IList<TileInfo> section) ? section.ToList() : PC.listMapPinsFlat;
            UnloadMap(mapId);
            var map = new MapData(mapId, tiles, Clients.Caller, PC.GetProjectTitle());
            lock (Session)
                Session.Maps[mapId ?? string.Empty] = map;
            return tiles;
        }

        public void MapKeepAlive(string mapId)
        {
            lock (Session)
                if (Session.Maps.TryGetValue(mapId ?? string.Empty, out MapData map))
                    map.KeepAlive();
        }

        public void UnloadMap(string mapId)
        {
            MapData map;
            lock (Session)
            {
                if (Session.Maps.TryGetValue(mapId ?? string.Empty, out map))
                    Session.Maps.Remove(mapId ?? string.Empty);
            }
            map?.Dispose();
        }

        #endregion

        #region Recipes

        RecipeData Recipe(string recipePath, int defaultTimeout)
        {
            lock (Session)
            {
                if (!Session.Recipes.TryGetValue(recipePath, out RecipeData recipe))
                {
                    recipe = new RecipeData(recipePath, defaultTimeout);
                    Session.Recipes[recipePath] = recipe;
                }
                return recipe;
            }
        }

        public RecipeItemsData GetRecipeItems(string recipePath, string subRecipeName, int defaultTimeout)
        {
            RecipeItemsData items = Recipe(recipePath, defaultTimeout).GetRecipeItems(subRecipeName);
            items.recipeName = subRecipeName;
            return items;
        }

        /// <summary>The recipes' names and their ids, as two lists in the same order.</summary>
        public Dictionary<string, List<string>> GetRecipeNames(string recipePath, int defaultTimeout)
        {
            return Recipe(recipePath, defaultTimeout).GetRecipeNames().ToDictionary(e => e.Key, e => e.Value.Select(token => token?.ToString()).ToList());
        }

        public void RecipeDBSave(string recipePath, int defaultTimeout, object pendingChanges, string recipeGuid, string newRecipePrefix, bool deleting)
        {
            Recipe(recipePath, defaultTimeout).RecipeDBSave(pendingChanges, recipeGuid, newRecipePrefix, deleting);
        }

        public void RecipeDeviceSave(string recipePath, int defaultTimeout, object pendingChanges, string recipeGuid, string newRecipePrefix)
        {
            Recipe(recipePath, defaultTimeout).RecipeDeviceSave(pendingChanges, recipeGuid, newRecipePrefix);
        }

        public RecipeItemsData RecipeDeviceLoad(string recipePath, int defaultTimeout, string subRecipeName, string recipeGuid)
        {
            return Recipe(recipePath, defaultTimeout).RecipeDeviceLoad(subRecipeName, recipeGuid);
        }

        public void RecipeCommandExecute(string recipePath, int defaultTimeout, int commandType, int syncTimeout, bool synchronous)
        {
            Recipe(recipePath, defaultTimeout).RecipeCommandExecute(new Uri(recipePath, UriKind.RelativeOrAbsolute), commandType, syncTimeout, synchronous);
        }

        #endregion

        #region History and reports

        public List<string> InitHistoricalValues(bool showAuditTrace) => PC.InitHistoricalValues(showAuditTrace, PC.GetSessionString());

        public WPFPenHelpers.AggregatedValues LoadHistoricalData(string connString, int commandTimeout, bool usesourcetimestamp, int maxRecord, bool aggregate, int maxaggregationfactor, int maxDeadLockRetry, bool localize, long viewTimeFrameTicks, bool minAggregation, bool maxAggregation, bool avgAggregation, string tagName, string serieTitle, string nodeID, string historicalname, bool bDlrSource)
        {
            return PC.LoadHistoricalData(connString, commandTimeout, usesourcetimestamp, maxRecord, aggregate, maxaggregationfactor, maxDeadLockRetry, localize, TimeSpan.FromTicks(viewTimeFrameTicks), minAggregation, maxAggregation, avgAggregation, tagName, serieTitle, nodeID, historicalname, bDlrSource, PC.GetSessionString());
        }

        /// <summary>The report the options name, built from the project, as its layout.</summary>
        public string CreateReportDocument(string jsonOptions)
        {
            using (var report = PC.CreateReportDocument(jsonOptions))
            using (var stream = new MemoryStream())
            {
                report.SaveLayoutToXml(stream);
                return System.Text.Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public bool SavePrintSendReport(string jsonOptions) => PC.SavePrintSendReport(jsonOptions);

        #endregion

        /// <summary>Sends an image of a page to the screen detector; the screens it finds come in MlScreenDetected.</summary>
        public DetectionProcessStatus DetectScreen(byte[] image, string pageId, int id)
        {
            lock (Session)
                Session.DetectionPages.Add(pageId);
            return DetectionProcessor.asyncDetectionRequest(image, pageId, Clients.Caller, id, Context.ConnectionId);
        }
    }
}
