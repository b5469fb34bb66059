/*
 * Connects the web HMI to the shared projectDocument and its editor components. Most methods hand
 * projectDocument to a component and return the component's answer unchanged. The layout getters
 * turn screen URIs into paths relative to the screen component, or open the screen file to read
 * its width. The tile code walks the tree of screen controllers recursively, building one TileInfo
 * per screen and filling the shared listTilesFlat, listMapPinsFlat and mapTiles collections.
 * GetMapStateForScreenController creates mapTiles entries keyed by a tile's own section, while
 * IterateScreenControllers only appends to entries that already exist under a controller title.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DevExpress.Xpo;
using DocumentManager.ComponentService;
using MSEditor.ComponentService;
using OPCUAViewModel;
using ScreenManager.ComponentService;
using StringManager.ComponentService;
using UFProjectManager;
using UFProjectManager.ComponentService;
using LanroTix.ComponentService;
using UFUAHistorianModel;
using UFUAHistorianModel.Helpers;
using UFUserEditor.ComponentService;
using Utilities;
using ScreenSettings;

namespace WebNExTHMI.PlatformComponents
{
	public abstract partial class PlatformComponents
	{
		/// <summary>
		/// Zero stands for a missing left screen, so callers get 0.0 instead of an exception when
		/// the layout has none.
		/// </summary>
		public static double GetConfigurationLeftScreenWidth()
		{
			System.Uri screenUri = projectDocument.GetLeftScreen(ScreenComponent);
			if (screenUri == null)
			{
				return 0.0;
			}
			// The whole screen file is loaded only to read Width. The using block disposes the
			// document on return, and also if reading Width throws.
			using (ScreenSettings.ScreenDocument screenDocument = ScreenSettings.ScreenDocument.FromFile(Utilities.UriExtension.GetPathString(screenUri), projectDocument))
			{
				return screenDocument.Width;
			}
		}

		/// <summary>
		/// Returns null when no right screen is set. Otherwise the URI is made relative to the
		/// screen component before being turned into a path string, so the caller gets a
		/// project-relative path.
		/// </summary>
		public static string GetConfigurationRightScreen()
		{
			System.Uri screenUri = projectDocument.GetRightScreen(ScreenComponent);
			if (screenUri == null)
			{
				return null;
			}
			return Utilities.UriExtension.GetPathString(projectDocument.MakeRelativeUri(screenUri, ScreenComponent));
		}

		/// <summary>
		/// Mirrors GetConfigurationLeftScreenWidth for the right screen. The file is opened from
		/// the path of the URI that GetRightScreen returns, not from the relative form that
		/// GetConfigurationRightScreen produces.
		/// </summary>
		public static double GetConfigurationRightScreenWidth()
		{
			System.Uri rightScreenUri = projectDocument.GetRightScreen(ScreenComponent);
			if (rightScreenUri == null)
			{
				return 0.0;
			}
			using (ScreenSettings.ScreenDocument screenDocument = ScreenSettings.ScreenDocument.FromFile(Utilities.UriExtension.GetPathString(rightScreenUri), projectDocument))
			{
				return screenDocument.Width;
			}
		}

		/// <summary>
		/// The four app bar getters share one pattern: null when the project has no screen for that
		/// edge, otherwise the path relative to the screen component.
		/// </summary>
		public static string GetConfigurationAppBarTopScreen()
		{
			System.Uri appBarTopScreenUri = projectDocument.GetAppBarTopScreen(ScreenComponent);
			if (appBarTopScreenUri == null)
			{
				return null;
			}
			return Utilities.UriExtension.GetPathString(projectDocument.MakeRelativeUri(appBarTopScreenUri, ScreenComponent));
		}

		public static string GetConfigurationAppBarBottomScreen()
		{
			System.Uri appBarBottomScreenUri = projectDocument.GetAppBarBottomScreen(ScreenComponent);
			if (appBarBottomScreenUri == null)
			{
				return null;
			}
			return Utilities.UriExtension.GetPathString(projectDocument.MakeRelativeUri(appBarBottomScreenUri, ScreenComponent));
		}

		public static string GetConfigurationAppBarLeftScreen()
		{
			System.Uri appBarLeftScreenUri = projectDocument.GetAppBarLeftScreen(ScreenComponent);
			if (appBarLeftScreenUri == null)
			{
				return null;
			}
			return Utilities.UriExtension.GetPathString(projectDocument.MakeRelativeUri(appBarLeftScreenUri, ScreenComponent));
		}

		public static string GetConfigurationAppBarRightScreen()
		{
			System.Uri appBarRightScreenUri = projectDocument.GetAppBarRightScreen(ScreenComponent);
			if (appBarRightScreenUri == null)
			{
				return null;
			}
			return Utilities.UriExtension.GetPathString(projectDocument.MakeRelativeUri(appBarRightScreenUri, ScreenComponent));
		}

		public static string GetResetStatisticsNodeId()
		{
			// The tag name is fetched by index from a string table and resolved under the root
			// tags folder.
			return LanroTixComponent.GetNodeIdEntityReference(projectDocument, UWnwWZYeU0XWY0e2jE.VmcJdQhwpmoA767OiN.Xr5YEfQwnU(3094), UFUAServerInfo.Guids.RootTagsGuid.ToString());
		}

		public static string GetToggleAlarmSoundNodeId()
		{
			// The tag path is built with string.Format from a looked-up format string and two
			// looked-up parts. It is resolved under the system tags folder, not the root tags
			// folder used by GetResetStatisticsNodeId.
			return LanroTixComponent.GetNodeIdEntityReference(projectDocument, string.Format(UWnwWZYeU0XWY0e2jE.VmcJdQhwpmoA767OiN.Xr5YEfQwnU(2980), UWnwWZYeU0XWY0e2jE.VmcJdQhwpmoA767OiN.Xr5YEfQwnU(3128), UWnwWZYeU0XWY0e2jE.VmcJdQhwpmoA767OiN.Xr5YEfQwnU(3144)), UFUAServerInfo.Guids.SystemTagsGuid.ToString());
		}

		public static string GetAlarmsSoundBuzzingNameNodeId()
		{
			// Uses the same format string and first part as GetToggleAlarmSoundNodeId; only the
			// second part differs.
			return LanroTixComponent.GetNodeIdEntityReference(projectDocument, string.Format(UWnwWZYeU0XWY0e2jE.VmcJdQhwpmoA767OiN.Xr5YEfQwnU(2980), UWnwWZYeU0XWY0e2jE.VmcJdQhwpmoA767OiN.Xr5YEfQwnU(3128), UWnwWZYeU0XWY0e2jE.VmcJdQhwpmoA767OiN.Xr5YEfQwnU(3168)), UFUAServerInfo.Guids.SystemTagsGuid.ToString());
		}

		public static bool IsRemoteServer()
		{
			// The default application name is used as the session server name. Remoteness is then
			// decided from the project file name together with that name.
			string sessionServer = LanroTixComponent.GetDefApplicationName(projectDocument);
			return RealTimeConnectionManagerViewModel.IsSessionServerRemote(projectDocument.FileName, sessionServer);
		}

		/// <summary>
		/// user defaults to null and is forwarded unchanged, so how a missing user is treated is
		/// left to the user editor component.
		/// </summary>
		public static int GetConfigurationAutoLogoutSeconds(string user = null)
		{
			return UFUserEditorComponent.GetAutoLogoutSeconds(projectDocument, user);
		}

		public static bool GetConfigurationEnableUserManager()
		{
			return UFUserEditorComponent.GetEnableUserManager(projectDocument);
		}

		public static int GetConfigurationMinRequiredPasswordLength()
		{
			return UFUserEditorComponent.GetMinRequiredPasswordLength(projectDocument);
		}

		/// <summary>
		/// Pair this with GetListStringForCulture to fetch the strings of one culture from the list
		/// returned here.
		/// </summary>
		public static System.Collections.Generic.IEnumerable<string> GetAvailableLanguages()
		{
			return StringEditorComponent.GetListAvailableCultures(projectDocument);
		}

		/// <summary>
		/// This method returns the current project culture
		/// </summary>
		/// <returns>Current project culture</returns>
		public static string GetProjectCulture()
		{
			return projectDocument.GetProjectCulture();
		}

		public static System.Collections.Generic.IDictionary<string, string> GetListStringForCulture(string culture)
		{
			return StringEditorComponent.GetListStringForCulture(projectDocument, culture);
		}

		public static int ValidateUser(string user, string password)
		{
			// The integer from VerifyUser is returned as is; callers must read its meaning from
			// the user editor component.
			return UFUserEditorComponent.VerifyUser(projectDocument, user, password);
		}

		public static string GetUserRole(string user)
		{
			// The explicit cast passes null through, but a result of any other type than string
			// throws InvalidCastException.
			return (string)UFUserEditorComponent.GetUserRole(projectDocument, user);
		}

		public static int GetUserAccessLevel(string user)
		{
			return UFUserEditorComponent.GetUserAccessLevel(projectDocument, user);
		}

		public static int GetUserAccessMask(string user)
		{
			return UFUserEditorComponent.GetUserAccessMask(projectDocument, user);
		}

		public static string GetUserElectronicSignature(string user)
		{
			// Cast the same way as GetUserRole: null passes through, any other non-string value
			// throws.
			return (string)UFUserEditorComponent.GetUserElectronicSignature(projectDocument, user);
		}

		public static bool UpdateUser(string user, string oldpassword, string newpassword)
		{
			// Old and new passwords are forwarded together, and the component's boolean result is
			// returned without further checks.
			return UFUserEditorComponent.UpdateUser(projectDocument, user, oldpassword, newpassword);
		}

		/// <summary>
		/// Each component accessor returns its static backing field directly, with no lazy
		/// creation, so it yields null until that field has been assigned.
		/// </summary>
		public static UFProjectManagerComponent UFProjectManagerComponent
		{
			get
			{
				return _UFProjectManagerComponent;
			}
		}

		public static UFUserEditorManagerComponent UFUserEditorComponent
		{
			get
			{
				return _UFUserEditorComponent;
			}
		}

		public static StringEditorManagerComponent StringEditorComponent
		{
			get
			{
				return _StringEditorComponent;
			}
		}

		public static LanroTixManagerComponent LanroTixComponent
		{
			get
			{
				return _LanroTixComponent;
			}
		}

		public static SchedulerEditorManagerComponent SchedulerComponent
		{
			get
			{
				return _SchedulerComponent;
			}
		}

		public static ScreenManagerComponent ScreenComponent
		{
			get
			{
				return _ScreenComponent;
			}
		}

		public static ReportManager.ComponentService.ReportManagerComponent ReportComponent
		{
			get
			{
				return _ReportComponent;
			}
		}

		/// <summary>
		/// Builds the tile for one screen under the controller and returns it even when
		/// the screen is hidden, so hidden screens yield a tile with only Section set. Visible
		/// screens are added to list and to listTilesFlat, and also to listMapPinsFlat when they
		/// carry geo coordinates.
		/// </summary>
		private static TileInfo RetrieveSubLists(object controller, object screenUri, List<TileInfo> list)
		{
			// Section comes from the controller title before the visibility check, which is why a
			// hidden screen's tile still names its controller.
			TileInfo tileInfo = new TileInfo
			{
				Section = ((IScreenController)controller).GetTitle()
			};
			// From here on every lookup, including IsVisible and all controller getters, uses the
			// URI relative to the screen component.
			screenUri = projectDocument.MakeRelativeUri((System.Uri)screenUri, ScreenComponent);
			if (projectDocument.IsVisible((System.Uri)screenUri))
			{
				// Name starts as the relative path without its extension. Example: Folder/Pump.scr
				// with no label text in it becomes "Folder/Pump", and after the separator
				// replacements below it becomes "Folder Pump".
				tileInfo.Name = Path.ChangeExtension(Utilities.UriExtension.GetPathString((System.Uri)screenUri), null);
				// Both Replace calls remove every occurrence of the formatted label text anywhere
				// in the name, not only a leading one.
				tileInfo.Name = tileInfo.Name.Replace(string.Format(UWnwWZYeU0XWY0e2jE.VmcJdQhwpmoA767OiN.Xr5YEfQwnU(2968), ScreenComponent.TypeLabel), "");
				tileInfo.Name = tileInfo.Name.Replace(string.Format(UWnwWZYeU0XWY0e2jE.VmcJdQhwpmoA767OiN.Xr5YEfQwnU(3196), ScreenComponent.TypeLabel), "");
				tileInfo.Name = tileInfo.Name.Replace('/', ' ');
				tileInfo.Name = tileInfo.Name.Replace('\\', ' ');
				((IScreenController)controller).GetIdentityColor((System.Uri)screenUri);
				tileInfo.Url = Utilities.UriExtension.GetPathString((System.Uri)screenUri);
				// Only three sizes set a flag; any other TileSize value leaves IsExtraSmall,
				// IsLarge and IsExtraLarge all false.
				switch (((IScreenController)controller).TileSize((System.Uri)screenUri))
				{
				case TileSize.XSmall:
					tileInfo.IsExtraSmall = true;
					break;
				case TileSize.Large:
					tileInfo.IsLarge = true;
					break;
				case TileSize.XLarge:
					tileInfo.IsExtraLarge = true;
					break;
				}
				// The image is looked up beside the screen file under the same name with a
				// different extension. ImageUrl is set only when that path resolves to an absolute
				// imageUri and can be made relative to the application base directory; otherwise it
				// stays unset.
				System.Uri imageUri = new System.Uri(Path.ChangeExtension(Utilities.UriExtension.GetPathString((System.Uri)screenUri), UWnwWZYeU0XWY0e2jE.VmcJdQhwpmoA767OiN.Xr5YEfQwnU(3208)), System.UriKind.RelativeOrAbsolute);
				System.Uri resolvedImageUri = projectDocument.MakeAbosoluteUri(imageUri, ScreenComponent);
				if (resolvedImageUri != null && resolvedImageUri.IsAbsoluteUri)
				{
					resolvedImageUri = projectDocument.MakeRelativeUri(resolvedImageUri, System.AppDomain.CurrentDomain.BaseDirectory);
					if (resolvedImageUri != null)
					{
						tileInfo.ImageUrl = resolvedImageUri.ToString();
					}
				}
				tileInfo.Section = ((IScreenController)controller).GetTitle();
				tileInfo.HasGeoCoordinates = ((IScreenController)controller).GetHasGeoCoordinates((System.Uri)screenUri);
				tileInfo.Latitude = ((IScreenController)controller).GetLatitude((System.Uri)screenUri);
				tileInfo.Longitude = ((IScreenController)controller).GetLongitude((System.Uri)screenUri);
				tileInfo.UsersVisibility = ((IScreenController)controller).GetUsersVisibility((System.Uri)screenUri);
				tileInfo.RolesVisibility = ((IScreenController)controller).GetRolesVisibility((System.Uri)screenUri);
				tileInfo.MinZoomLevel = ((IScreenController)controller).GetMapMinZoomLevelVisibility((System.Uri)screenUri);
				tileInfo.MaxZoomLevel = ((IScreenController)controller).GetMapMaxZoomLevelVisibility((System.Uri)screenUri);
				tileInfo.LatTag = ((IScreenController)controller).GetLatitudeTag((System.Uri)screenUri);
				tileInfo.LonTag = ((IScreenController)controller).GetLongitudeTag((System.Uri)screenUri);
				// One TileInfo instance goes into the caller's list, the flat list and, if it has
				// coordinates, the pin list, so later changes to it show up in all of them.
				list.Add(tileInfo);
				listTilesFlat.Add(tileInfo);
				if (tileInfo.HasGeoCoordinates)
				{
					listMapPinsFlat.Add(tileInfo);
				}
			}
			// The tile is returned even when it was added nowhere. IterateScreenLists relies on
			// this to put a child controller's header into the parent list whatever its
			// visibility.
			return tileInfo;
		}

		/// <summary>
		/// Processes the controller's own screens first and then its child controllers, depth
		/// first, for any depth of nesting.
		/// </summary>
		private static void IterateScreenLists(object controller, List<TileInfo> list)
		{
			((IScreenController)controller).GetScreenLists(ScreenComponent).ForEach(delegate(System.Uri screenUri)
			{
				RetrieveSubLists(controller, screenUri, list);
			});
			((IScreenController)controller).GetScreenControllers(ScreenComponent).ForEach(delegate(IScreenController childController)
			{
				// Each child controller gets a fresh list, so its screens are kept apart from the
				// parent's list.
				List<TileInfo> childTiles = new List<TileInfo>();
				// The child's file path is treated as a screen URI, so the child becomes a tile
				// itself. If that path is visible, the same tile also lands in childTiles and the
				// flat lists.
				TileInfo childTile = RetrieveSubLists(childController, childController.GetFilePath(), childTiles);
				// The header tile is added to the parent list even when hidden; in that case only
				// Section is set on it.
				list.Add(childTile);
				// childTiles is not linked from the header tile or from list. The nested screens
				// therefore reach the caller only through listTilesFlat and listMapPinsFlat.
				IterateScreenLists(childController, childTiles);
			});
		}

		/// <summary>
		/// Fills mapTiles from the top-level controllers. A controller's tiles are kept only when
		/// mapTiles already has a key equal to its title; otherwise controllerTiles is built and then
		/// dropped, though the flat tile and pin lists still receive its entries.
		/// </summary>
		private static void IterateScreenControllers()
		{
			projectDocument.GetScreenControllers(ScreenComponent).ForEach(delegate(IScreenController controller)
			{
				List<TileInfo> controllerTiles = new List<TileInfo>();
				// The title is looked up twice, once for ContainsKey and once for the indexer, so
				// both calls must return the same title.
				List<TileInfo> sectionTiles = ((mapTiles.ContainsKey(controller.GetTitle())) ? mapTiles[controller.GetTitle()] as List<TileInfo> : null);
				// The walk runs even when sectionTiles is null, because it also fills the flat
				// tile and pin lists.
				IterateScreenLists(controller, controllerTiles);
				sectionTiles?.AddRange(controllerTiles);
			});
		}

		/// <summary>
		/// Builds a tile like RetrieveSubLists, but groups it in mapTiles under its own name
		/// instead of the controller title. It leaves the flat lists untouched, returns nothing,
		/// and does nothing for hidden screens.
		/// </summary>
		private static void GetMapZoomLevelsForAllTiles(object controller, object screenUri)
		{
			TileInfo tileInfo = new TileInfo();
			screenUri = projectDocument.MakeRelativeUri((System.Uri)screenUri, ScreenComponent);
			if (projectDocument.IsVisible((System.Uri)screenUri))
			{
				tileInfo.Name = Path.ChangeExtension(Utilities.UriExtension.GetPathString((System.Uri)screenUri), null);
				tileInfo.Name = tileInfo.Name.Replace(string.Format(UWnwWZYeU0XWY0e2jE.VmcJdQhwpmoA767OiN.Xr5YEfQwnU(2968), ScreenComponent.TypeLabel), "");
				tileInfo.Name = tileInfo.Name.Replace(string.Format(UWnwWZYeU0XWY0e2jE.VmcJdQhwpmoA767OiN.Xr5YEfQwnU(3196), ScreenComponent.TypeLabel), "");
				tileInfo.Name = tileInfo.Name.Replace('/', ' ');
				tileInfo.Name = tileInfo.Name.Replace('\\', ' ');
				((IScreenController)controller).GetIdentityColor((System.Uri)screenUri);
				tileInfo.Url = Utilities.UriExtension.GetPathString((System.Uri)screenUri);
				switch (((IScreenController)controller).TileSize((System.Uri)screenUri))
				{
				case TileSize.XSmall:
					tileInfo.IsExtraSmall = true;
					break;
				case TileSize.Large:
					tileInfo.IsLarge = true;
					break;
				case TileSize.XLarge:
					tileInfo.IsExtraLarge = true;
					break;
				}
				System.Uri imageUri = new System.Uri(Path.ChangeExtension(Utilities.UriExtension.GetPathString((System.Uri)screenUri), UWnwWZYeU0XWY0e2jE.VmcJdQhwpmoA767OiN.Xr5YEfQwnU(3208)), System.UriKind.RelativeOrAbsolute);
				System.Uri resolvedImageUri = projectDocument.MakeAbosoluteUri(imageUri, ScreenComponent);
				if (resolvedImageUri != null && resolvedImageUri.IsAbsoluteUri)
				{
					resolvedImageUri = projectDocument.MakeRelativeUri(resolvedImageUri, System.AppDomain.CurrentDomain.BaseDirectory);
					if (resolvedImageUri != null)
					{
						tileInfo.ImageUrl = resolvedImageUri.ToString();
					}
				}
				// Section is derived from Name, whose separators are already spaces. So relative
				// paths A/B and A\B both map to the key "A B" and share one list.
				tileInfo.Section = tileInfo.Name;
				tileInfo.Section = tileInfo.Section.Replace('/', '_');
				tileInfo.Section = tileInfo.Section.Replace('\\', '_');
				tileInfo.HasGeoCoordinates = ((IScreenController)controller).GetHasGeoCoordinates((System.Uri)screenUri);
				tileInfo.Latitude = ((IScreenController)controller).GetLatitude((System.Uri)screenUri);
				tileInfo.Longitude = ((IScreenController)controller).GetLongitude((System.Uri)screenUri);
				tileInfo.UsersVisibility = ((IScreenController)controller).GetUsersVisibility((System.Uri)screenUri);
				tileInfo.RolesVisibility = ((IScreenController)controller).GetRolesVisibility((System.Uri)screenUri);
				tileInfo.MinZoomLevel = ((IScreenController)controller).GetMapMinZoomLevelVisibility((System.Uri)screenUri);
				tileInfo.MaxZoomLevel = ((IScreenController)controller).GetMapMaxZoomLevelVisibility((System.Uri)screenUri);
				tileInfo.LatTag = ((IScreenController)controller).GetLatitudeTag((System.Uri)screenUri);
				tileInfo.LonTag = ((IScreenController)controller).GetLongitudeTag((System.Uri)screenUri);
				// A missing key first gets an empty list, so screens with the same Section
				// accumulate in one list instead of replacing each other.
				if (!mapTiles.ContainsKey(tileInfo.Section))
				{
					mapTiles.Add(tileInfo.Section, new List<TileInfo>());
				}
				mapTiles[tileInfo.Section].Add(tileInfo);
			}
		}

		private static void GetMapStateForScreenController(object sender)
		{
			// sender must implement IScreenController; any other object makes this cast throw
			// InvalidCastException.
			IScreenController controller = (IScreenController)sender;
			// Direct screens are handled before any child controller, so mapTiles receives entries
			// in depth-first order.
			controller.GetScreenLists(ScreenComponent).ForEach(delegate(System.Uri screenUri)
			{
				GetMapZoomLevelsForAllTiles(controller, screenUri);
			});
			controller.GetScreenControllers(ScreenComponent).ForEach(delegate(IScreenController childController)
			{
				GetMapStateForScreenController(childController);
			});
		}

		private static IDataLayer GetDataLayerAuditDataItem(object connectionString, int threadSafe)
		{
			// connectionString is cast to string, so any non-string argument throws. threadSafe is
			// passed straight through, and the data layer is typed for audit data items.
			return HistorianHelper.CreateDataLayer<UFUAAuditDataItem>((string)connectionString, threadSafe);
		}

		private static IDataLayer GetDataLayerAuditLogItem(object connectionString, int threadSafe)
		{
			// Same as GetDataLayerAuditDataItem, except the data layer is created for audit log
			// items.
			return HistorianHelper.CreateDataLayer<UFUAAuditLogItem>((string)connectionString, threadSafe);
		}
	}
}
