using DevExpress.Xpo;

namespace StringModel
{
    /// <summary>The project's strings of one culture (Locale, e.g. "de-DE").</summary>
    public class UFStringLocale : XPObject
    {
        public UFStringLocale(Session session) : base(session) { }

        public string Locale { get => GetPropertyValue<string>(nameof(Locale)); set => SetPropertyValue(nameof(Locale), value); }

        [Association("UFStringLocale-Texts"), Aggregated]
        public XPCollection<UFStringLocaleText> UFStringLocaleTexts => GetCollection<UFStringLocaleText>(nameof(UFStringLocaleTexts));
    }

    /// <summary>One string: its key and its text in the owner's culture.</summary>
    public class UFStringLocaleText : XPObject
    {
        public UFStringLocaleText(Session session) : base(session) { }

        public string Key { get => GetPropertyValue<string>(nameof(Key)); set => SetPropertyValue(nameof(Key), value); }
        [Size(SizeAttribute.Unlimited)]
        public string Value { get => GetPropertyValue<string>(nameof(Value)); set => SetPropertyValue(nameof(Value), value); }

        [Association("UFStringLocale-Texts")]
        public UFStringLocale Owner { get => GetPropertyValue<UFStringLocale>(nameof(Owner)); set => SetPropertyValue(nameof(Owner), value); }

        /// <summary>The text, as the server's locale helper names it.</summary>
        [NonPersistent]
        public string Text => Value;
        /// <summary>The culture of the text: its owner's.</summary>
        [NonPersistent]
        public string Locale => Owner?.Locale;
    }
}

namespace StringModel.Properties
{
    public static class Resources
    {
        /// <summary>Message for a strings file with no culture columns; {0} is the file.</summary>
        public static string ImportErrorFileNoCols => "The file {0} has no columns.";
    }
}
