namespace WebNExTHMI.Properties {
    /// <summary>
    /// The texts of the web HMI (Resources.resx): the errors its hub and report calls give back.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null))
                    resourceMan = new global::System.Resources.ResourceManager("WebNExTHMI.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static string CannotFindVariableToSetValue => ResourceManager.GetString("CannotFindVariableToSetValue");

        internal static string VariableToSetValueNotConnected => ResourceManager.GetString("VariableToSetValueNotConnected");

        internal static string ResetStatisticServerMethodNotAvailable => ResourceManager.GetString("ResetStatisticServerMethodNotAvailable");

        internal static string ModuleNotExists => ResourceManager.GetString("ModuleNotExists");

        internal static string NoReportLicense => ResourceManager.GetString("NoReportLicense");

        internal static string NoStatisticsLicense => ResourceManager.GetString("NoStatisticsLicense");

        internal static string NoReportFileType => ResourceManager.GetString("NoReportFileType");

        internal static string MissingParameterExecutingReportCommand => ResourceManager.GetString("MissingParameterExecutingReportCommand");

        internal static string NoUnsupportedCommandType => ResourceManager.GetString("NoUnsupportedCommandType");

        internal static string InvalidEmailSettings => ResourceManager.GetString("InvalidEmailSettings");

        internal static string FromAlias => ResourceManager.GetString("FromAlias");
    }
}
