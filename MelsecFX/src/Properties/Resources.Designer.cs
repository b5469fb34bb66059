namespace MelsecFX.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("MelsecFX.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        public static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string ErrorEtx {
            get { return ResourceManager.GetString("ErrorEtx", resourceCulture); }
        }

        public static string ErrorFcs {
            get { return ResourceManager.GetString("ErrorFcs", resourceCulture); }
        }

        public static string ErrorIncompleteFrame {
            get { return ResourceManager.GetString("ErrorIncompleteFrame", resourceCulture); }
        }

        public static string ErrorLoadingDriverSettings {
            get { return ResourceManager.GetString("ErrorLoadingDriverSettings", resourceCulture); }
        }

        public static string ErrorNakReplyToInputRequest {
            get { return ResourceManager.GetString("ErrorNakReplyToInputRequest", resourceCulture); }
        }

        public static string ErrorNakReplyToOutputCommand {
            get { return ResourceManager.GetString("ErrorNakReplyToOutputCommand", resourceCulture); }
        }

        public static string ErrorStx {
            get { return ResourceManager.GetString("ErrorStx", resourceCulture); }
        }

        public static string SettingsObjectInvalidType {
            get { return ResourceManager.GetString("SettingsObjectInvalidType", resourceCulture); }
        }

        public static string TagObjectInvalidType {
            get { return ResourceManager.GetString("TagObjectInvalidType", resourceCulture); }
        }
    }
}
