namespace TempVariablesManager.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // Questa classe à stata generata automaticamente dalla classe StronglyTypedResourceBuilder
    // tramite uno strumento quale ResGen o Visual Studio.
    // Per aggiungere o rimuovere un membro, modificare il file con estensione ResX ed eseguire nuovamente ResGen
    // con l'opzione /str oppure ricompilare il progetto VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
            {
                RuntimeHost.Core.Initialize();
                Startup.Bootstrapper.Initialize();
            }
        }
        
        /// <summary>
        ///   Restituisce l'istanza di ResourceManager nella cache utilizzata da questa classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TempVariablesManager.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Esegue l'override della proprietà CurrentUICulture del thread corrente per tutte le
        ///   ricerche di risorse eseguite utilizzando questa classe di risorse fortemente tipizzata.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AddressSpaceHeader {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(62), resourceCulture);
            }
        }
        
        public static string AddressSpaceRibbonTitle {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(102), resourceCulture);
            }
        }
        
        public static string AlarmActivationValueInvalid {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(152), resourceCulture);
            }
        }
        
        public static string AlarmAreaNameAlreadyExists {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(210), resourceCulture);
            }
        }
        
        public static string AlarmDefinitionNameAlreadyExists {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(266), resourceCulture);
            }
        }
        
        public static string AlarmDelayTimeInvalid {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(334), resourceCulture);
            }
        }
        
        public static string AlarmHighLowInvalid {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(380), resourceCulture);
            }
        }
        
        public static string AlarmSeverityValueInvalid {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(422), resourceCulture);
            }
        }
        
        public static string AlarmSourceNameAlreadyExists {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(476), resourceCulture);
            }
        }
        
        public static string AlarmThresholdExpressionError {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(536), resourceCulture);
            }
        }
        
        public static string AlarmThresholdExpressionInvalid {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(598), resourceCulture);
            }
        }
        
        public static string ASDataType {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(664), resourceCulture);
            }
        }
        
        public static string ASDescription {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(688), resourceCulture);
            }
        }
        
        public static string ASModel {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(718), resourceCulture);
            }
        }
        
        public static string ASName {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(736), resourceCulture);
            }
        }
        
        public static string ASPath {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(752), resourceCulture);
            }
        }
        
        public static string CannotBeStartedTwice {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(768), resourceCulture);
            }
        }
        
        public static string Channels {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(812), resourceCulture);
            }
        }
        
        public static string Command {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(832), resourceCulture);
            }
        }
        
        public static string ConfigurationApplicationNameIsEmpty {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(850), resourceCulture);
            }
        }
        
        public static string DataTypeIncompatible {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(924), resourceCulture);
            }
        }
        
        public static string DataTypeInvalid {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(968), resourceCulture);
            }
        }
        
        public static string DifferentDataTypeError {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(1002), resourceCulture);
            }
        }
        
        public static string DropAlreadyExistsWarning {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(1050), resourceCulture);
            }
        }
        
        public static string DropAreaFilter {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(1102), resourceCulture);
            }
        }
        
        public static string EditMenuText {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(1134), resourceCulture);
            }
        }
        
        public static string EnableThresholdTagIsRecursive {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(1162), resourceCulture);
            }
        }
        
        public static string EnableThresholdTagNotFound {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(1224), resourceCulture);
            }
        }
        
        public static string EngineeringUnitEUHighLowInvalid {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(1280), resourceCulture);
            }
        }
        
        public static string EngineeringUnitInstrumentHighLowInvalid {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(1346), resourceCulture);
            }
        }
        
        public static string EngineeringUnitNameAlreadyExists {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(1428), resourceCulture);
            }
        }
        
        public static string EngineeringUnitNotFound {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(1496), resourceCulture);
            }
        }
        
        public static string EnumeratedStringsMissingAnyValue {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(1546), resourceCulture);
            }
        }
        
        public static string EnumeratedStringsMissingTwoValue {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(1614), resourceCulture);
            }
        }
        
        public static string ErrorOnApplyingChanges {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(1682), resourceCulture);
            }
        }
        
        public static string ErrorReadingDocument {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(1730), resourceCulture);
            }
        }
        
        public static string ErrorSavingDocument {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(1774), resourceCulture);
            }
        }
        
        public static string ErrorValidatingDocument {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(1816), resourceCulture);
            }
        }
        
        public static string Flat {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(1866), resourceCulture);
            }
        }
        
        public static string FolderName {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(1878), resourceCulture);
            }
        }
        
        public static string FolderNameAlreadyExists {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(1902), resourceCulture);
            }
        }
        
        public static string FolderNameInvalid {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(1952), resourceCulture);
            }
        }
        
        public static string FolderProperties {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(1990), resourceCulture);
            }
        }
        
        public static string GeneralLog {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(2026), resourceCulture);
            }
        }
        
        public static string Hierarchical {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(2050), resourceCulture);
            }
        }
        
        public static string HistoricalSettingsNameAlreadyExists {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(2078), resourceCulture);
            }
        }
        
        public static string InvalidDynamcSettings {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(2152), resourceCulture);
            }
        }
        
        public static string MaxAgeTooLow {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(2198), resourceCulture);
            }
        }
        
        public static string MaxItemCountVisibleReachedDoubleClick {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(2226), resourceCulture);
            }
        }
        
        public static string MinMaxTimeIntervalTooLow {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(2304), resourceCulture);
            }
        }
        
        public static string PrototypeDefinitionIsEmpty {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(2356), resourceCulture);
            }
        }
        
        public static string PrototypeDefinitionIsRecursive {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(2412), resourceCulture);
            }
        }
        
        public static string PrototypeDefinitionNotFound {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(2476), resourceCulture);
            }
        }
        
        public static string PrototypeMemberCannotBeMethod {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(2534), resourceCulture);
            }
        }
        
        public static string PrototypeNameAlreadyExists {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(2596), resourceCulture);
            }
        }
        
        public static string SelectedObjectsNotEmpty {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(2652), resourceCulture);
            }
        }
        
        public static string Stations {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(2702), resourceCulture);
            }
        }
        
        public static string TagArray {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(2722), resourceCulture);
            }
        }
        
        public static string TagData {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(2742), resourceCulture);
            }
        }
        
        public static string TagDescription {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(2760), resourceCulture);
            }
        }
        
        public static string TagEnum {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(2792), resourceCulture);
            }
        }
        
        public static string TagInitial {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(2810), resourceCulture);
            }
        }
        
        public static string TagInitialValueInvalidNumberOfElements {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(2834), resourceCulture);
            }
        }
        
        public static string TagInitialValueInvalidNumberOfElements1 {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(2914), resourceCulture);
            }
        }
        
        public static string TagInitialValueInvalidSyntaxForArray {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(2996), resourceCulture);
            }
        }
        
        public static string TagInitialValueInvalidSyntaxForArray1 {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(3072), resourceCulture);
            }
        }
        
        public static string TagModel {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(3150), resourceCulture);
            }
        }
        
        public static string TagName {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(3170), resourceCulture);
            }
        }
        
        public static string TagNameAlreadyExists {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(3188), resourceCulture);
            }
        }
        
        public static string TagNameInvalid {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(3232), resourceCulture);
            }
        }
        
        public static string TagProperties {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(3264), resourceCulture);
            }
        }
        
        public static string TagRetentive {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(3294), resourceCulture);
            }
        }
        
        public static string TempVarLog {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(3322), resourceCulture);
            }
        }
        
        public static string TransportAlreadyExist {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(3346), resourceCulture);
            }
        }
        
        public static string ViewNameAlreadyExists {
            get {
                return ResourceManager.GetString(RuntimeHost.Core.GetString(3392), resourceCulture);
            }
        }
    }
}
