namespace BACnet.Properties {
    /// <summary>
    ///   Klasa zasobu si&#322;nie typizowanego do wyszukiwania zlokalizowanych ci&#261;g&#243;w itp.
    /// </summary>
    // Ta klasa zosta&#322;a wygenerowana automatycznie za pomoc&#261; klasy StronglyTypedResourceBuilder
    // klasa za pomoc&#261; narz&#281;dzia, takiego jak ResGen lub Visual Studio.
    // Aby doda&#263; lub usun&#261;&#263; cz&#322;onka, nale&#380;y edytowa&#263; plik .ResX, a nast&#281;pnie ponownie uruchomi&#263; narz&#281;dzie ResGen
    // z opcj&#261; /str lub ponownie utworzy&#263; projekt programu VS.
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
        ///   Zwraca buforowan&#261; wystaw&#281; ResourceManager u&#380;ywan&#261; przez t&#281; klas&#281;.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BACnet.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Przes&#322;oni&#281;cie w&#322;a&#347;ciwo&#347;ci CurrentUICulture bie&#380;&#261;cego w&#261;tku dla wszystkich
        ///   przypadk&#243;w przeszukiwania zasobu przy u&#380;yciu tej klasy zasobu si&#322;nie typizowanego.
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
        
        internal static string AOBCLocalHostNameAndPortAlreadyUsed {
            get {
                return ResourceManager.GetString("AOBCLocalHostNameAndPortAlreadyUsed", resourceCulture);
            }
        }
        
        internal static string AreaTypeRequireInput {
            get {
                return ResourceManager.GetString("AreaTypeRequireInput", resourceCulture);
            }
        }
        
        internal static string BACnetPortInUseByAnotherProgram {
            get {
                return ResourceManager.GetString("BACnetPortInUseByAnotherProgram", resourceCulture);
            }
        }
        
        internal static string BBMDLifetimeOutOfRange {
            get {
                return ResourceManager.GetString("BBMDLifetimeOutOfRange", resourceCulture);
            }
        }
        
        internal static string BBMDRegistrationAsForeignerFailed {
            get {
                return ResourceManager.GetString("BBMDRegistrationAsForeignerFailed", resourceCulture);
            }
        }
        
        internal static string CaptionAllowOtherBACnetClients {
            get {
                return ResourceManager.GetString("CaptionAllowOtherBACnetClients", resourceCulture);
            }
        }
        
        internal static string DeviceHostNameNotNull {
            get {
                return ResourceManager.GetString("DeviceHostNameNotNull", resourceCulture);
            }
        }
        
        internal static string DeviceHostNameNotNullWithDeviceInstance {
            get {
                return ResourceManager.GetString("DeviceHostNameNotNullWithDeviceInstance", resourceCulture);
            }
        }
        
        internal static string DeviceInstanceInvalid {
            get {
                return ResourceManager.GetString("DeviceInstanceInvalid", resourceCulture);
            }
        }
        
        internal static string DeviceInstanceOutOfRange {
            get {
                return ResourceManager.GetString("DeviceInstanceOutOfRange", resourceCulture);
            }
        }
        
        internal static string DisableAllowOtherBACnetClientsImpossible {
            get {
                return ResourceManager.GetString("DisableAllowOtherBACnetClientsImpossible", resourceCulture);
            }
        }
        
        internal static string ErrorBACnetTimeOut {
            get {
                return ResourceManager.GetString("ErrorBACnetTimeOut", resourceCulture);
            }
        }
        
        internal static string ErrorCovSubscriptionFailed {
            get {
                return ResourceManager.GetString("ErrorCovSubscriptionFailed", resourceCulture);
            }
        }
        
        internal static string ErrorFormatValueInstansNumber {
            get {
                return ResourceManager.GetString("ErrorFormatValueInstansNumber", resourceCulture);
            }
        }
        
        internal static string ErrorInvalidDataType {
            get {
                return ResourceManager.GetString("ErrorInvalidDataType", resourceCulture);
            }
        }
        
        internal static string ErrorLoadingDriverSettings {
            get {
                return ResourceManager.GetString("ErrorLoadingDriverSettings", resourceCulture);
            }
        }
        
        internal static string ErrorObjectNameInvalid {
            get {
                return ResourceManager.GetString("ErrorObjectNameInvalid", resourceCulture);
            }
        }
        
        internal static string ErrorOutOfRangeArraIndexPriorityArray {
            get {
                return ResourceManager.GetString("ErrorOutOfRangeArraIndexPriorityArray", resourceCulture);
            }
        }
        
        internal static string ErrorOutOfRangeInstansNumber {
            get {
                return ResourceManager.GetString("ErrorOutOfRangeInstansNumber", resourceCulture);
            }
        }
        
        internal static string ErrorProtocolError {
            get {
                return ResourceManager.GetString("ErrorProtocolError", resourceCulture);
            }
        }
        
        internal static string ErrorSendiAm {
            get {
                return ResourceManager.GetString("ErrorSendiAm", resourceCulture);
            }
        }
        
        internal static string ErrorSendiAmOnStartUp {
            get {
                return ResourceManager.GetString("ErrorSendiAmOnStartUp", resourceCulture);
            }
        }
        
        internal static string ErrorTheStringCanNotHaveDataSizeZero {
            get {
                return ResourceManager.GetString("ErrorTheStringCanNotHaveDataSizeZero", resourceCulture);
            }
        }
        
        internal static string ErrorTxWrite {
            get {
                return ResourceManager.GetString("ErrorTxWrite", resourceCulture);
            }
        }
        
        internal static string ErrorUnexpectedInvokeId {
            get {
                return ResourceManager.GetString("ErrorUnexpectedInvokeId", resourceCulture);
            }
        }
        
        internal static string ErrorUnknownProperty {
            get {
                return ResourceManager.GetString("ErrorUnknownProperty", resourceCulture);
            }
        }
        
        internal static string ErrorValueOutOfRange {
            get {
                return ResourceManager.GetString("ErrorValueOutOfRange", resourceCulture);
            }
        }
        
        internal static string ErrorWhoHasFailed {
            get {
                return ResourceManager.GetString("ErrorWhoHasFailed", resourceCulture);
            }
        }
        
        internal static string ErrorWhoHisFailed {
            get {
                return ResourceManager.GetString("ErrorWhoHisFailed", resourceCulture);
            }
        }
        
        internal static string ErrorWhoHisSucess {
            get {
                return ResourceManager.GetString("ErrorWhoHisSucess", resourceCulture);
            }
        }
        
        internal static string ErrorWhoIsFailedForStation {
            get {
                return ResourceManager.GetString("ErrorWhoIsFailedForStation", resourceCulture);
            }
        }
        
        internal static string ErrorWriteAccessDenied {
            get {
                return ResourceManager.GetString("ErrorWriteAccessDenied", resourceCulture);
            }
        }
        
        internal static string InvalidHostDeviceName {
            get {
                return ResourceManager.GetString("InvalidHostDeviceName", resourceCulture);
            }
        }
        
        internal static string InvalidNullObjectName {
            get {
                return ResourceManager.GetString("InvalidNullObjectName", resourceCulture);
            }
        }
        
        internal static string InvalidNumber {
            get {
                return ResourceManager.GetString("InvalidNumber", resourceCulture);
            }
        }
        
        internal static string LocalHostNameNotResolved {
            get {
                return ResourceManager.GetString("LocalHostNameNotResolved", resourceCulture);
            }
        }
        
        internal static string RelinquishConditionalVariableNodeIdInvalid {
            get {
                return ResourceManager.GetString("RelinquishConditionalVariableNodeIdInvalid", resourceCulture);
            }
        }
        
        internal static string SelectExistingDeviceName {
            get {
                return ResourceManager.GetString("SelectExistingDeviceName", resourceCulture);
            }
        }
    }
}
