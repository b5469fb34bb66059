namespace PelneLor.Properties
{
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PelneLor.Properties.Resources", typeof(Resources).Assembly);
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
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string ActivateCaption
        {
            get { return ResourceManager.GetString("ActivateCaption", resourceCulture); }
        }

        public static string ActivateLicence
        {
            get { return ResourceManager.GetString("ActivateLicence", resourceCulture); }
        }

        public static string ActivateLicenceDesc
        {
            get { return ResourceManager.GetString("ActivateLicenceDesc", resourceCulture); }
        }

        public static string ActivateNewLicence
        {
            get { return ResourceManager.GetString("ActivateNewLicence", resourceCulture); }
        }

        public static string ActivationError
        {
            get { return ResourceManager.GetString("ActivationError", resourceCulture); }
        }

        public static string ActivationSucceded
        {
            get { return ResourceManager.GetString("ActivationSucceded", resourceCulture); }
        }

        public static string CheckOptions
        {
            get { return ResourceManager.GetString("CheckOptions", resourceCulture); }
        }

        public static string Close
        {
            get { return ResourceManager.GetString("Close", resourceCulture); }
        }

        public static string closeText
        {
            get { return ResourceManager.GetString("closeText", resourceCulture); }
        }

        public static string CompanyName
        {
            get { return ResourceManager.GetString("CompanyName", resourceCulture); }
        }

        public static string DongleAbsent
        {
            get { return ResourceManager.GetString("DongleAbsent", resourceCulture); }
        }

        public static string DongleDisabled
        {
            get { return ResourceManager.GetString("DongleDisabled", resourceCulture); }
        }

        public static string DongleDisableMessage
        {
            get { return ResourceManager.GetString("DongleDisableMessage", resourceCulture); }
        }

        public static string DongleForciblySuspended
        {
            get { return ResourceManager.GetString("DongleForciblySuspended", resourceCulture); }
        }

        public static string DongleForciblySuspendedInfo
        {
            get { return ResourceManager.GetString("DongleForciblySuspendedInfo", resourceCulture); }
        }

        public static string DongleGetRemovedLicences
        {
            get { return ResourceManager.GetString("DongleGetRemovedLicences", resourceCulture); }
        }

        public static string DongleNotDisabled
        {
            get { return ResourceManager.GetString("DongleNotDisabled", resourceCulture); }
        }

        public static string DongleNotRecognized
        {
            get { return ResourceManager.GetString("DongleNotRecognized", resourceCulture); }
        }

        public static string DongleNotSuspended
        {
            get { return ResourceManager.GetString("DongleNotSuspended", resourceCulture); }
        }

        public static string DongleRemoved
        {
            get { return ResourceManager.GetString("DongleRemoved", resourceCulture); }
        }

        public static string DongleRemoveLicence
        {
            get { return ResourceManager.GetString("DongleRemoveLicence", resourceCulture); }
        }

        public static string DongleRemoveLicenceHelp
        {
            get { return ResourceManager.GetString("DongleRemoveLicenceHelp", resourceCulture); }
        }

        public static string DongleSuspended
        {
            get { return ResourceManager.GetString("DongleSuspended", resourceCulture); }
        }

        public static string DongleSuspendedInfo
        {
            get { return ResourceManager.GetString("DongleSuspendedInfo", resourceCulture); }
        }

        public static string DongleSuspendLicence
        {
            get { return ResourceManager.GetString("DongleSuspendLicence", resourceCulture); }
        }

        public static string DongleSuspendLicenceHelp
        {
            get { return ResourceManager.GetString("DongleSuspendLicenceHelp", resourceCulture); }
        }

        public static string DongleSuspendMessage
        {
            get { return ResourceManager.GetString("DongleSuspendMessage", resourceCulture); }
        }

        public static string EvaluationMode
        {
            get { return ResourceManager.GetString("EvaluationMode", resourceCulture); }
        }

        public static string ExipingDate
        {
            get { return ResourceManager.GetString("ExipingDate", resourceCulture); }
        }

        public static string GetLicence
        {
            get { return ResourceManager.GetString("GetLicence", resourceCulture); }
        }

        public static string GetLicenceDesc
        {
            get { return ResourceManager.GetString("GetLicenceDesc", resourceCulture); }
        }

        public static string GetNewLicence
        {
            get { return ResourceManager.GetString("GetNewLicence", resourceCulture); }
        }

        public static string GetSiteCode
        {
            get { return ResourceManager.GetString("GetSiteCode", resourceCulture); }
        }

        public static string KeyTitle
        {
            get { return ResourceManager.GetString("KeyTitle", resourceCulture); }
        }

        public static string licenseFound
        {
            get { return ResourceManager.GetString("licenseFound", resourceCulture); }
        }

        public static string licenseNotFound
        {
            get { return ResourceManager.GetString("licenseNotFound", resourceCulture); }
        }

        public static string LocalDongleAbsent
        {
            get { return ResourceManager.GetString("LocalDongleAbsent", resourceCulture); }
        }

        public static string ModeText
        {
            get { return ResourceManager.GetString("ModeText", resourceCulture); }
        }

        public static string NetLicenseFound
        {
            get { return ResourceManager.GetString("NetLicenseFound", resourceCulture); }
        }

        public static string NetState
        {
            get { return ResourceManager.GetString("NetState", resourceCulture); }
        }

        public static string NoDate
        {
            get { return ResourceManager.GetString("NoDate", resourceCulture); }
        }

        public static string NoteDlg
        {
            get { return ResourceManager.GetString("NoteDlg", resourceCulture); }
        }

        public static string OkContent
        {
            get { return ResourceManager.GetString("OkContent", resourceCulture); }
        }

        public static string OptionsEnabled
        {
            get { return ResourceManager.GetString("OptionsEnabled", resourceCulture); }
        }

        public static string OptionsTitle
        {
            get { return ResourceManager.GetString("OptionsTitle", resourceCulture); }
        }

        public static string RemoteLicenseType
        {
            get { return ResourceManager.GetString("RemoteLicenseType", resourceCulture); }
        }

        public static string RemovedDongleKeys
        {
            get { return ResourceManager.GetString("RemovedDongleKeys", resourceCulture); }
        }

        public static string RemovedDongleKeysEmpty
        {
            get { return ResourceManager.GetString("RemovedDongleKeysEmpty", resourceCulture); }
        }

        public static string SerialNumber
        {
            get { return ResourceManager.GetString("SerialNumber", resourceCulture); }
        }

        public static string SiteCode
        {
            get { return ResourceManager.GetString("SiteCode", resourceCulture); }
        }

        public static string SpecialDrivers
        {
            get { return ResourceManager.GetString("SpecialDrivers", resourceCulture); }
        }

        public static string SuspendKo
        {
            get { return ResourceManager.GetString("SuspendKo", resourceCulture); }
        }

        public static string SuspendMessage
        {
            get { return ResourceManager.GetString("SuspendMessage", resourceCulture); }
        }

        public static string SuspendOk
        {
            get { return ResourceManager.GetString("SuspendOk", resourceCulture); }
        }

        public static string SuspendTitle
        {
            get { return ResourceManager.GetString("SuspendTitle", resourceCulture); }
        }

        public static string WaitText
        {
            get { return ResourceManager.GetString("WaitText", resourceCulture); }
        }

        public static string WebUrl
        {
            get { return ResourceManager.GetString("WebUrl", resourceCulture); }
        }
    }
}
