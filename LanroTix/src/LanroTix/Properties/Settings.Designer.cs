using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;

namespace LanroTix.Properties
{
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.5.0.0")]
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance;

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [DebuggerNonUserCode]
        [ApplicationScopedSetting]
        [DefaultSettingValue(".UFUAServer")]
        public string DefaultFileExt
        {
            get
            {
                return (string)this["DefaultFileExt"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("UFUAServer")]
        [DebuggerNonUserCode]
        public string TypeLabel
        {
            get
            {
                return (string)this["TypeLabel"];
            }
        }

        [DebuggerNonUserCode]
        [ApplicationScopedSetting]
        [DefaultSettingValue("Server")]
        public string DefaultProjectName
        {
            get
            {
                return (string)this["DefaultProjectName"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Member")]
        [DebuggerNonUserCode]
        public string DefaultMemberName
        {
            get
            {
                return (string)this["DefaultMemberName"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Variable")]
        [DebuggerNonUserCode]
        public string DefaultTagName
        {
            get
            {
                return (string)this["DefaultTagName"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Folder")]
        [DebuggerNonUserCode]
        public string DefaultFolderName
        {
            get
            {
                return (string)this["DefaultFolderName"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Structure")]
        [DebuggerNonUserCode]
        public string DefaultPrototypeName
        {
            get
            {
                return (string)this["DefaultPrototypeName"];
            }
        }

        [DefaultSettingValue("HistoricalSetting")]
        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        public string DefaultHistoricalSettingsName
        {
            get
            {
                return (string)this["DefaultHistoricalSettingsName"];
            }
        }

        [DebuggerNonUserCode]
        [ApplicationScopedSetting]
        [DefaultSettingValue("Area")]
        public string DefaultAlarmAreaName
        {
            get
            {
                return (string)this["DefaultAlarmAreaName"];
            }
        }

        [DebuggerNonUserCode]
        [DefaultSettingValue("Source")]
        [ApplicationScopedSetting]
        public string DefaultAlarmSourceName
        {
            get
            {
                return (string)this["DefaultAlarmSourceName"];
            }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("Alarm")]
        public string DefaultAlarmPrototypeName
        {
            get
            {
                return (string)this["DefaultAlarmPrototypeName"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("EngineeringUnit")]
        [DebuggerNonUserCode]
        public string DefaultEngineeringUnitsName
        {
            get
            {
                return (string)this["DefaultEngineeringUnitsName"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("View")]
        [DebuggerNonUserCode]
        public string DefaultViewName
        {
            get
            {
                return (string)this["DefaultViewName"];
            }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("net.pipe://localhost/PlatformNext/IOServer/None")]
        public string DefaultLocalEndpoint
        {
            get
            {
                return (string)this["DefaultLocalEndpoint"];
            }
        }

        [DebuggerNonUserCode]
        [ApplicationScopedSetting]
        [DefaultSettingValue("{00000000-0000-0000-0000-000000000000}")]
        public string SecretKey
        {
            get
            {
                return (string)this["SecretKey"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("DataLogger")]
        [DebuggerNonUserCode]
        public string DefaultDataLoggerSettingsName
        {
            get
            {
                return (string)this["DefaultDataLoggerSettingsName"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Column")]
        [DebuggerNonUserCode]
        public string DefaultDataLoggerColumnName
        {
            get
            {
                return (string)this["DefaultDataLoggerColumnName"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("\"/SPlatform.NExT IOServer\" \"/E{0}\" /I \"/A{1}\" \"/Y{2}\"")]
        [DebuggerNonUserCode]
        public string CertificateCheckerArgs
        {
            get
            {
                return (string)this["CertificateCheckerArgs"];
            }
        }

        [DefaultSettingValue("CertificateChecker.exe")]
        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        public string CertificateChecker
        {
            get
            {
                return (string)this["CertificateChecker"];
            }
        }

        [DebuggerNonUserCode]
        [ApplicationScopedSetting]
        [DefaultSettingValue("IOServer")]
        public string AppNameSuffix
        {
            get
            {
                return (string)this["AppNameSuffix"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("2147483647")]
        [DebuggerNonUserCode]
        public int MaxItemsInTree
        {
            get
            {
                return (int)this["MaxItemsInTree"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("500")]
        [DebuggerNonUserCode]
        public short MaxUndoRedoActions
        {
            get
            {
                return (short)this["MaxUndoRedoActions"];
            }
        }

        [DebuggerNonUserCode]
        [ApplicationScopedSetting]
        [DefaultSettingValue(".RemovedTags")]
        public string RemovedTagsExt
        {
            get
            {
                return (string)this["RemovedTagsExt"];
            }
        }

        [DefaultSettingValue("SQLDatabaseConfiguration.exe")]
        [DebuggerNonUserCode]
        [ApplicationScopedSetting]
        public string SQLDatabaseConfigurationTool
        {
            get
            {
                return (string)this["SQLDatabaseConfigurationTool"];
            }
        }

        [DefaultSettingValue("\"/O{0}\" \"/P{1}\" \"\"/D\"{2}\" \"/T{3}\" \"/U{4}\" \"/L{5}\" \"/C{6}\" \"/H{7}\"")]
        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        public string SQLDatabaseConfigurationArgs
        {
            get
            {
                return (string)this["SQLDatabaseConfigurationArgs"];
            }
        }

        [DefaultSettingValue("-----------------------------------------------------------------")]
        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        public string ExportWhiteSpace
        {
            get
            {
                return (string)this["ExportWhiteSpace"];
            }
        }

        [DefaultSettingValue("ImportExportTags")]
        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        public string ImportExportTagHelpLink
        {
            get
            {
                return (string)this["ImportExportTagHelpLink"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("ImportExportPrototype\r\n")]
        [DebuggerNonUserCode]
        public string ImportExportPrototipeHelpLink
        {
            get
            {
                return (string)this["ImportExportPrototipeHelpLink"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("ImportExportAlarms")]
        [DebuggerNonUserCode]
        public string ImportExportAlarmsHelpLink
        {
            get
            {
                return (string)this["ImportExportAlarmsHelpLink"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("ImportExportEUnit")]
        [DebuggerNonUserCode]
        public string ImportExportEUnitHelpLink
        {
            get
            {
                return (string)this["ImportExportEUnitHelpLink"];
            }
        }

        [DefaultSettingValue("csv")]
        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        public string ImportExportFileExtension
        {
            get
            {
                return (string)this["ImportExportFileExtension"];
            }
        }

        [DefaultSettingValue("ColList")]
        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        public string ImportExportColumnListSettingsFileName
        {
            get
            {
                return (string)this["ImportExportColumnListSettingsFileName"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("MemberList")]
        [DebuggerNonUserCode]
        public string ImportExportPrototypeMemberFileName
        {
            get
            {
                return (string)this["ImportExportPrototypeMemberFileName"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("ImportExport")]
        [DebuggerNonUserCode]
        public string ImportExportHelpLink
        {
            get
            {
                return (string)this["ImportExportHelpLink"];
            }
        }

        [DebuggerNonUserCode]
        [DefaultSettingValue("ImportExportDatalogger")]
        [ApplicationScopedSetting]
        public string ImportExportDataloggerHelpLink
        {
            get
            {
                return (string)this["ImportExportDataloggerHelpLink"];
            }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("ImportExportHistorian")]
        public string ImportExportHistorianHelpLink
        {
            get
            {
                return (string)this["ImportExportHistorianHelpLink"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("ImportExportAlarm")]
        [DebuggerNonUserCode]
        public string ImportExportAlarmHelpLink
        {
            get
            {
                return (string)this["ImportExportAlarmHelpLink"];
            }
        }

        [DebuggerNonUserCode]
        [DefaultSettingValue("ImportExportTagPrototype")]
        [ApplicationScopedSetting]
        public string ImportExportTagPrototypeHelpLink
        {
            get
            {
                return (string)this["ImportExportTagPrototypeHelpLink"];
            }
        }

        [DefaultSettingValue("SubMemberList")]
        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        public string ImportExportSubPrototypeMemberFileName
        {
            get
            {
                return (string)this["ImportExportSubPrototypeMemberFileName"];
            }
        }

        [DebuggerNonUserCode]
        [DefaultSettingValue("xml")]
        [ApplicationScopedSetting]
        public string ImportExportOPCUAFileExtension
        {
            get
            {
                return (string)this["ImportExportOPCUAFileExtension"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("ImportExportAddressSpace")]
        [DebuggerNonUserCode]
        public string ImportExportAddressSpaceHelpLink
        {
            get
            {
                return (string)this["ImportExportAddressSpaceHelpLink"];
            }
        }

        [DefaultSettingValue("uax")]
        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        public string UaxPrefix
        {
            get
            {
                return (string)this["UaxPrefix"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Structures")]
        [DebuggerNonUserCode]
        public string TreePrototypeTypeScheme
        {
            get
            {
                return (string)this["TreePrototypeTypeScheme"];
            }
        }

        [DebuggerNonUserCode]
        [DefaultSettingValue("AddressSpace")]
        [ApplicationScopedSetting]
        public string AddressSpaceTypeScheme
        {
            get
            {
                return (string)this["AddressSpaceTypeScheme"];
            }
        }

        [DefaultSettingValue("GeneralSettings")]
        [DebuggerNonUserCode]
        [ApplicationScopedSetting]
        public string GeneralSettingsTypeScheme
        {
            get
            {
                return (string)this["GeneralSettingsTypeScheme"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Alarms")]
        [DebuggerNonUserCode]
        public string AlarmsTypeScheme
        {
            get
            {
                return (string)this["AlarmsTypeScheme"];
            }
        }

        [DebuggerNonUserCode]
        [DefaultSettingValue("HistoricalPrototypes")]
        [ApplicationScopedSetting]
        public string HistoricalTypeScheme
        {
            get
            {
                return (string)this["HistoricalTypeScheme"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Datalogger")]
        [DebuggerNonUserCode]
        public string DataLoggerTypeScheme
        {
            get
            {
                return (string)this["DataLoggerTypeScheme"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("EngineeringUnits")]
        [DebuggerNonUserCode]
        public string EngineeringUnitsTypeScheme
        {
            get
            {
                return (string)this["EngineeringUnitsTypeScheme"];
            }
        }

        [DebuggerNonUserCode]
        [DefaultSettingValue("Views")]
        [ApplicationScopedSetting]
        public string ViewsTypeScheme
        {
            get
            {
                return (string)this["ViewsTypeScheme"];
            }
        }

        [DebuggerNonUserCode]
        [ApplicationScopedSetting]
        [DefaultSettingValue("Redundancy")]
        public string RedundancyTypeScheme
        {
            get
            {
                return (string)this["RedundancyTypeScheme"];
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("TempVariables")]
        [DebuggerNonUserCode]
        public string TempVariablesTypeScheme
        {
            get
            {
                return (string)this["TempVariablesTypeScheme"];
            }
        }

        [DefaultSettingValue("Drivers")]
        [DebuggerNonUserCode]
        [ApplicationScopedSetting]
        public string DriversTypeScheme
        {
            get
            {
                return (string)this["DriversTypeScheme"];
            }
        }

        [DefaultSettingValue("True")]
        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        public bool FolderAlwaysExpandible
        {
            get
            {
                return (bool)this["FolderAlwaysExpandible"];
            }
        }

        [DefaultSettingValue(".drvsettings;.dynjobs;.tia")]
        [DebuggerNonUserCode]
        [ApplicationScopedSetting]
        public string SaveAsFileExtensions
        {
            get
            {
                return (string)this["SaveAsFileExtensions"];
            }
        }

        static Settings()
        {
            defaultInstance = (Settings)Synchronized(new Settings());
        }
    }
}
