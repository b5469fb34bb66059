namespace ReportManager.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.5.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        
        private static Settings defaultInstance;
        
        static Settings()
        {
            defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        }
        
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(".report")]
        public string DefaultFileExt 
        {
            get 
            {
                return ((string)(this[StringTable.StringLookup.GetString(740)]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Report")]
        public string TypeLabel 
        {
            get 
            {
                return ((string)(this[StringTable.StringLookup.GetString(772)]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Report")]
        public string DefaultReportName 
        {
            get 
            {
                return ((string)(this[StringTable.StringLookup.GetString(794)]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseEditorWPF 
        {
            get 
            {
                return ((bool)(this[StringTable.StringLookup.GetString(832)]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(".bmp;.png;.gif;.tif;.jpg;.jpeg;.tiff;.ico;.emf;.wmf;.svg")]
        public string SaveAsFileExtensions 
        {
            get 
            {
                return ((string)(this[StringTable.StringLookup.GetString(860)]));
            }
        }
    }
}
