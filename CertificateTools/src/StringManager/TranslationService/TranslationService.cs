using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Threading;

namespace StringManager.TranslationService
{
    [DataContract(Name = "TranslateOptions", Namespace = "http://schemas.datacontract.org/2004/07/Microsoft.MT.Web.Service.V2")]
    [Serializable]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    public class TranslateOptions : IExtensibleDataObject, INotifyPropertyChanged
    {
        [OptionalField]
        private string CategoryField;

        [OptionalField]
        private string ContentTypeField;

        [OptionalField]
        private string ReservedFlagsField;

        [OptionalField]
        private string StateField;

        [OptionalField]
        private string UriField;

        [OptionalField]
        private string UserField;

        [NonSerialized]
        private ExtensionDataObject extensionDataField;

        private PropertyChangedEventHandler propertyChangedHandler;

        [Browsable(false)]
        public ExtensionDataObject ExtensionData
        {
            get
            {
                return extensionDataField;
            }
            set
            {
                extensionDataField = value;
            }
        }

        [DataMember(EmitDefaultValue = false)]
        public string Category
        {
            get
            {
                return CategoryField;
            }
            set
            {
                if ((object)CategoryField != value)
                {
                    CategoryField = value;
                    RaisePropertyChanged(nameof(Category));
                }
            }
        }

        [DataMember(EmitDefaultValue = false)]
        public string ContentType
        {
            get
            {
                return ContentTypeField;
            }
            set
            {
                if ((object)ContentTypeField != value)
                {
                    ContentTypeField = value;
                    RaisePropertyChanged(nameof(ContentType));
                }
            }
        }

        [DataMember(EmitDefaultValue = false)]
        public string ReservedFlags
        {
            get
            {
                return ReservedFlagsField;
            }
            set
            {
                if ((object)ReservedFlagsField != value)
                {
                    ReservedFlagsField = value;
                    RaisePropertyChanged(nameof(ReservedFlags));
                }
            }
        }

        [DataMember(EmitDefaultValue = false)]
        public string State
        {
            get
            {
                return StateField;
            }
            set
            {
                if ((object)StateField != value)
                {
                    StateField = value;
                    RaisePropertyChanged(nameof(State));
                }
            }
        }

        [DataMember(EmitDefaultValue = false)]
        public string Uri
        {
            get
            {
                return UriField;
            }
            set
            {
                if ((object)UriField != value)
                {
                    UriField = value;
                    RaisePropertyChanged(nameof(Uri));
                }
            }
        }

        [DataMember(EmitDefaultValue = false)]
        public string User
        {
            get
            {
                return UserField;
            }
            set
            {
                if ((object)UserField != value)
                {
                    UserField = value;
                    RaisePropertyChanged(nameof(User));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler propertyChangedEventHandler = propertyChangedHandler;
                PropertyChangedEventHandler propertyChangedEventHandler2;
                do
                {
                    propertyChangedEventHandler2 = propertyChangedEventHandler;
                    PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Combine(propertyChangedEventHandler2, value);
                    propertyChangedEventHandler = Interlocked.CompareExchange(ref propertyChangedHandler, value2, propertyChangedEventHandler2);
                }
                while ((object)propertyChangedEventHandler != propertyChangedEventHandler2);
            }
            remove
            {
                PropertyChangedEventHandler propertyChangedEventHandler = propertyChangedHandler;
                PropertyChangedEventHandler propertyChangedEventHandler2;
                do
                {
                    propertyChangedEventHandler2 = propertyChangedEventHandler;
                    PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Remove(propertyChangedEventHandler2, value);
                    propertyChangedEventHandler = Interlocked.CompareExchange(ref propertyChangedHandler, value2, propertyChangedEventHandler2);
                }
                while ((object)propertyChangedEventHandler != propertyChangedEventHandler2);
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = propertyChangedHandler;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [DataContract(Name = "GetTranslationsResponse", Namespace = "http://schemas.datacontract.org/2004/07/Microsoft.MT.Web.Service.V2")]
    [Serializable]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    public class GetTranslationsResponse : IExtensibleDataObject, INotifyPropertyChanged
    {
        [OptionalField]
        private string FromField;

        [OptionalField]
        private string StateField;

        [OptionalField]
        private TranslationMatch[] TranslationsField;

        [NonSerialized]
        private ExtensionDataObject extensionDataField;

        private PropertyChangedEventHandler propertyChangedHandler;

        [Browsable(false)]
        public ExtensionDataObject ExtensionData
        {
            get
            {
                return extensionDataField;
            }
            set
            {
                extensionDataField = value;
            }
        }

        [DataMember(EmitDefaultValue = false)]
        public string From
        {
            get
            {
                return FromField;
            }
            set
            {
                if ((object)FromField != value)
                {
                    FromField = value;
                    RaisePropertyChanged(nameof(From));
                }
            }
        }

        [DataMember(EmitDefaultValue = false)]
        public string State
        {
            get
            {
                return StateField;
            }
            set
            {
                if ((object)StateField != value)
                {
                    StateField = value;
                    RaisePropertyChanged(nameof(State));
                }
            }
        }

        [DataMember(EmitDefaultValue = false)]
        public TranslationMatch[] Translations
        {
            get
            {
                return TranslationsField;
            }
            set
            {
                if (TranslationsField != value)
                {
                    TranslationsField = value;
                    RaisePropertyChanged(nameof(Translations));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler propertyChangedEventHandler = propertyChangedHandler;
                PropertyChangedEventHandler propertyChangedEventHandler2;
                do
                {
                    propertyChangedEventHandler2 = propertyChangedEventHandler;
                    PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Combine(propertyChangedEventHandler2, value);
                    propertyChangedEventHandler = Interlocked.CompareExchange(ref propertyChangedHandler, value2, propertyChangedEventHandler2);
                }
                while ((object)propertyChangedEventHandler != propertyChangedEventHandler2);
            }
            remove
            {
                PropertyChangedEventHandler propertyChangedEventHandler = propertyChangedHandler;
                PropertyChangedEventHandler propertyChangedEventHandler2;
                do
                {
                    propertyChangedEventHandler2 = propertyChangedEventHandler;
                    PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Remove(propertyChangedEventHandler2, value);
                    propertyChangedEventHandler = Interlocked.CompareExchange(ref propertyChangedHandler, value2, propertyChangedEventHandler2);
                }
                while ((object)propertyChangedEventHandler != propertyChangedEventHandler2);
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = propertyChangedHandler;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [DataContract(Name = "TranslationMatch", Namespace = "http://schemas.datacontract.org/2004/07/Microsoft.MT.Web.Service.V2")]
    [Serializable]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    public class TranslationMatch : IExtensibleDataObject, INotifyPropertyChanged
    {
        private int CountField;

        [OptionalField]
        private string ErrorField;

        private int MatchDegreeField;

        [OptionalField]
        private string MatchedOriginalTextField;

        private int RatingField;

        private string TranslatedTextField;

        [NonSerialized]
        private ExtensionDataObject extensionDataField;

        private PropertyChangedEventHandler propertyChangedHandler;

        [Browsable(false)]
        public ExtensionDataObject ExtensionData
        {
            get
            {
                return extensionDataField;
            }
            set
            {
                extensionDataField = value;
            }
        }

        [DataMember(IsRequired = true)]
        public int Count
        {
            get
            {
                return CountField;
            }
            set
            {
                if (!CountField.Equals(value))
                {
                    CountField = value;
                    RaisePropertyChanged(nameof(Count));
                }
            }
        }

        [DataMember(EmitDefaultValue = false)]
        public string Error
        {
            get
            {
                return ErrorField;
            }
            set
            {
                if ((object)ErrorField != value)
                {
                    ErrorField = value;
                    RaisePropertyChanged(nameof(Error));
                }
            }
        }

        [DataMember(IsRequired = true)]
        public int MatchDegree
        {
            get
            {
                return MatchDegreeField;
            }
            set
            {
                if (!MatchDegreeField.Equals(value))
                {
                    MatchDegreeField = value;
                    RaisePropertyChanged(nameof(MatchDegree));
                }
            }
        }

        [DataMember(EmitDefaultValue = false)]
        public string MatchedOriginalText
        {
            get
            {
                return MatchedOriginalTextField;
            }
            set
            {
                if ((object)MatchedOriginalTextField != value)
                {
                    MatchedOriginalTextField = value;
                    RaisePropertyChanged(nameof(MatchedOriginalText));
                }
            }
        }

        [DataMember(IsRequired = true)]
        public int Rating
        {
            get
            {
                return RatingField;
            }
            set
            {
                if (!RatingField.Equals(value))
                {
                    RatingField = value;
                    RaisePropertyChanged(nameof(Rating));
                }
            }
        }

        [DataMember(IsRequired = true)]
        public string TranslatedText
        {
            get
            {
                return TranslatedTextField;
            }
            set
            {
                if ((object)TranslatedTextField != value)
                {
                    TranslatedTextField = value;
                    RaisePropertyChanged("TranslatedText");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler propertyChangedEventHandler = propertyChangedHandler;
                PropertyChangedEventHandler propertyChangedEventHandler2;
                do
                {
                    propertyChangedEventHandler2 = propertyChangedEventHandler;
                    PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Combine(propertyChangedEventHandler2, value);
                    propertyChangedEventHandler = Interlocked.CompareExchange(ref propertyChangedHandler, value2, propertyChangedEventHandler2);
                }
                while ((object)propertyChangedEventHandler != propertyChangedEventHandler2);
            }
            remove
            {
                PropertyChangedEventHandler propertyChangedEventHandler = propertyChangedHandler;
                PropertyChangedEventHandler propertyChangedEventHandler2;
                do
                {
                    propertyChangedEventHandler2 = propertyChangedEventHandler;
                    PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Remove(propertyChangedEventHandler2, value);
                    propertyChangedEventHandler = Interlocked.CompareExchange(ref propertyChangedHandler, value2, propertyChangedEventHandler2);
                }
                while ((object)propertyChangedEventHandler != propertyChangedEventHandler2);
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = propertyChangedHandler;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
