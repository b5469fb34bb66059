namespace SVGHelper.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager _resourceMan;

        private static global::System.Globalization.CultureInfo _resourceCulture;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (_resourceMan == null)
                {
                    _resourceMan = new global::System.Resources.ResourceManager("SVGHelper.Properties.Resources", typeof(Resources).Assembly);
                }
                return _resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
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

        internal static string ErrorAddingReferences
        {
            get
            {
                return ResourceManager.GetString(global::Host.Loader.X1u6pNQsDH(6), _resourceCulture);
            }
        }

        internal static string ErrorBindingAlarms
        {
            get
            {
                return ResourceManager.GetString(global::Host.Loader.X1u6pNQsDH(52), _resourceCulture);
            }
        }

        internal static string ErrorBindingSchedulers
        {
            get
            {
                return ResourceManager.GetString(global::Host.Loader.X1u6pNQsDH(92), _resourceCulture);
            }
        }

        internal static string ErrorExportingAnimations
        {
            get
            {
                return ResourceManager.GetString(global::Host.Loader.X1u6pNQsDH(140), _resourceCulture);
            }
        }

        internal static string ErrorExportingCommands
        {
            get
            {
                return ResourceManager.GetString(global::Host.Loader.X1u6pNQsDH(192), _resourceCulture);
            }
        }

        internal static string ErrorExportingControls
        {
            get
            {
                return ResourceManager.GetString(global::Host.Loader.X1u6pNQsDH(240), _resourceCulture);
            }
        }

        internal static string ErrorExportingEntities
        {
            get
            {
                return ResourceManager.GetString(global::Host.Loader.X1u6pNQsDH(288), _resourceCulture);
            }
        }

        internal static string ErrorExportingShape
        {
            get
            {
                return ResourceManager.GetString(global::Host.Loader.X1u6pNQsDH(336), _resourceCulture);
            }
        }

        internal static string ErrorExportingSymbolLinked
        {
            get
            {
                return ResourceManager.GetString(global::Host.Loader.X1u6pNQsDH(378), _resourceCulture);
            }
        }

        internal static string ErrorTagReferenceNotValid
        {
            get
            {
                return ResourceManager.GetString(global::Host.Loader.X1u6pNQsDH(434), _resourceCulture);
            }
        }

        internal static string ErrorUpdatingAnimatedClassIDs
        {
            get
            {
                return ResourceManager.GetString(global::Host.Loader.X1u6pNQsDH(488), _resourceCulture);
            }
        }

        internal static string SvgGenerator
        {
            get
            {
                return ResourceManager.GetString(global::Host.Loader.X1u6pNQsDH(550), _resourceCulture);
            }
        }

        internal static string SvgGeneratorComment
        {
            get
            {
                return ResourceManager.GetString(global::Host.Loader.X1u6pNQsDH(578), _resourceCulture);
            }
        }

        internal static string WebHMIControlNotSupportedWarning
        {
            get
            {
                return ResourceManager.GetString(global::Host.Loader.X1u6pNQsDH(620), _resourceCulture);
            }
        }
    }
}
