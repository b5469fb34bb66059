using System.IO;
using System.Linq;
using ScreenSettings;
using ScreenSettings.Entities;

namespace Toolbox.ComponentService
{
    /// <summary>
    /// The items of the designer's toolbox. An item is a XAML file of the toolbox folder; the
    /// screen settings document beside it (ScreenDocument.GetSettingsFileName) holds the entities
    /// its elements bring onto a screen, its drop settings. An entity there that names a library
    /// symbol (SourceSymbolPath, SourceSymbolProvider) links the item to that symbol.
    /// </summary>
    public class ToolboxComponent
    {
        /// <summary>The XAML of the item; null when there is no such item.</summary>
        public string GetCodeFromHash(string item)
        {
            return File.Exists(item) ? File.ReadAllText(item) : null;
        }

        /// <summary>The item's drop settings (settings document XML); empty when it has none.</summary>
        public string GetCurrentDropSettings(string item)
        {
            return ReadDropSettings(item);
        }

        /// <summary>The text of the settings document beside an item or symbol; empty when there is none.</summary>
        internal static string ReadDropSettings(string item)
        {
            string settings = ScreenDocument.GetSettingsFileName(item);
            return File.Exists(settings) ? File.ReadAllText(settings) : string.Empty;
        }

        /// <summary>The path of the library symbol the item links to; null when it links to none.</summary>
        public string GetCurrentSourceSymbolPath(string item)
        {
            return GetLinkEntity(item)?.SourceSymbolPath;
        }

        /// <summary>The provider (library) of the symbol the item links to.</summary>
        public string GetCurrentSourceSymbolProvider(string item)
        {
            return GetLinkEntity(item)?.SourceSymbolProvider;
        }

        private ScreenEntity GetLinkEntity(string item)
        {
            ScreenDocument settings = Utilities.XmlHelper.FromXml<ScreenDocument>(GetCurrentDropSettings(item));
            return settings?.MapScreenEntities.Values.FirstOrDefault(entity => entity != null && !string.IsNullOrEmpty(entity.SourceSymbolPath));
        }
    }

    /// <summary>
    /// The symbols of the symbol libraries: XAML files, each with its drop settings beside it
    /// as the library keeps them (encrypted).
    /// </summary>
    public class SymbolGalleryComponent
    {
        /// <summary>The symbol's drop settings as stored; empty when it has none.</summary>
        public string GetCurrentDropSettings(string item)
        {
            return ToolboxComponent.ReadDropSettings(item);
        }
    }
}
