// Stand-in for the setting keys of ReportManager.Properties.Settings, which Settings.Designer.cs
// reads by a hidden key (StringTable.StringLookup.GetString(n), which decodes nothing and gives n
// as text). Each property's setting is registered again under that number, with the property's
// own default, so its value is found; no key is decoded.
using System.Collections.Generic;
using System.Configuration;
using StringTable;

namespace ReportManager.Properties
{
    internal sealed partial class Settings
    {
        private Settings()
        {
            Dictionary<int, string> keys = new Dictionary<int, string>
            {
                { 740, nameof(DefaultFileExt) },
                { 772, nameof(TypeLabel) },
                { 794, nameof(DefaultReportName) },
                { 832, nameof(UseEditorWPF) },
                { 860, nameof(SaveAsFileExtensions) }
            };
            foreach (KeyValuePair<int, string> key in keys)
                Properties.Add(new SettingsProperty(Properties[key.Value]) { Name = StringLookup.GetString(key.Key) });
        }
    }
}
