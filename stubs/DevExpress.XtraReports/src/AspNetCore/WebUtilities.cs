// Stand-in for the DevExpress web and utility helpers the reporting glue calls (DevExpress.Utils
// (+.Url, .Localization), DevExpress.Web.Internal, DevExpress.Web.Localization, DevExpress.Web
// .Resources(.Native), and the report wizard's resource marker). JSON is written with Newtonsoft;
// localization texts are read from the .resources the given assemblies hold (the stand-in ships
// none, so the set is empty); no CLDR culture data is held, so its JSON is empty.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using DevExpress.Utils.Localization;
using Newtonsoft.Json;

namespace DevExpress.Utils
{
    public static class Guard
    {
        public static void ArgumentIsNotNullOrEmpty(string value, string name)
        {
            if (string.IsNullOrEmpty(value))
                throw new ArgumentException("The value cannot be null or empty.", name);
        }
    }

    /// <summary>Resolves the urls a report names (images, subreports) to files or addresses.</summary>
    public abstract class UrlResolver
    {
        public abstract string Resolve(string url);
    }
}

namespace DevExpress.Utils.Url
{
    /// <summary>Resolves relative urls against a base url.</summary>
    public class RelativeUrlResolver : UrlResolver
    {
        private readonly string baseUrl;

        public RelativeUrlResolver(string baseUrl)
        {
            this.baseUrl = baseUrl;
        }

        public override string Resolve(string url) => Uri.TryCreate(url, UriKind.Absolute, out _) ? url : baseUrl.TrimEnd('/', '\\') + "/" + url.TrimStart('/', '\\', '~');
    }

    /// <summary>Resolves relative urls to files under a folder.</summary>
    public class FileUrlResolver : UrlResolver
    {
        private readonly string basePath;

        public FileUrlResolver(string basePath)
        {
            this.basePath = basePath;
        }

        public override string Resolve(string url) => Uri.TryCreate(url, UriKind.Absolute, out _) || basePath == null ? url : System.IO.Path.Combine(basePath, url.TrimStart('/', '\\', '~'));
    }
}

namespace DevExpress.Utils.Localization
{
    /// <summary>Gives the localizer of a string-id enum.</summary>
    public abstract class ActiveLocalizerProvider<T> where T : struct
    {
        public abstract XtraLocalizer<T> GetActiveLocalizer();
    }

    /// <summary>The texts of a string-id enum; the active localizer is the provider's.</summary>
    public abstract class XtraLocalizer<T> where T : struct
    {
        private static ActiveLocalizerProvider<T> provider;

        public static XtraLocalizer<T> Active => provider?.GetActiveLocalizer();

        public static void SetActiveLocalizerProvider(ActiveLocalizerProvider<T> value)
        {
            provider = value;
        }

        public virtual string GetLocalizedString(T id) => id.ToString();

        public abstract XtraLocalizer<T> CreateResXLocalizer();
    }
}

namespace DevExpress.Web.Localization
{
    /// <summary>The localizer made (once) by the factory given.</summary>
    public class ASPxActiveLocalizerProvider<T> : ActiveLocalizerProvider<T> where T : struct
    {
        private readonly Lazy<XtraLocalizer<T>> localizer;

        public ASPxActiveLocalizerProvider(Func<XtraLocalizer<T>> create)
        {
            localizer = new Lazy<XtraLocalizer<T>>(create);
        }

        public override XtraLocalizer<T> GetActiveLocalizer() => localizer.Value;
    }

    /// <summary>Texts from a .resources file of an assembly, else from the embedded localizer.</summary>
    public abstract class ASPxResLocalizerBase<T> : XtraLocalizer<T> where T : struct
    {
        private readonly XtraLocalizer<T> embedded;

        protected ASPxResLocalizerBase(XtraLocalizer<T> embedded)
        {
            this.embedded = embedded;
        }

        protected abstract string GlobalResourceAssemblyName { get; }

        protected abstract string ResxName { get; }

        public override string GetLocalizedString(T id)
        {
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == GlobalResourceAssemblyName);
            string text = null;
            try
            {
                text = assembly == null ? null : new ResourceManager(ResxName, assembly).GetString(id.ToString());
            }
            catch (MissingManifestResourceException)
            {
            }
            return text ?? embedded.GetLocalizedString(id);
        }

        public override XtraLocalizer<T> CreateResXLocalizer() => this;
    }
}

namespace DevExpress.XtraReports.Web.Localization
{
    public enum ASPxReportsStringId
    {
    }

    /// <summary>The web reporting's texts, through the active localizer.</summary>
    public abstract class ASPxReportsLocalizerBase : XtraLocalizer<ASPxReportsStringId>
    {
        public static string GetString(ASPxReportsStringId id) => Active?.GetLocalizedString(id) ?? id.ToString();
    }
}

namespace DevExpress.Web.Internal
{
    public class JSONOptions
    {
        public JSONOptions(bool encodeHtml, bool skipNulls, bool quoteNames)
        {
        }

        public bool UseDoubleQuotesMark { get; set; } = true;
    }

    public static class HtmlConvertor
    {
        public static void ToJSON(StringBuilder builder, IDictionary dictionary, JSONOptions options)
        {
            string json = JsonConvert.SerializeObject(dictionary);
            builder.Append(options.UseDoubleQuotesMark ? json : json.Replace("\\\"", "\u0001").Replace('"', '\'').Replace("\u0001", "\\\""));
        }
    }

    public static class CryptographicRandomGuid
    {
        public static Guid GenerateNew()
        {
            byte[] bytes = new byte[16];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);
            return new Guid(bytes);
        }
    }
}

namespace DevExpress.Web.Resources
{
    /// <summary>The culture data the client's globalization library reads: none is held here.</summary>
    public static class CldrDataUtils
    {
        public static string GetCldrDataJson(string cultureName, string twoLetterISOLanguageName) => "[]";

        public static string GetSupplementalJson() => "{}";
    }
}

namespace DevExpress.Web.Resources.Native
{
    /// <summary>A .resources file (by its base name) of an assembly.</summary>
    public class ResourceFileInfo
    {
        public ResourceFileInfo(string path, Assembly assembly)
        {
            Path = path;
            Assembly = assembly;
        }

        public string Path { get; }

        public Assembly Assembly { get; }
    }

    public class LocalizationFilesSet : IEnumerable<ResourceFileInfo>
    {
        private readonly ResourceFileInfo[] files;

        public LocalizationFilesSet(Type resFinder, ResourceFileInfo[] files)
        {
            this.files = files;
        }

        public IEnumerator<ResourceFileInfo> GetEnumerator() => ((IEnumerable<ResourceFileInfo>)files).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class LocalizationGenerator
    {
        /// <summary>The texts of the files (for the culture) that the filter keeps; a file the
        /// assembly does not hold adds nothing.</summary>
        public static Dictionary<string, string> CreateLocalizationSet(IEnumerable<ResourceFileInfo> files, CultureInfo culture, Func<DictionaryEntry, ResourceFileInfo, bool> filter)
        {
            Dictionary<string, string> texts = new Dictionary<string, string>();
            foreach (ResourceFileInfo file in files)
            {
                ResourceSet set;
                try
                {
                    set = new ResourceManager(file.Path, file.Assembly).GetResourceSet(culture, true, true);
                }
                catch (MissingManifestResourceException)
                {
                    continue;
                }
                foreach (DictionaryEntry entry in set)
                {
                    if (entry.Value is string text && filter(entry, file))
                        texts[(string)entry.Key] = text;
                }
            }
            return texts;
        }
    }
}

namespace DevExpress.AspNetCore.Resources.Localization.XtraReports.Extensions.Wizards.Localization
{
    /// <summary>Marks the assembly holding the report wizard's texts.</summary>
    public class ResFinder
    {
    }
}
