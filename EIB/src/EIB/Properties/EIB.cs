using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Configuration;

namespace EIB.Properties
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [DebuggerNonUserCode()]
    public class Resources
    {
        private static global::System.Resources.ResourceManager _resourceMan;

        private static global::System.Globalization.CultureInfo _resourceCulture;
        
        internal Resources()
        {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((_resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("EIB.Properties.Resources", typeof(Resources).Assembly);
                    _resourceMan = temp;
                }
                return _resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return _resourceCulture;
            }
            set
            {
                _resourceCulture = value;
            }
        }
        
        public static string CloseCommunicationBus
        {
            get
            {
                return ResourceManager.GetString("CloseCommunicationBus", _resourceCulture);
            }
        }
        
        public static string ConnectionEstablished
        {
            get
            {
                return ResourceManager.GetString("ConnectionEstablished", _resourceCulture);
            }
        }
        
        public static string CreateCommunicationBus
        {
            get
            {
                return ResourceManager.GetString("CreateCommunicationBus", _resourceCulture);
            }
        }
        
        public static string EnterHostName
        {
            get
            {
                return ResourceManager.GetString("EnterHostName", _resourceCulture);
            }
        }
        
        public static string ErrorConfirmationRead
        {
            get
            {
                return ResourceManager.GetString("ErrorConfirmationRead", _resourceCulture);
            }
        }
        
        public static string ErrorConfirmationWrite
        {
            get
            {
                return ResourceManager.GetString("ErrorConfirmationWrite", _resourceCulture);
            }
        }
        
        public static string ErrorConnectionBroken
        {
            get
            {
                return ResourceManager.GetString("ErrorConnectionBroken", _resourceCulture);
            }
        }
        
        public static string ErrorDriverNotOpen
        {
            get
            {
                return ResourceManager.GetString("ErrorDriverNotOpen", _resourceCulture);
            }
        }
        
        public static string ErrorInvalidChannelSettings
        {
            get
            {
                return ResourceManager.GetString("ErrorInvalidChannelSettings", _resourceCulture);
            }
        }
        
        public static string ErrorInvalidCommJobSettings
        {
            get
            {
                return ResourceManager.GetString("ErrorInvalidCommJobSettings", _resourceCulture);
            }
        }
        
        public static string ErrorInvalidDataFormat
        {
            get
            {
                return ResourceManager.GetString("ErrorInvalidDataFormat", _resourceCulture);
            }
        }
        
        public static string ErrorInvalidDriverSettings
        {
            get
            {
                return ResourceManager.GetString("ErrorInvalidDriverSettings", _resourceCulture);
            }
        }
        
        public static string ErrorInvalidInputAddress
        {
            get
            {
                return ResourceManager.GetString("ErrorInvalidInputAddress", _resourceCulture);
            }
        }
        
        public static string ErrorInvalidJobObject
        {
            get
            {
                return ResourceManager.GetString("ErrorInvalidJobObject", _resourceCulture);
            }
        }
        
        public static string ErrorInvalidMessage
        {
            get
            {
                return ResourceManager.GetString("ErrorInvalidMessage", _resourceCulture);
            }
        }
        
        public static string ErrorInvalidOutputAddress
        {
            get
            {
                return ResourceManager.GetString("ErrorInvalidOutputAddress", _resourceCulture);
            }
        }
        
        public static string ErrorInvalidPollingAddress
        {
            get
            {
                return ResourceManager.GetString("ErrorInvalidPollingAddress", _resourceCulture);
            }
        }
        
        public static string ErrorInvalidStationSettings
        {
            get
            {
                return ResourceManager.GetString("ErrorInvalidStationSettings", _resourceCulture);
            }
        }
        
        public static string ErrorInvalidTagObject
        {
            get
            {
                return ResourceManager.GetString("ErrorInvalidTagObject", _resourceCulture);
            }
        }
        
        public static string ErrorInvalidTagType
        {
            get
            {
                return ResourceManager.GetString("ErrorInvalidTagType", _resourceCulture);
            }
        }
        
        public static string ErrorInvalidTaskInvalidInputAddress
        {
            get
            {
                return ResourceManager.GetString("ErrorInvalidTaskInvalidInputAddress", _resourceCulture);
            }
        }
        
        public static string ErrorInvalidTaskInvalidOutputAddress
        {
            get
            {
                return ResourceManager.GetString("ErrorInvalidTaskInvalidOutputAddress", _resourceCulture);
            }
        }
        
        public static string ErrorInvalidTaskInvalidPollingAddress
        {
            get
            {
                return ResourceManager.GetString("ErrorInvalidTaskInvalidPollingAddress", _resourceCulture);
            }
        }
        
        public static string ErrorInvalidTaskNoOutputAddress
        {
            get
            {
                return ResourceManager.GetString("ErrorInvalidTaskNoOutputAddress", _resourceCulture);
            }
        }
        
        public static string ErrorInvalidTaskNoPollingInputAddress
        {
            get
            {
                return ResourceManager.GetString("ErrorInvalidTaskNoPollingInputAddress", _resourceCulture);
            }
        }
        
        public static string ErrorLoadingDriverSettings
        {
            get
            {
                return ResourceManager.GetString("ErrorLoadingDriverSettings", _resourceCulture);
            }
        }
        
        public static string ErrorNeedCondionalVar
        {
            get
            {
                return ResourceManager.GetString("ErrorNeedCondionalVar", _resourceCulture);
            }
        }
        
        public static string ErrorNeedInputOrPollingGroup
        {
            get
            {
                return ResourceManager.GetString("ErrorNeedInputOrPollingGroup", _resourceCulture);
            }
        }
        
        public static string ErrorNeedOutputGroup
        {
            get
            {
                return ResourceManager.GetString("ErrorNeedOutputGroup", _resourceCulture);
            }
        }
        
        public static string ErrorNeedPollingAndOutputGroup
        {
            get
            {
                return ResourceManager.GetString("ErrorNeedPollingAndOutputGroup", _resourceCulture);
            }
        }
        
        public static string ErrorNeedPollingGroup
        {
            get
            {
                return ResourceManager.GetString("ErrorNeedPollingGroup", _resourceCulture);
            }
        }
        
        public static string ErrorQueueOverflow
        {
            get
            {
                return ResourceManager.GetString("ErrorQueueOverflow", _resourceCulture);
            }
        }
        
        public static string ErrorTimeOut
        {
            get
            {
                return ResourceManager.GetString("ErrorTimeOut", _resourceCulture);
            }
        }
        
        public static string ErrorUnexpectedError
        {
            get
            {
                return ResourceManager.GetString("ErrorUnexpectedError", _resourceCulture);
            }
        }
        
        public static string ErrorWriteError
        {
            get
            {
                return ResourceManager.GetString("ErrorWriteError", _resourceCulture);
            }
        }
        
        public static string InvalidHostName
        {
            get
            {
                return ResourceManager.GetString("InvalidHostName", _resourceCulture);
            }
        }
        
        public static string InvalidIPAddress
        {
            get
            {
                return ResourceManager.GetString("InvalidIPAddress", _resourceCulture);
            }
        }
    }
}

namespace EIB.Properties
{
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(SettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [global::System.Configuration.DefaultSettingValueAttribute("10000")]
        public uint ConnectionRepeatDelay
        {
            get
            {
                return ((uint)(this["ConnectionRepeatDelay"]));
            }
        }
    }
}
