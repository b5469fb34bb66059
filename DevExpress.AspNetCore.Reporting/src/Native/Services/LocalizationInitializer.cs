/*
 * Builds the localized string set for the reporting client controls. CreateFileSet lists resource
 * files from the provider's finder types, followed by a fixed group of printing, chart, gauge,
 * utility and expression-editor resources. GetLocalization loads them for the current UI culture
 * through a filter, and GetLocalizationJson writes that dictionary as a JSON object under
 * "messages".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using DevExpress.XtraReports.Web.Native.ClientControls;
using DevExpress.XtraReports.Web.Native.ClientControls.Services;

namespace DevExpress.AspNetCore.Reporting.Native.Services {
    public static class LocalizationInitializer {
        public static Dictionary<string, string> GetLocalization(ILocalizationInfoProvider localizationInfoProvider) {
            Type rootResFinder = localizationInfoProvider.GetRootPropertyResFinder();
            // The culture is CurrentUICulture at call time, so the result follows the culture of
            // the calling thread.
            return DevExpress.Web.Resources.Native.LocalizationGenerator.CreateLocalizationSet(CreateFileSet(localizationInfoProvider), System.Globalization.CultureInfo.CurrentUICulture,
                (localizationItem, file) => {
                    // The cast assumes every resource key is a string.
                    var key = (string)localizationItem.Key;
                    // Keeps every entry from files other than the root PropertyNamesRes; from that
                    // root file it keeps only keys starting, by ordinal comparison, with
                    // DevExpress.XtraReports or DevExpress.XtraPrinting. For example,
                    // "DevExpress.XtraPrinting.Foo" there is kept, "System.Foo" there is dropped,
                    // and "System.Foo" in any other file is kept.
                    return (rootResFinder.Namespace + ".PropertyNamesRes") != file.Path ||
                        (key.StartsWith("DevExpress.XtraReports", StringComparison.Ordinal) || key.StartsWith("DevExpress.XtraPrinting", StringComparison.Ordinal));
                }
            );
        }
        internal static IEnumerable<DevExpress.Web.Resources.Native.ResourceFileInfo> CreateFileSet(ILocalizationInfoProvider localizationInfoProvider) {
            Type dataType = localizationInfoProvider.GetRootPropertyResFinder();
            Type[] typesProperties = localizationInfoProvider.GetPropertyResFinderSuite();
            Type[] typesLocalizations = localizationInfoProvider.GetLocalizationResFinderSuite();
            // Order of the result: root property names, the property suites, the localization
            // suites, then the fixed group.
            return LocalizationFilesEnumerator(dataType, typesProperties, typesLocalizations).Concat(new DevExpress.Web.Resources.Native.LocalizationFilesSet(typeof(DevExpress.DataAccess.ResFinder), new[] {
                    new DevExpress.Web.Resources.Native.ResourceFileInfo("DevExpress.Data.Printing.LocalizationRes", typeof(DevExpress.Data.ResFinder).Assembly),

                    new DevExpress.Web.Resources.Native.ResourceFileInfo("DevExpress.XtraReports.Web.Localization.Charts.Designer.LocalizationRes", typeof(DevExpress.XtraReports.Web.ResFinder).Assembly),

                    new DevExpress.Web.Resources.Native.ResourceFileInfo("DevExpress.XtraReports.Web.Localization.XtraGauges.Presets.LocalizationRes", typeof(DevExpress.XtraReports.Web.ResFinder).Assembly),

                    new DevExpress.Web.Resources.Native.ResourceFileInfo("DevExpress.XtraReports.Web.Localization.DevExpress.Utils.UI.LocalizationRes", typeof(DevExpress.XtraReports.Web.ResFinder).Assembly),

                    new DevExpress.Web.Resources.Native.ResourceFileInfo("DevExpress.DataAccess.ExpressionEditor.LocalizationRes", typeof(DevExpress.DataAccess.ResFinder).Assembly)
            }));
        }
        /// <summary>
        /// A lazy iterator: nothing is built until enumeration, and null arrays throw only then. A
        /// finder type in namespace A.B yields "A.B.PropertyNamesRes" or "A.B.LocalizationRes".
        /// </summary>
        private static IEnumerable<DevExpress.Web.Resources.Native.ResourceFileInfo> LocalizationFilesEnumerator(Type dataType, IEnumerable<Type> typesProperties, Type[] typesLocalizations) {
            yield return new DevExpress.Web.Resources.Native.ResourceFileInfo(dataType.Namespace + ".PropertyNamesRes", dataType.Assembly);
            foreach (Type type in typesProperties)
                yield return new DevExpress.Web.Resources.Native.ResourceFileInfo(type.Namespace + ".PropertyNamesRes", type.Assembly);
            foreach (Type type in typesLocalizations)
                yield return new DevExpress.Web.Resources.Native.ResourceFileInfo(type.Namespace + ".LocalizationRes", type.Assembly);
        }
        public static string GetLocalizationJson(ILocalizationInfoProvider localizationInfoProvider, IEncodingService encodingService) {
            var contentBuilder = new System.Text.StringBuilder();
            var stringWriter = new DevExpress.XtraReports.Web.Native.ClientControls.JsJsonObjectGenerator(contentBuilder, encodingService);
            // Close ends the generated object, so the builder is read only after it.
            stringWriter.AppendDictionary("messages", GetLocalization(localizationInfoProvider)).Close();
            return contentBuilder.ToString();
        }
    }
}
