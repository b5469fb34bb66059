namespace UFProjectManager.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.7.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        private static Settings defaultInstance;
        public static Settings Default { get { return defaultInstance; } }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(".UFProject")]
        public string DefaultFileExt { get { return ((string)(this[ResourceHelper.SettingKeyTable.GetString(14088)]));
        } }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("UFProject")]
        public string TypeLabel { get { return ((string)(this[ResourceHelper.SettingKeyTable.GetString(14120)]));
        } }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Project")]
        public string DefaultProjectName { get { return ((string)(this[ResourceHelper.SettingKeyTable.GetString(14142)]));
        } }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Images")]
        public string ImageFolder { get { return ((string)(this[ResourceHelper.SettingKeyTable.GetString(14182)]));
        } }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Documents")]
        public string DocumentFolder { get { return ((string)(this[ResourceHelper.SettingKeyTable.GetString(14208)]));
        } }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Log\\SysLog.xml")]
        public string LogPath { get { return ((string)(this[ResourceHelper.SettingKeyTable.GetString(14240)]));
        } }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("RuntimeData")]
        public string RuntimeDataFolder { get { return ((string)(this[ResourceHelper.SettingKeyTable.GetString(14258)]));
        } }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Log\\SysLog.log")]
        public string NetCoreLogPath { get { return ((string)(this[ResourceHelper.SettingKeyTable.GetString(14296)]));
        } }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public int ConnectItemsAtStartupPacketSize { get { return ((int)(this[ResourceHelper.SettingKeyTable.GetString(14328)]));
        } }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("500")]
        public int ConnectItemsAtStartupSleepTime { get { return ((int)(this[ResourceHelper.SettingKeyTable.GetString(14394)]));
        } }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AutoLoadEditor { get { return ((string)(this[ResourceHelper.SettingKeyTable.GetString(14458)]));
        } }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public double StoppingRuntimeTimeout { get { return ((double)(this[ResourceHelper.SettingKeyTable.GetString(14490)]));
        } }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("FentalioNextRT.exe")]
        public string RuntimeProcessName { get { return ((string)(this[ResourceHelper.SettingKeyTable.GetString(14538)]));
        } }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("layout")]
        public string LayoutFileExtension { get { return ((string)(this[ResourceHelper.SettingKeyTable.GetString(14578)]));
        } }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DeployProfiles.xml")]
        public string DeployProfilesFileName { get { return ((string)(this[ResourceHelper.SettingKeyTable.GetString(14620)]));
        } }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("WebHMIServer")]
        public string ServerWebHMIRootFolder {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(14668)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("WebHMIServer")]
        public string ClientWebHMIRootFolder {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(14716)]));
            }
        }
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("IODataServer")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string ServerIODataServerRootFolder {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(14764)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("IODataServer")]
        public string ClientIODataServerRootFolder {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(14824)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Projects")]
        public string ServerProjectsRootFolder {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(14884)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("WebNExTHMI.dll")]
        public string CheckedAssemblyName_WebHMI {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(14936)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("PlatformNextIOServer.Core.dll")]
        public string CheckedAssemblyName_IODataServer {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(14992)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1024000")]
        public int WebHMIMaxUploadChunkSize {
            get {
                return ((int)(this[ResourceHelper.SettingKeyTable.GetString(15060)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("PlatformNextIOServer.exe")]
        public string IODataServerProcessName {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(15112)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("InMemoryDataStore")]
        public string XpoMemoryProvider {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(15162)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("UFUAServer/Server.UFUAServer")]
        public string UFUAServerFilePath {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(15200)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Strings/Strings.Strings")]
        public string StringServerFilePath {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(15240)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("UFUser/User.UFUser")]
        public string UsersServerFilePath {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(15284)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("WebBrowser")]
        public string WebBrowserProcessName {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(15326)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("sensible-browser")]
        public string LinuxWebHMIBrowserCommand {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(15372)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:5000;https://localhost:5001")]
        public string WebHMIServerUrls {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(15426)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("InstallServerService.exe")]
        public string ServiceManagerExecutable {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(15462)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("PlatformNextIOServer")]
        public string ServerServiceNamePrefix {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(15514)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("wwwroot")]
        public string ClientWebHMIwwwFolder {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(15564)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("LogicService.Core.dll")]
        public string CheckedAssemblyName_LogicsServer {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(15610)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("LogicService")]
        public string LogicsServiceNamePrefix {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(15678)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("RecipeService.Core.dll")]
        public string CheckedAssemblyName_RecipesServer {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(15728)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("RecipeService")]
        public string RecipesServiceNamePrefix {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(15798)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SchedulerServer.Core.dll")]
        public string CheckedAssemblyName_SchedulerServer {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(15850)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SchedulerServer")]
        public string SchedulerServiceNamePrefix {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(15924)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SchedulerServer/SchedulerServer.MSServer")]
        public string MSServerFilePath {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(15980)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Software\\Zalsabex")]
        public string ConNextSubKey {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(16016)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ConNext")]
        public string ConNextKeyName {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(16046)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("msz_controls.xaml")]
        public string RemoteLicenseFileName {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(16078)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("wwwroot\\images")]
        public string ServerWebHMIImagesFolder {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(16124)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Fentalio.NExT")]
        public string MovNextKeyName {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(16176)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Software\\Zalsabex")]
        public string MovNextSubKey {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(16208)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Version")]
        public string VersionKeyName {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(16238)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("WebNExTHMI.exe")]
        public string WinExecutableName_WebHMI {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(16270)]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("UFWebClientService_LocalCertificate")]
        public string WebClientServiceCertificateFriendlyName {
            get {
                return ((string)(this[ResourceHelper.SettingKeyTable.GetString(16322)]));
            }
        }

        static Settings() {
            ResourceHelper.SettingKeyTable.Initialize();
            defaultInstance = ((Settings)(global::System.Configuration.SettingsBase.Synchronized(new Settings())));
        }
    }
}
