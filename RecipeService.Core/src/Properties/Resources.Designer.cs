namespace RecipeService.Core.Properties {
    using System;


    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("RecipeService.Core.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error occurred while Starting RecipeService: {0}.
        /// </summary>
        internal static string CommunciationErrorOnStartingService {
            get {
                return ResourceManager.GetString("CommunciationErrorOnStartingService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0}:{1}.
        /// </summary>
        internal static string Exception {
            get {
                return ResourceManager.GetString("Exception", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to initialize plug-in: {0}.
        /// </summary>
        internal static string FailedToInitializePlugin {
            get {
                return ResourceManager.GetString("FailedToInitializePlugin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Initialized server.
        /// </summary>
        internal static string InitializedServer {
            get {
                return ResourceManager.GetString("InitializedServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Initializing server.
        /// </summary>
        internal static string InitializingServer {
            get {
                return ResourceManager.GetString("InitializingServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to RecipeService.
        /// </summary>
        internal static string LoggerSource {
            get {
                return ResourceManager.GetString("LoggerSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Missing command line..
        /// </summary>
        internal static string MissingCommandLine {
            get {
                return ResourceManager.GetString("MissingCommandLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Project containing recipe {0} is already running..
        /// </summary>
        internal static string ProjectAlreadyRunning {
            get {
                return ResourceManager.GetString("ProjectAlreadyRunning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Web Service Host Warning : Unable to open socket to {0}. Retrying to start Web Service..
        /// </summary>
        internal static string RetryOpenSocketWarningMessage {
            get {
                return ResourceManager.GetString("RetryOpenSocketWarningMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recipe Service.
        /// </summary>
        internal static string Server {
            get {
                return ResourceManager.GetString("Server", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Server starting.
        /// </summary>
        internal static string ServerStarting {
            get {
                return ResourceManager.GetString("ServerStarting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Server stopped.
        /// </summary>
        internal static string ServerStopped {
            get {
                return ResourceManager.GetString("ServerStopped", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Server stopping.
        /// </summary>
        internal static string ServerStopping {
            get {
                return ResourceManager.GetString("ServerStopping", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Service started.
        /// </summary>
        internal static string ServiceStarted {
            get {
                return ResourceManager.GetString("ServiceStarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Service starting.
        /// </summary>
        internal static string ServiceStarting {
            get {
                return ResourceManager.GetString("ServiceStarting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Service stopped.
        /// </summary>
        internal static string ServiceStopped {
            get {
                return ResourceManager.GetString("ServiceStopped", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Service stopping.
        /// </summary>
        internal static string ServiceStopping {
            get {
                return ResourceManager.GetString("ServiceStopping", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Started recipes.
        /// </summary>
        internal static string StartedRecipes {
            get {
                return ResourceManager.GetString("StartedRecipes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Starting recipes..
        /// </summary>
        internal static string StartingRecipes {
            get {
                return ResourceManager.GetString("StartingRecipes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stopped server.
        /// </summary>
        internal static string StoppedServer {
            get {
                return ResourceManager.GetString("StoppedServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stopping server.
        /// </summary>
        internal static string StoppingServer {
            get {
                return ResourceManager.GetString("StoppingServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Web Service Host Error : Unable to use discovery behaviour.
        /// </summary>
        internal static string UnableToUseDiscoveryBehaviour {
            get {
                return ResourceManager.GetString("UnableToUseDiscoveryBehaviour", resourceCulture);
            }
        }
    }
}
