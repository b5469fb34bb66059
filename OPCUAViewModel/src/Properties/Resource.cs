/*
 * Supplies localized text to the rest of the view model through static read-only properties, each
 * of which asks one shared ResourceManager for a string. The manager is built on first use from
 * the embedded resource set named "OPCUAViewModel.Properties.Resource" in this class's assembly,
 * and every property then reuses it. Each property calls StringLookup.DiagnosticsLog.Decode with
 * its own number and passes the result to ResourceManager.GetString as the resource name, together
 * with the culture held in the static Culture property. Nothing is cached per property, so every
 * read repeats the lookup and reflects the culture in effect at that moment.
 */
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace OPCUAViewModel.Properties {
    /// <summary>
    /// With Just My Code enabled, DebuggerNonUserCode makes the debugger step over these members
    /// instead of into them. The GeneratedCode attribute marks the class as tool-produced, so
    /// analyzers that honor it skip their warnings here.
    /// </summary>
    [DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    public class Resource {
        /// <summary>
        /// The constructor does nothing and the class holds no instance state. Every member is
        /// static, so an instance gives access to nothing that the type name alone does not.
        /// </summary>
        public Resource() {
        }

        /// <summary>
        /// Backing field for the lazily created manager. It stays null until the first read of
        /// ResourceManager and is never reset afterwards, so all properties share one manager for
        /// the rest of the process.
        /// </summary>
        private static System.Resources.ResourceManager resourceMan;
        /// <summary>
        /// EditorBrowsable(Advanced) only hides the member from code completion in editors that
        /// honor the setting; the member is still public and callable from any code.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager
        {
            // Builds the manager on the first call and returns the stored one on every later call.
            // There is no lock, so two threads that read it while the field is still null may each
            // build a manager; the later assignment is the one that stays.
            get {
                // ReferenceEquals compares by reference, so no overloaded equality operator can
                // change the outcome of the null test.
                if (ReferenceEquals(resourceMan, null)) {
                    // The base name must match the name of the embedded .resources data. If no
                    // resource set can be found for the requested culture or its neutral fallback,
                    // GetString throws MissingManifestResourceException. GetTypeInfo().Assembly,
                    // from System.Reflection, selects the assembly that defines Resource, not the
                    // one that calls it.
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager(
                        "OPCUAViewModel.Properties.Resource", typeof(Resource).GetTypeInfo().Assembly);
                    // The field is assigned only after the constructor returns. If construction
                    // throws, the field stays null and the next read of ResourceManager tries
                    // again.
                    resourceMan = temp;
                }

                // Returns the cached instance. No setter exists, so callers cannot swap in a
                // different manager.
                return resourceMan;
            }
        }

        /// <summary>
        /// Culture override shared by every property. It starts as null, and a null culture makes
        /// GetString use the current thread's CurrentUICulture. Because the field is static rather
        /// than per thread, setting it changes the language for lookups on all threads at once.
        /// </summary>
        private static System.Globalization.CultureInfo resourceCulture;
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo Culture
        {
            get {
                // Returns the stored override as is; null means no override is set.
                return resourceCulture;
            }
            set {
                // Stores any value, including null, without checking it. Assigning null returns
                // lookups to the current UI culture. For example, after Culture = new
                // CultureInfo("fr-CA"), GetString searches the fr-CA resources, then fr, then the
                // neutral resources, and returns null if none of them holds the name.
                resourceCulture = value;
            }
        }

        /// <summary>
        /// Each of these expression-bodied properties is evaluated on every read. The read fetches
        /// ResourceManager, creating it if needed, then calls Decode with the number and passes the
        /// returned string as the resource name. The property name plays no part in the lookup:
        /// renaming the property affects only its callers, while changing the number changes which
        /// entry is read. A name that is missing from every resource set in the fallback chain
        /// yields null, not an exception.
        /// </summary>
        public static string ApplicationDescription_ApplicationName_Invalid  => ResourceManager.GetString( StringLookup.DiagnosticsLog.Decode(9522), resourceCulture);
        public static string ApplyButtonHeader  => ResourceManager.GetString( StringLookup.DiagnosticsLog.Decode(9618), resourceCulture);
        public static string AppName_Invalid  => ResourceManager.GetString( StringLookup.DiagnosticsLog.Decode(9656), resourceCulture);
        /// <summary>
        /// The properties do not depend on one another or on their order of declaration. Only each
        /// property's number decides what Decode returns, so entries can be moved or re-sorted
        /// without changing any result.
        /// </summary>
        public static string AuditingDataEnabled => ResourceManager.GetString( StringLookup.DiagnosticsLog.Decode(7400), resourceCulture);
        public static string BadHistoryOperationUnsupported => ResourceManager.GetString( StringLookup.DiagnosticsLog.Decode(9690), resourceCulture);
        public static string BadUnexpectedError => ResourceManager.GetString( StringLookup.DiagnosticsLog.Decode(9754), resourceCulture);
        public static string BranchActive => ResourceManager.GetString( StringLookup.DiagnosticsLog.Decode(9794), resourceCulture);
        public static string BranchDisabled => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(9822), resourceCulture);
        public static string BrowseForAnyTypeTitle => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(9854), resourceCulture);
        public static string BrowseForDataTypeTitle => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(9900), resourceCulture);
        /// <summary>
        /// Worked trace of the first read of Chart with Culture left null: the ResourceManager
        /// getter finds the field null and builds the manager, then Decode(9948) supplies the name
        /// and GetString looks it up under CurrentUICulture. A second read of Chart reuses the
        /// manager but calls Decode and GetString again.
        /// </summary>
        public static string Chart => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(9948), resourceCulture);
        /// <summary>
        /// Reading a property twice repeats the whole lookup, so a change to Culture between two
        /// reads of ConditionStateView_Acknowledge can return text in two different languages.
        /// </summary>
        public static string ConditionStateView_Acknowledge => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(9962), resourceCulture);
        public static string ConditionStateView_AddComment => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(10026), resourceCulture);
        public static string ConditionStateView_Confirm => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(10088), resourceCulture);
        public static string ConditionStateView_Disable => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(10144), resourceCulture);
        public static string ConditionStateView_Enable => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(10200), resourceCulture);
        public static string ConditionStateView_Shelve => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(10254), resourceCulture);
        public static string ConditionStateView_Unshelve => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(10308), resourceCulture);
        /// <summary>
        /// Properties whose names end in _Invalid only return text and perform no check of their
        /// own. Their result may be null if the resource data lacks the entry.
        /// </summary>
        public static string ConfiguredEndpoint_EndpointUrl_Invalid  => ResourceManager.GetString( StringLookup.DiagnosticsLog.Decode(10366), resourceCulture);
        public static string Data => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(10446), resourceCulture);
        public static string DefaultSessionName => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(10458), resourceCulture);
        /// <summary>
        /// Some lines have a space after the opening parenthesis or before =&gt;; the spacing does
        /// not affect the call in any way.
        /// </summary>
        public static string DiscardOldest => ResourceManager.GetString( StringLookup.DiagnosticsLog.Decode(7114), resourceCulture);
        public static string EndpointConfiguration_MaxMessageSize_Invalid  => ResourceManager.GetString( StringLookup.DiagnosticsLog.Decode(10498), resourceCulture);
        public static string EndpointDescription_InvalidUri  => ResourceManager.GetString( StringLookup.DiagnosticsLog.Decode(10590), resourceCulture);
        public static string EndpointDescriptionView_EcodingSupport => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(10654), resourceCulture);
        public static string EndpointDescriptionView_EndpointUrl => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(10734), resourceCulture);
        public static string EndpointDescriptionView_MessageSecurityMode => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(10808), resourceCulture);
        public static string EndpointDescriptionView_UseSecurity => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(10898), resourceCulture);
        public static string EndpointDisplaytitle => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(9456), resourceCulture);
        public static string EndpointUrl_Invalid  => ResourceManager.GetString( StringLookup.DiagnosticsLog.Decode(10972), resourceCulture);
        /// <summary>
        /// FastSubscriptionName, NormalSubscriptionName, RedundancySubscriptionName,
        /// ShutdownSubscriptionName, SlowSubscriptionName and DefaultSessionName are looked up in
        /// the same way as display text. Their values therefore depend on the culture in effect at
        /// each read.
        /// </summary>
        public static string FastSubscriptionName => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(11014), resourceCulture);
        public static string Filter => ResourceManager.GetString( StringLookup.DiagnosticsLog.Decode(7248), resourceCulture);
        public static string HistoryLog => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(11058), resourceCulture);
        public static string LicenseClientExceeded => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(11082), resourceCulture);
        public static string LicenseManager => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(11128), resourceCulture);

        /// <summary>
        /// localhost and localhostip come from the resource set like every other entry. A
        /// culture-specific resource file that defines either name would override the neutral value
        /// for that culture.
        /// </summary>
        public static string localhost => ResourceManager.GetString( StringLookup.DiagnosticsLog.Decode(254), resourceCulture);
        public static string localhostip => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(11160), resourceCulture);
        public static string MissingApplicationCertificate => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(11186), resourceCulture);
        /// <summary>
        /// GetString returns the stored text as is and applies no formatting. Any composite
        /// formatting of the result is up to the caller.
        /// </summary>
        public static string MonitoredItemStatusView_Id => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(11248), resourceCulture);
        public static string MonitoredItemStatusView_LastMessage => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(11304), resourceCulture);
        public static string MonitoredItemStatusView_MonitoredItem => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(11378), resourceCulture);
        public static string MonitoredItemStatusView_Quality => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(11456), resourceCulture);
        public static string MonitoredItemStatusView_RelativePath => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(11522), resourceCulture);
        public static string MonitoredItemStatusView_Session => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(11598), resourceCulture);
        public static string MonitoredItemStatusView_Timestamp => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(11664), resourceCulture);
        public static string MonitoredItemStatusView_Value => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(11734), resourceCulture);
        public static string MonitoredItemView_CacheQueueSize => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(11796), resourceCulture);
        public static string MonitoredItemView_DeadbandFilterType => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(11864), resourceCulture);
        public static string MonitoredItemView_DeadbandValue => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(11940), resourceCulture);
        public static string MonitoredItemView_MonitoredItem => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(12006), resourceCulture);
        public static string MonitoredItemView_MonitoringMode => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(12072), resourceCulture);
        public static string MonitoredItemView_Quality => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(12140), resourceCulture);
        public static string MonitoredItemView_QueueSize => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(12194), resourceCulture);
        public static string MonitoredItemView_RelativePath => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(12252), resourceCulture);
        public static string MonitoredItemView_SamplingInterval => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(12316), resourceCulture);
        public static string MonitoredItemView_Value => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(12388), resourceCulture);
        /// <summary>
        /// Each read that finds no resource set throws rather than returning null. The error
        /// surfaces at the property access, not when the manager is created, because the
        /// ResourceManager constructor does not load any resources.
        /// </summary>
        public static string MonitoredTemporaryItemWriteError => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(12438), resourceCulture);
        public static string NodeNotFoundOnServer => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(12506), resourceCulture);
        public static string NormalSubscriptionName => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(12550), resourceCulture);
        public static string NotAvailable => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(12598), resourceCulture);
        public static string NotSetYet => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(12626), resourceCulture);
        public static string NullEditorMessage => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(12648), resourceCulture);
        /// <summary>
        /// The culture passed to GetString is read from resourceCulture at the moment of each call,
        /// not captured when the manager was built. Changing Culture therefore affects the next
        /// read of any property without rebuilding anything.
        /// </summary>
        public static string OPCUAAddingHostName => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(12686), resourceCulture);
        public static string OPCUABrowser => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(12728), resourceCulture);
        public static string OPCUABrowsingError => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(12756), resourceCulture);
        public static string OPCUABrowsingReadingAttributes => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(12796), resourceCulture);
        public static string OPCUABrowsingReadingAttributesError => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(12860), resourceCulture);
        public static string OPCUABrowsingReadingProperties => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(12934), resourceCulture);
        public static string OPCUABrowsingReadingPropertiesError => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(12998), resourceCulture);
        public static string OPCUABrowsingReadingReferences => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(13072), resourceCulture);
        public static string OPCUADiscoveringEndpoint => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(13136), resourceCulture);
        public static string OPCUADiscoveringEndpointNotFound => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(13188), resourceCulture);
        public static string OPCUADiscoveringEndpointRestarted => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(13256), resourceCulture);
        public static string OPCUADiscoveringHostName => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(13326), resourceCulture);
        public static string OPCUADiscoveringNoServerFound => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(13378), resourceCulture);
        public static string OPCUADiscoveringServerUrl => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(13440), resourceCulture);
        public static string OPCUADiscovery => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(13494), resourceCulture);
        public static string OPCUADiscoveryRefreshAll => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(13526), resourceCulture);
        /// <summary>
        /// The six OPCUAEntityReferenceEditor_ properties follow the same pattern. Each one has its
        /// own Decode argument and its own resource entry.
        /// </summary>
        public static string OPCUAEntityReferenceEditor_AddNew  => ResourceManager.GetString( StringLookup.DiagnosticsLog.Decode(13578), resourceCulture);
        public static string OPCUAEntityReferenceEditor_Delete  => ResourceManager.GetString( StringLookup.DiagnosticsLog.Decode(13648), resourceCulture);
        public static string OPCUAEntityReferenceEditor_Down  => ResourceManager.GetString( StringLookup.DiagnosticsLog.Decode(13718), resourceCulture);
        public static string OPCUAEntityReferenceEditor_Edit  => ResourceManager.GetString( StringLookup.DiagnosticsLog.Decode(13784), resourceCulture);
        public static string OPCUAEntityReferenceEditor_RemoveAll  => ResourceManager.GetString( StringLookup.DiagnosticsLog.Decode(13850), resourceCulture);
        public static string OPCUAEntityReferenceEditor_Up  => ResourceManager.GetString( StringLookup.DiagnosticsLog.Decode(13926), resourceCulture);
        public static string OPCUAMonitoredItemFlushingData => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(13988), resourceCulture);
        public static string OPCUAMonitoredItemOpeningDataConnection => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(14052), resourceCulture);
        public static string OPCUAMonitoredItemWriteError => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(14134), resourceCulture);
        public static string OPCUAMonitoredItemWriteFailure => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(14194), resourceCulture);
        public static string OPCUAMonitoredItemWriteSuccessful => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(14258), resourceCulture);
        public static string OPCUARemovingHostName => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(14328), resourceCulture);
        public static string OPCUAServerDiscovered => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(14374), resourceCulture);
        /// <summary>
        /// Several threads can read these properties at the same time. All of them share the single
        /// manager and the single static culture value.
        /// </summary>
        public static string OPCUASessionClosing => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(14420), resourceCulture);
        public static string OPCUASessionConnecting => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(14462), resourceCulture);
        public static string OPCUASessionCreated => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(14510), resourceCulture);
        public static string OPCUASessionFailed => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(14552), resourceCulture);
        public static string OPCUASessionFetchingReferencesTypeTree => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(14592), resourceCulture);
        public static string OPCUASessionKeepAlive => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(14672), resourceCulture);
        public static string OPCUASessionKeepAliveBad => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(14718), resourceCulture);
        public static string OPCUASessionNotification => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(14770), resourceCulture);
        public static string OPCUASessionPathDoesNotExist => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(14822), resourceCulture);
        public static string OPCUASessionPathNotValid => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(14882), resourceCulture);
        public static string OPCUASessionPathOtherServer => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(14934), resourceCulture);
        public static string OPCUASessionPublishError => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(14992), resourceCulture);
        public static string OPCUASessionReconnectedFailed => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(15044), resourceCulture);
        public static string OPCUASessionSubscriptionChanged => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(15106), resourceCulture);
        public static string OPCUASubscriptionFailed => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(15172), resourceCulture);
        public static string OPCUASubscriptionPublishStatusChanged => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(15222), resourceCulture);
        public static string OPCUASubscriptionStateChanged => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(15300), resourceCulture);
        /// <summary>
        /// Names such as OPCUATraslateBrowsePathFailed are used exactly as spelled, so callers must
        /// reference them with that spelling. The resource entry is still found through the number
        /// alone.
        /// </summary>
        public static string OPCUATraslateBrowsePathFailed => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(15362), resourceCulture);
        public static string PublishEnabled => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(15424), resourceCulture);
        public static string RealTimeData => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(15456), resourceCulture);
        public static string RedundancySubscriptionName => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(15484), resourceCulture);
        /// <summary>
        /// The ReferenceDescriptionView_ properties, like every other property here, expose only a
        /// getter. Callers cannot change the text through this class; they can only choose the
        /// culture through Culture.
        /// </summary>
        public static string ReferenceDescriptionView_Alias => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(15540), resourceCulture);
        public static string ReferenceDescriptionView_BrowseName => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(15604), resourceCulture);
        public static string ReferenceDescriptionView_CompletePath => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(15678), resourceCulture);
        public static string ReferenceDescriptionView_NodeClass => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(15756), resourceCulture);
        public static string ReferenceDescriptionView_NodeId => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(15828), resourceCulture);
        public static string ReferenceDescriptionView_ParentTypeDef => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(15894), resourceCulture);
        public static string ReferenceDescriptionView_RelativePath => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(15974), resourceCulture);
        public static string ReferenceDescriptionView_Type => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(16052), resourceCulture);
        public static string RelativePath_Invalid  => ResourceManager.GetString( StringLookup.DiagnosticsLog.Decode(16114), resourceCulture);
        public static string SearchingFor => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(16158), resourceCulture);
        /// <summary>
        /// SessionView_ entries show the same lazy behavior as the rest of the class. Whichever
        /// property is read first triggers creation of the manager, and later reads reuse it.
        /// </summary>
        public static string SessionView_DefunctRequest => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(16186), resourceCulture);
        public static string SessionView_GoodPublishRequest => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(16242), resourceCulture);
        public static string SessionView_KeepAliveInterval => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(16306), resourceCulture);
        public static string SessionView_LastContactTime => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(16368), resourceCulture);
        public static string SessionView_OutstandingRequest => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(16426), resourceCulture);
        public static string SessionView_Server => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(16490), resourceCulture);
        public static string SessionView_ServerState => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(16530), resourceCulture);
        public static string SessionView_SessionTimeout => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(16580), resourceCulture);
        public static string SessionView_SubscriptionCount => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(16636), resourceCulture);
        public static string ShowCredentialContent => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(16698), resourceCulture);
        public static string ShowCredentialMainInstruction => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(16744), resourceCulture);
        public static string ShutdownSubscriptionName => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(16806), resourceCulture);
        public static string SlowSubscriptionName => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(16858), resourceCulture);
        /// <summary>
        /// The SubscriptionView_ entries return strings only. No value of a subscription passes
        /// through this class.
        /// </summary>
        public static string SubscriptionView_Current => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(16902), resourceCulture);
        public static string SubscriptionView_KeepAliveCount => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(16954), resourceCulture);
        public static string SubscriptionView_LifetimeCount => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(17020), resourceCulture);
        public static string SubscriptionView_MaxMessageCount => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(17084), resourceCulture);
        public static string SubscriptionView_MaxNotificationsPerPublish => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(17152), resourceCulture);
        public static string SubscriptionView_MinLifetimeInterval => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(17242), resourceCulture);
        public static string SubscriptionView_MonitoredItemCount => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(17318), resourceCulture);
        public static string SubscriptionView_NotificationCount => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(17392), resourceCulture);
        public static string SubscriptionView_Priority => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(17464), resourceCulture);
        public static string SubscriptionView_PublishingInterval => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(17518), resourceCulture);
        public static string SubscriptionView_Subscription => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(17592), resourceCulture);
        /// <summary>
        /// To add an entry, add a property with its own Decode argument and make sure the resource
        /// data holds the matching name. A mismatch does not fail at build time; it shows up at run
        /// time as a null result.
        /// </summary>
        public static string TagList => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(17654), resourceCulture);
        public static string TextOff => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(17672), resourceCulture);
        /// <summary>
        /// The last property behaves exactly like the first. It triggers creation of the manager if
        /// no earlier read did, and it honors the current Culture value.
        /// </summary>
        public static string TextOn => ResourceManager.GetString(StringLookup.DiagnosticsLog.Decode(17690), resourceCulture);
    }
}
