namespace PelneLor.Properties {
    using System.Runtime.CompilerServices;

    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.5.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool EnTagIOption11 {
            get {
                return ((bool)(this["EnTagIOption11"]));
            }
            set {
                this["EnTagIOption11"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnTagIOption9 {
            get {
                return ((bool)(this["EnTagIOption9"]));
            }
            set {
                this["EnTagIOption9"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool EnTagBOption15 {
            get {
                return ((bool)(this["EnTagBOption15"]));
            }
            set {
                this["EnTagBOption15"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool EnTagBOption18 {
            get {
                return ((bool)(this["EnTagBOption18"]));
            }
            set {
                this["EnTagBOption18"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool EnTagBOption20 {
            get {
                return ((bool)(this["EnTagBOption20"]));
            }
            set {
                this["EnTagBOption20"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("WDEP")]
        public string TagBOption1 {
            get {
                return ((string)(this["TagBOption1"]));
            }
            set {
                this["TagBOption1"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("GEO")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string TagBOption10 {
            get {
                return ((string)(this["TagBOption10"]));
            }
            set {
                this["TagBOption10"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("G3D")]
        public string TagBOption11 {
            get {
                return ((string)(this["TagBOption11"]));
            }
            set {
                this["TagBOption11"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("REP")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string TagBOption12 {
            get {
                return ((string)(this["TagBOption12"]));
            }
            set {
                this["TagBOption12"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DIS")]
        public string TagBOption13 {
            get {
                return ((string)(this["TagBOption13"]));
            }
            set {
                this["TagBOption13"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("STA")]
        public string TagBOption14 {
            get {
                return ((string)(this["TagBOption14"]));
            }
            set {
                this["TagBOption14"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("OUAS")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string TagBOption15 {
            get {
                return ((string)(this["TagBOption15"]));
            }
            set {
                this["TagBOption15"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("RED")]
        public string TagBOption16 {
            get {
                return ((string)(this["TagBOption16"]));
            }
            set {
                this["TagBOption16"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("DEV")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string TagBOption2 {
            get {
                return ((string)(this["TagBOption2"]));
            }
            set {
                this["TagBOption2"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("SVR")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string TagBOption3 {
            get {
                return ((string)(this["TagBOption3"]));
            }
            set {
                this["TagBOption3"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("CMD")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string TagBOption4 {
            get {
                return ((string)(this["TagBOption4"]));
            }
            set {
                this["TagBOption4"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("DLR")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string TagBOption5 {
            get {
                return ((string)(this["TagBOption5"]));
            }
            set {
                this["TagBOption5"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("VB")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string TagBOption7 {
            get {
                return ((string)(this["TagBOption7"]));
            }
            set {
                this["TagBOption7"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("RCP")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string TagBOption6 {
            get {
                return ((string)(this["TagBOption6"]));
            }
            set {
                this["TagBOption6"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("SCD")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string TagBOption8 {
            get {
                return ((string)(this["TagBOption8"]));
            }
            set {
                this["TagBOption8"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("NTW")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string TagBOption9 {
            get {
                return ((string)(this["TagBOption9"]));
            }
            set {
                this["TagBOption9"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("STG")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string TagIOption1 {
            get {
                return ((string)(this["TagIOption1"]));
            }
            set {
                this["TagIOption1"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("CTG")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string TagIOption2 {
            get {
                return ((string)(this["TagIOption2"]));
            }
            set {
                this["TagIOption2"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DRV")]
        public string TagIOption3 {
            get {
                return ((string)(this["TagIOption3"]));
            }
            set {
                this["TagIOption3"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("CHLD")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string TagIOption4 {
            get {
                return ((string)(this["TagIOption4"]));
            }
            set {
                this["TagIOption4"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("SCR")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string TagIOption5 {
            get {
                return ((string)(this["TagIOption5"]));
            }
            set {
                this["TagIOption5"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ALR")]
        public string TagIOption6 {
            get {
                return ((string)(this["TagIOption6"]));
            }
            set {
                this["TagIOption6"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("WCL5")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string TagIOption7 {
            get {
                return ((string)(this["TagIOption7"]));
            }
            set {
                this["TagIOption7"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("NET")]
        public string TagIOption8 {
            get {
                return ((string)(this["TagIOption8"]));
            }
            set {
                this["TagIOption8"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("PEN")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string TagIOption9 {
            get {
                return ((string)(this["TagIOption9"]));
            }
            set {
                this["TagIOption9"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("PLN")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string TagIOption10 {
            get {
                return ((string)(this["TagIOption10"]));
            }
            set {
                this["TagIOption10"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("MDB")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string TagBOption17 {
            get {
                return ((string)(this["TagBOption17"]));
            }
            set {
                this["TagBOption17"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AUT")]
        public string TagBOption18 {
            get {
                return ((string)(this["TagBOption18"]));
            }
            set {
                this["TagBOption18"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("TLM")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string TagBOption19 {
            get {
                return ((string)(this["TagBOption19"]));
            }
            set {
                this["TagBOption19"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("FCS")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string TagBOption20 {
            get {
                return ((string)(this["TagBOption20"]));
            }
            set {
                this["TagBOption20"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("IOT")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string TagBOption21 {
            get {
                return ((string)(this["TagBOption21"]));
            }
            set {
                this["TagBOption21"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnTagBOption1 {
            get {
                return ((bool)(this["EnTagBOption1"]));
            }
            set {
                this["EnTagBOption1"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool EnTagBOption2 {
            get {
                return ((bool)(this["EnTagBOption2"]));
            }
            set {
                this["EnTagBOption2"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool EnTagBOption3 {
            get {
                return ((bool)(this["EnTagBOption3"]));
            }
            set {
                this["EnTagBOption3"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnTagBOption4 {
            get {
                return ((bool)(this["EnTagBOption4"]));
            }
            set {
                this["EnTagBOption4"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool EnTagBOption5 {
            get {
                return ((bool)(this["EnTagBOption5"]));
            }
            set {
                this["EnTagBOption5"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnTagBOption6 {
            get {
                return ((bool)(this["EnTagBOption6"]));
            }
            set {
                this["EnTagBOption6"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool EnTagBOption7 {
            get {
                return ((bool)(this["EnTagBOption7"]));
            }
            set {
                this["EnTagBOption7"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnTagBOption8 {
            get {
                return ((bool)(this["EnTagBOption8"]));
            }
            set {
                this["EnTagBOption8"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool EnTagBOption9 {
            get {
                return ((bool)(this["EnTagBOption9"]));
            }
            set {
                this["EnTagBOption9"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool EnTagBOption10 {
            get {
                return ((bool)(this["EnTagBOption10"]));
            }
            set {
                this["EnTagBOption10"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool EnTagBOption11 {
            get {
                return ((bool)(this["EnTagBOption11"]));
            }
            set {
                this["EnTagBOption11"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool EnTagBOption12 {
            get {
                return ((bool)(this["EnTagBOption12"]));
            }
            set {
                this["EnTagBOption12"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool EnTagBOption13 {
            get {
                return ((bool)(this["EnTagBOption13"]));
            }
            set {
                this["EnTagBOption13"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool EnTagBOption14 {
            get {
                return ((bool)(this["EnTagBOption14"]));
            }
            set {
                this["EnTagBOption14"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool EnTagBOption16 {
            get {
                return ((bool)(this["EnTagBOption16"]));
            }
            set {
                this["EnTagBOption16"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool EnTagBOption17 {
            get {
                return ((bool)(this["EnTagBOption17"]));
            }
            set {
                this["EnTagBOption17"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool EnTagBOption19 {
            get {
                return ((bool)(this["EnTagBOption19"]));
            }
            set {
                this["EnTagBOption19"] = value;
            }
        }

        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool EnTagBOption21 {
            get {
                return ((bool)(this["EnTagBOption21"]));
            }
            set {
                this["EnTagBOption21"] = value;
            }
        }

        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool EnTagIOption1 {
            get {
                return ((bool)(this["EnTagIOption1"]));
            }
            set {
                this["EnTagIOption1"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool EnTagIOption2 {
            get {
                return ((bool)(this["EnTagIOption2"]));
            }
            set {
                this["EnTagIOption2"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool EnTagIOption3 {
            get {
                return ((bool)(this["EnTagIOption3"]));
            }
            set {
                this["EnTagIOption3"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool EnTagIOption4 {
            get {
                return ((bool)(this["EnTagIOption4"]));
            }
            set {
                this["EnTagIOption4"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool EnTagIOption5 {
            get {
                return ((bool)(this["EnTagIOption5"]));
            }
            set {
                this["EnTagIOption5"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool EnTagIOption6 {
            get {
                return ((bool)(this["EnTagIOption6"]));
            }
            set {
                this["EnTagIOption6"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnTagIOption7 {
            get {
                return ((bool)(this["EnTagIOption7"]));
            }
            set {
                this["EnTagIOption7"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool EnTagIOption8 {
            get {
                return ((bool)(this["EnTagIOption8"]));
            }
            set {
                this["EnTagIOption8"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool EnTagIOption10 {
            get {
                return ((bool)(this["EnTagIOption10"]));
            }
            set {
                this["EnTagIOption10"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SIN")]
        public string TagIOption11 {
            get {
                return ((string)(this["TagIOption11"]));
            }
            set {
                this["TagIOption11"] = value;
            }
        }

        [global::System.Configuration.DefaultSettingValueAttribute("ART")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string TagBOption22 {
            get {
                return ((string)(this["TagBOption22"]));
            }
            set {
                this["TagBOption22"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("LNX")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string TagBOption23 {
            get {
                return ((string)(this["TagBOption23"]));
            }
            set {
                this["TagBOption23"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public string EnTagBOption22 {
            get {
                return ((string)(this["EnTagBOption22"]));
            }
            set {
                this["EnTagBOption22"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public string EnTagBOption23 {
            get {
                return ((string)(this["EnTagBOption23"]));
            }
            set {
                this["EnTagBOption23"] = value;
            }
        }
    }
}
