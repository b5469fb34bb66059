namespace GESRTP2.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("GESRTP2.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>Looks up a localized string similar to Error loading the driver settings: {0}</summary>
        internal static string ErrorLoadingDriverSettings {
            get { return ResourceManager.GetString("ErrorLoadingDriverSettings", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to The request could not be sent to the PLC.</summary>
        internal static string ErrorTxWrite {
            get { return ResourceManager.GetString("ErrorTxWrite", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to The reply could not be received from the PLC.</summary>
        internal static string ErrorRxRead {
            get { return ResourceManager.GetString("ErrorRxRead", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to The PLC did not answer the connect request with a connect response.</summary>
        internal static string ErrorUnexpectedConnectionReply {
            get { return ResourceManager.GetString("ErrorUnexpectedConnectionReply", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to The PLC replied with an unexpected PDU type.</summary>
        internal static string ErrorUnexpectedPduType {
            get { return ResourceManager.GetString("ErrorUnexpectedPduType", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to The PLC replied with an unexpected invoke id.</summary>
        internal static string ErrorUnexpectedInvokeId {
            get { return ResourceManager.GetString("ErrorUnexpectedInvokeId", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to The PLC did not accept the session request.</summary>
        internal static string ErrorUnexpectedSessionReply {
            get { return ResourceManager.GetString("ErrorUnexpectedSessionReply", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to The PLC did not reply.</summary>
        internal static string ErrorNoRep {
            get { return ResourceManager.GetString("ErrorNoRep", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to The PLC replied with an unexpected mailbox sequence number.</summary>
        internal static string ErrorUnexpectedMailSeq {
            get { return ResourceManager.GetString("ErrorUnexpectedMailSeq", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to The PLC&#x27;s reply is shorter than announced.</summary>
        internal static string ErrorReceiveFewData {
            get { return ResourceManager.GetString("ErrorReceiveFewData", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to The PLC refused the request (NACK).</summary>
        internal static string ErrorReceiveNack {
            get { return ResourceManager.GetString("ErrorReceiveNack", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to The PLC answered a read with an unexpected reply.</summary>
        internal static string ErrorUnexpectedReadReply {
            get { return ResourceManager.GetString("ErrorUnexpectedReadReply", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to The PLC answered a write with an unexpected reply.</summary>
        internal static string ErrorUnexpectedWriteReply {
            get { return ResourceManager.GetString("ErrorUnexpectedWriteReply", resourceCulture); }
        }

        /// <summary>Looks up a localized string similar to The PLC reported unexpected capabilities.</summary>
        internal static string ErrorUnexpectedCapabilities {
            get { return ResourceManager.GetString("ErrorUnexpectedCapabilities", resourceCulture); }
        }
    }
}
