using Licensing.Payloads;

namespace JalvoVo.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.4.0.0")]
    public sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("{00000000-0000-0000-0000-000000000000}")]
        public string SecretKey {
            get {
                return ((string)(this[ResourceDecryptor.GetResourceString(10790)]));
            }
            set {
                this[ResourceDecryptor.GetResourceString(10790)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("*.custstrings")]
        public string CustomStringsExt {
            get {
                return ((string)(this[ResourceDecryptor.GetResourceString(10812)]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Fentalio.NExT")]
        public string CommonApplicationFolder {
            get {
                return ((string)(this[ResourceDecryptor.GetResourceString(10848)]));
            }
            set {
                this[ResourceDecryptor.GetResourceString(10848)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Zalsabex")]
        public string CompanyName {
            get {
                return ((string)(this[ResourceDecryptor.GetResourceString(10898)]));
            }
            set {
                this[ResourceDecryptor.GetResourceString(10898)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Log\\SysLog.xml")]
        public string LogPath {
            get {
                return ((string)(this[ResourceDecryptor.GetResourceString(10924)]));
            }
            set {
                this[ResourceDecryptor.GetResourceString(10924)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(".alrRTSettings")]
        public string DefaultFileExtAlr {
            get {
                return ((string)(this[ResourceDecryptor.GetResourceString(10942)]));
            }
            set {
                this[ResourceDecryptor.GetResourceString(10942)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("RuntimeAlarm")]
        public string RuntimeAlrFileName {
            get {
                return ((string)(this[ResourceDecryptor.GetResourceString(10980)]));
            }
            set {
                this[ResourceDecryptor.GetResourceString(10980)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300000")]
        public int AuditExpiringTime {
            get {
                return ((int)(this[ResourceDecryptor.GetResourceString(11020)]));
            }
            set {
                this[ResourceDecryptor.GetResourceString(11020)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10000")]
        public int AuditMaxTokenNum {
            get {
                return ((int)(this[ResourceDecryptor.GetResourceString(11058)]));
            }
            set {
                this[ResourceDecryptor.GetResourceString(11058)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("500")]
        public int DelayUpdateSystemTags {
            get {
                return ((int)(this[ResourceDecryptor.GetResourceString(11094)]));
            }
            set {
                this[ResourceDecryptor.GetResourceString(11094)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Log\\SysLog.log")]
        public string NetCoreLogPath {
            get {
                return ((string)(this[ResourceDecryptor.GetResourceString(11140)]));
            }
            set {
                this[ResourceDecryptor.GetResourceString(11140)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int OpenServiceHostsMaxRetries {
            get {
                return ((int)(this[ResourceDecryptor.GetResourceString(11172)]));
            }
            set {
                this[ResourceDecryptor.GetResourceString(11172)] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AlwaysInUseAllVariables {
            get {
                return ((bool)(this[ResourceDecryptor.GetResourceString(11228)]));
            }
            set {
                this[ResourceDecryptor.GetResourceString(11228)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AddOptionalProperties {
            get {
                return ((bool)(this[ResourceDecryptor.GetResourceString(11278)]));
            }
            set {
                this[ResourceDecryptor.GetResourceString(11278)] = value;
            }
        }
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
    }
    
}
