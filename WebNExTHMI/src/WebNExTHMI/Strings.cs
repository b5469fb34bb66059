namespace WebNExTHMI
{
    /// <summary>The fixed texts of the web HMI: settings keys, formats and recipe table names.</summary>
    public static class Strings
    {
        // AppSettings.json keys and the URL the program listens on
        public const string IPAddress = "IPAddress";
        public const string Port = "Port";
        public const string UrlsSection = "urls";
        /// <summary>The value of IPAddress or Port that leaves the URL to IIS Express's launch settings.</summary>
        public const string IISExpressUrl = "IISExpress";
        public const string StartsWithHTTPUrlFormat = "http://{0}";
        public const string UrlFormat = "{0}:{1}";
        public const string DefaultHost = "localhost";
        public const string DefaultPort = "5000";

        // recipes: the data set of a recipe file (see UFRecipeSettings.Helpers.DataSetHelper)
        public const string IdSubRecipeNameBarcodeKeyFormat = UFRecipeSettings.Helpers.DataSetHelper.PrimaryKeyNameFormat;
        public const string GroupTableNameFormat = UFRecipeSettings.Helpers.DataSetHelper.GroupTableNameFormat;
        public const string DataSetOIDEqualToIndexFilter = "{0} = '{1}'";
        public const string DescriptionRecipeAttrName = "description";
        public const string NameRecipeAttrName = "name";
        public const string DecimalFormatPrefix = "0.";
        public const string DecimalFormatDigit = "0";
        public const string ValueWithUnitFormat = "{0} {1}";
        public const string RecipeFileNotFoundMessage = "Recipe file not found: {0}";
        public const string RecipeGuidMismatchFormat = "The recipe read from the device does not match the selected recipe.";
        public const string RecipeAccessModeNotWritable = "The recipe could not be written to the device.";
    }
}
