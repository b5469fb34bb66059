namespace DriverCodeBase.Properties {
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
                    resourceMan = new global::System.Resources.ResourceManager("DriverCodeBase.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        public static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }
        
        /// <summary>Looks up a localized string similar to Driver error {0} {1}.</summary>
        public static string DriverErrorText {
            get { return ResourceManager.GetString("DriverErrorText", resourceCulture); }
        }
        
        /// <summary>Looks up a localized string similar to Tag {0} names no station of the driver: {1}.</summary>
        public static string ErrorTagWithoutStation {
            get { return ResourceManager.GetString("ErrorTagWithoutStation", resourceCulture); }
        }
        
        /// <summary>Looks up a localized string similar to Channel settings are not of the expected type..</summary>
        public static string ExceptionWrongChannelType {
            get { return ResourceManager.GetString("ExceptionWrongChannelType", resourceCulture); }
        }
        
        /// <summary>Looks up a localized string similar to Station settings are not of the expected type..</summary>
        public static string ExceptionWrongStationType {
            get { return ResourceManager.GetString("ExceptionWrongStationType", resourceCulture); }
        }
        
        /// <summary>Looks up a localized string similar to Tag is not of the expected type..</summary>
        public static string ExceptionWrongTagType {
            get { return ResourceManager.GetString("ExceptionWrongTagType", resourceCulture); }
        }
        
        /// <summary>Looks up a localized string similar to Missing driver license option(s).</summary>
        public static string LicenseMissingExceptionDrivers {
            get { return ResourceManager.GetString("LicenseMissingExceptionDrivers", resourceCulture); }
        }
        
        /// <summary>Looks up a localized string similar to Input.</summary>
        public static string LinkType_Input {
            get { return ResourceManager.GetString("LinkType_Input", resourceCulture); }
        }
    }
}
