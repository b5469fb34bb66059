namespace UFRecipeSettings.Properties {

    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("UFRecipeSettings.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string ErrorReadingDocument {
            get {
                return ResourceManager.GetString("ErrorReadingDocument");
            }
        }

        internal static string ErrorValidatingDocument {
            get {
                return ResourceManager.GetString("ErrorValidatingDocument");
            }
        }
    }
}
