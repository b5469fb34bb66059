/*
 * Supplies error message strings from the assembly's embedded "MpiPcAdapter.Properties.Resources"
 * resources through one shared ResourceManager, which is created on first use and then cached.
 * Each message property takes its lookup key from HashUtilities.LoadStringResource, called with
 * that property's own integer constant. It passes the key and the shared resourceCulture to
 * ResourceManager.GetString. Setting Culture therefore changes the language of every later message
 * read, and leaving it null lets ResourceManager use the current thread's UI culture.
 */
using SecureHashing;
namespace MpiPcAdapter.Properties
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Resources;

    [DebuggerNonUserCode, GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources
    {
        /// <summary>
        /// Cached manager, null until the ResourceManager getter first runs; every message property
        /// reaches it through that getter.
        /// </summary>
        private static ResourceManager resourceMan;
        /// <summary>
        /// Culture shared by all lookups; stays null unless Culture is assigned.
        /// </summary>
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                // Lazy creation, so merely loading the class reads no resources.
                if (resourceMan == null)
                {
                    // The base name must match the embedded resource's manifest name; if it does
                    // not, the failure (MissingManifestResourceException) appears only at the
                    // first GetString call, not here.
                    resourceMan = new ResourceManager("MpiPcAdapter.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                // This is static, so an assignment affects every caller's later message reads, not
                // just the caller that set it.
                resourceCulture = value;
            }
        }

        internal static string ErrorInvalidAddress
        {
            get
            {
                // The key is not written out here but comes from LoadStringResource; if no
                // resource with that key exists, GetString returns null instead of throwing.
                return ResourceManager.GetString(HashUtilities.LoadStringResource(0x9d0), resourceCulture);
            }
        }

        internal static string ErrorLoadingDriverSettings
        {
            get
            {
                // Same pattern as ErrorInvalidAddress; each property differs only in the integer
                // passed to LoadStringResource.
                return ResourceManager.GetString(HashUtilities.LoadStringResource(0x9fa), resourceCulture);
            }
        }

        internal static string IDS_ANSWERTOOSHORT
        {
            get
            {
                return ResourceManager.GetString(HashUtilities.LoadStringResource(0xa32), resourceCulture);
            }
        }

        internal static string IDS_CONNREFUSED
        {
            get
            {
                return ResourceManager.GetString(HashUtilities.LoadStringResource(0xa5a), resourceCulture);
            }
        }

        internal static string IDS_ERRDEVICEWRITE
        {
            get
            {
                return ResourceManager.GetString(HashUtilities.LoadStringResource(0xa7c), resourceCulture);
            }
        }

        internal static string IDS_ETXNOTRECEIVED
        {
            get
            {
                return ResourceManager.GetString(HashUtilities.LoadStringResource(0xaa4), resourceCulture);
            }
        }

        internal static string IDS_NAK
        {
            get
            {
                return ResourceManager.GetString(HashUtilities.LoadStringResource(0xacc), resourceCulture);
            }
        }

        internal static string IDS_PLCBCC
        {
            get
            {
                // Messages are read fresh on each access, so a Culture change takes effect on the
                // next read without rebuilding anything.
                return ResourceManager.GetString(HashUtilities.LoadStringResource(0xade), resourceCulture);
            }
        }

        internal static string IDS_RETURNEDERR
        {
            get
            {
                return ResourceManager.GetString(HashUtilities.LoadStringResource(0xaf6), resourceCulture);
            }
        }

        internal static string IDS_SERIALREADFAILED
        {
            get
            {
                return ResourceManager.GetString(HashUtilities.LoadStringResource(0xb18), resourceCulture);
            }
        }

        internal static string IDS_TOOFEWDATA
        {
            get
            {
                return ResourceManager.GetString(HashUtilities.LoadStringResource(0xb44), resourceCulture);
            }
        }

        internal static string IDS_TOOMANYCONNECTION
        {
            get
            {
                return ResourceManager.GetString(HashUtilities.LoadStringResource(0xb64), resourceCulture);
            }
        }

        internal static string IDS_UNEXPEXTEDCHARRECEIVED
        {
            get
            {
                return ResourceManager.GetString(HashUtilities.LoadStringResource(0xb92), resourceCulture);
            }
        }

        internal static string IDS_UNRECOGNIZEDANSWER
        {
            get
            {
                return ResourceManager.GetString(HashUtilities.LoadStringResource(0xbca), resourceCulture);
            }
        }

        internal static string IDS_WRITEFAILED
        {
            get
            {
                return ResourceManager.GetString(HashUtilities.LoadStringResource(0xbfa), resourceCulture);
            }
        }

        internal static string IDS_WRONGDESTINATION
        {
            get
            {
                return ResourceManager.GetString(HashUtilities.LoadStringResource(0xc1c), resourceCulture);
            }
        }

        internal static string IDS_WRONGSEQUENCE
        {
            get
            {
                return ResourceManager.GetString(HashUtilities.LoadStringResource(0xc48), resourceCulture);
            }
        }

        internal static string IDS_WRONGSOURCE
        {
            get
            {
                // Last of the message properties; adding a new message means adding a property in
                // this same shape with its own key source.
                return ResourceManager.GetString(HashUtilities.LoadStringResource(0xc6e), resourceCulture);
            }
        }
    }
}
