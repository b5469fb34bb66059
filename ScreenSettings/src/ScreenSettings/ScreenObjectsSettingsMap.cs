using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using ScreenSettings.Entities;

namespace ScreenSettings
{
    /// <summary>
    /// Class used to map settings (width, height, startup value, etc) to controls.
    /// </summary>
    [CollectionDataContract(Name = "ScreenObjectsSettingsMap", ItemName = "entry", KeyName = "XamlName", ValueName = "Settings", Namespace = "http://vendor.example")]
    public class ScreenObjectsSettingsMap : Dictionary<string, ScreenEntity>
    {
    }
}
