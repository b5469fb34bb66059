using System;
using System.Collections.Generic;
using DriverBaseInterfaces;
using DriverCodeBase.Enumerators;

namespace DriverCodeBase
{
    /// <summary>
    /// The part of a tag's dynamic settings that every driver shares. The server hands a driver
    /// the settings that start with "driver:" (JalvoVo UANodeManager.TagDefinitions); after that prefix they are
    /// "Key=Value" pairs separated by ';', e.g. "gesrtp2:Station=PLC1;LinkType=Input;Area=%R".
    /// The base reads Station (the station the tag belongs to) and LinkType; a driver's own
    /// settings class derives from this one and reads its keys from Values. A dynamic address
    /// (UFUATag.GetElementBrowsePath) is a browse path "[driver]/channel/station/pairs" instead.
    /// </summary>
    public class DynTagSettings
    {
        public const string StationKey = "Station";
        public const string LinkTypeKey = "LinkType";

        public DynTagSettings()
        {
            Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public string Station { get; set; }

        public LinkType TagLinkType { get; set; }

        /// <summary>Every key of the settings with its value, keys compared ignoring case.</summary>
        public Dictionary<string, string> Values { get; private set; }

        /// <summary>The settings text of a tag: its dynamic settings, or its address when it has none.</summary>
        public static string SettingsOf(TagDefinition tag)
        {
            return string.IsNullOrEmpty(tag.DynamicSettings) ? tag.Address : tag.DynamicSettings;
        }

        /// <summary>
        /// Reads the settings text; false when it names no station or holds a part that is no
        /// "Key=Value" pair or an unknown link type.
        /// </summary>
        public virtual bool TryParse(string dynamicSettings)
        {
            Values.Clear();
            Station = null;
            TagLinkType = LinkType.Input;
            if (string.IsNullOrEmpty(dynamicSettings))
                return false;

            string text = dynamicSettings;
            string pathStation = null;
            if (text.StartsWith("["))
            {
                string[] path = text.Split(new[] { '/' }, 4);
                if (path.Length < 3)
                    return false;
                pathStation = path[2];
                text = path.Length > 3 ? path[3] : string.Empty;
            }
            int colon = text.IndexOf(':');
            int equal = text.IndexOf('=');
            // The driver prefix ends at the first ':' that comes before any '='.
            if (pathStation == null && colon >= 0 && (equal < 0 || colon < equal))
                text = text.Substring(colon + 1);

            foreach (string part in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int separator = part.IndexOf('=');
                if (separator <= 0)
                    return false;
                Values[part.Substring(0, separator).Trim()] = part.Substring(separator + 1).Trim();
            }

            string value;
            if (Values.TryGetValue(LinkTypeKey, out value))
            {
                LinkType linkType;
                if (!Enum.TryParse(value, true, out linkType) || !Enum.IsDefined(typeof(LinkType), linkType))
                    return false;
                TagLinkType = linkType;
            }

            if (pathStation != null)
                Station = pathStation;
            else if (Values.TryGetValue(StationKey, out value))
                Station = value;
            return !string.IsNullOrEmpty(Station);
        }
    }
}
