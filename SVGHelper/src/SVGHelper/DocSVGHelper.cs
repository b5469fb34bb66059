/*
 * Wraps a screen document for SVG work. The constructor captures the document, a copy of the
 * visible HMI screen control names and four tag strings from the application settings. Dispose
 * later empties the held collections and drops the XML references. The static ImportSVGTagUsed
 * works without an instance: it builds a file path from the document's folder and title and reads
 * an SVGHelperList from that file. Save reports the _isModified flag.
 */
using DocumentManager.ComponentService;
using ScreenSettings;
using SVGHelper.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Utilities;



namespace SVGHelper
{
    /// <summary>
    /// Dispose releases no handles; it only empties collections and drops XML node references so
    /// they can be garbage collected.
    /// </summary>
    public class DocSVGHelper : IDisposable
    {
        #region Constructor
        /// <summary>
        /// Entity reference map entries; emptied by Dispose along with the other collections it
        /// clears.
        /// </summary>
        private OPCUAEntityReferenceMapList entityReferenceMapList = new OPCUAEntityReferenceMapList();
        private int localID;
        private Dictionary<string, string> _OPCUAReferenceNames = new Dictionary<string, string>();
        private Dictionary<string, string> _animatedClasses = new Dictionary<string, string>();
        private List<string> _svgTypesReferences = new List<string>();
        private Dictionary<string, string> _brushes = new Dictionary<string, string>();
        private Dictionary<string, string> _urlBrushes = new Dictionary<string, string>();
        private Dictionary<string, string> _urlScreenEntity = new Dictionary<string, string>();
        private Dictionary<string, string> _clipedImages = new Dictionary<string, string>();
        private Dictionary<string, string> _urlScreenControl = new Dictionary<string, string>();
        private Dictionary<string, string> _referenceMappings = new Dictionary<string, string>();
        private string _animatedClassStyles;
        private List<string> _multipleURLBrushes = new List<string>();
        private Dictionary<string, string> _idBinding = new Dictionary<string, string>();
        private List<string> _visibleHMIScreenControls = new List<string>();
        

        private XmlNode _symbolContent = null;

        private XmlDocument _xml;

        private ScreenDocument _document;
        /// <summary>
        /// These four readonly tags are read once from Settings.Default in the constructor, so
        /// changing the settings later does not affect a helper that already exists.
        /// </summary>
        private readonly string _projectSymbolTag;
        private readonly string _symbolTag;
        private readonly string _symbolStyleTag;
        private readonly string _baseStyleTag;
        private IDocument _iDocument = null;
        private XmlElement _svgRoot;

        private XmlNode _rootSequence;

        private List<string> _symbolClassIDs = new List<string>();

        private bool _isModified;


        /// <summary>
        /// Creates a helper for a screen document, reading the symbol and style tags from the settings.
        /// </summary>
        public DocSVGHelper(ScreenDocument screenDocument, List<string> visibleHMIScreenControls, Dictionary<string, string> eumap, string cssPrefix)
        {
            _projectSymbolTag = Settings.Default.ProjectSymbolTag;
            _symbolTag = Settings.Default.SymbolTag;
            _symbolStyleTag = Settings.Default.SymbolStyleTag;
            _baseStyleTag = Settings.Default.BaseStyleTag;
            _document = screenDocument;
            if (visibleHMIScreenControls != null)
            {
                // AddRange copies the names into the helper's own list, so later edits to the
                // caller's list are not seen here and Dispose's Clear leaves the caller's list
                // intact; a null argument just leaves this list empty.
                _visibleHMIScreenControls.AddRange(visibleHMIScreenControls);
            }
        }
        #endregion
        #region Public methods


        /// <summary>
        /// Useful to import EntityReferences (tags) used from an svg document
        /// </summary>
        /// <param name="document">The SVGDocument</param>
        /// <returns>An SVGHelperList that contains all the references used and some additional information</returns>
        public static SVGHelperList ImportSVGTagUsed(ScreenDocument document)
        {
            string directoryName;
            // The do/while(false) body runs exactly once; break leaves it early when a directory
            // name was found.
            do
            {
                // A null document yields an empty SVGHelperList and no file lookup.
                if (document == null)
                {
                    return new SVGHelperList();
                }
                directoryName = Path.GetDirectoryName(document.FullPath);
                // GetDirectoryName returns null for a null or root path; the empty string used
                // then makes Path.Combine return only the file name, which resolves against the
                // current working directory.
                if (directoryName != null)
                {
                    break;
                }
                directoryName = "";
            } while (false);
            // For example, a title of Main and an extension setting of .xml would give Main.xml in
            // the screen file's folder.
            var fileName = document.Title + Settings.Default.EntityReferenceExportExtension;
            return XmlHelper.ImportFromFile<SVGHelperList>(Path.Combine(directoryName, fileName), document.Title);
        }

        public bool Save(string fullPath)
        {
            return _isModified;
        }

        /// <summary>
        /// Releases the collections and XML nodes held by this helper
        /// </summary>
        public void Dispose()
        {
            {
                // Calling Dispose twice has no further effect, since clearing an empty collection
                // or reassigning null changes nothing.
                _symbolContent = null;
                _OPCUAReferenceNames.Clear();
                _visibleHMIScreenControls.Clear();

                _brushes.Clear();
                entityReferenceMapList.Clear();
                _svgRoot = null;
                _rootSequence = null;
                _xml = null;
                _urlScreenEntity.Clear();
                _animatedClasses.Clear();
                return;
            }
        }
        #endregion
        
        
    }
}
