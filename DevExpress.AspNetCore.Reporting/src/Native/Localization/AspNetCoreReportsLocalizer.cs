/*
 * Supplies localized reporting strings for ASP.NET Core by registering, in the static constructor,
 * a provider whose factory builds AspNetCoreReportsResLocalizer instances that read a fixed
 * resource set. The two classes reference each other: the resource localizer's constructor creates
 * a new AspNetCoreReportsLocalizer for its base, and that localizer's CreateResXLocalizer creates
 * a new resource localizer through the same factory used by the provider.
 */
using DevExpress.Utils.Localization;
using DevExpress.Web.Localization;
using DevExpress.XtraReports.Web.Localization;

namespace DevExpress.AspNetCore.Reporting.Native.Localization {
    public class AspNetCoreReportsLocalizer : DevExpress.XtraReports.Web.Localization.ASPxReportsLocalizerBase, DevExpress.XtraReports.Web.Native.ClientControls.Services.ILocalizerService {
        /// <summary>
        /// Runs once, before the first instance is created or any static member of this type is
        /// used, so the provider is already registered before any string lookup goes through this
        /// class.
        /// </summary>
        static AspNetCoreReportsLocalizer() {
            DevExpress.Utils.Localization.XtraLocalizer<ASPxReportsStringId>.SetActiveLocalizerProvider(new ASPxActiveLocalizerProvider<ASPxReportsStringId>(CreateResLocalizerInstance));
        }
        static XtraLocalizer<ASPxReportsStringId> CreateResLocalizerInstance() {
            return new AspNetCoreReportsResLocalizer();
        }
        /// <summary>
        /// Declared on this type so that calling it triggers the static constructor and registers
        /// the provider first; the lookup itself is left to the base implementation.
        /// </summary>
        public static new string GetString(ASPxReportsStringId id) {
            return ASPxReportsLocalizerBase.GetString(id);
        }

        /// <summary>
        /// Uses the same factory as the registered provider, so both paths produce the same kind of
        /// resource localizer.
        /// </summary>
        public override DevExpress.Utils.Localization.XtraLocalizer<ASPxReportsStringId> CreateResXLocalizer() {
            return CreateResLocalizerInstance();
        }
    }
    public class AspNetCoreReportsResLocalizer : ASPxResLocalizerBase<ASPxReportsStringId> {
        public AspNetCoreReportsResLocalizer() :
            base(new AspNetCoreReportsLocalizer()) {
        }
        protected override string GlobalResourceAssemblyName {
#pragma warning disable DX0019
            // Assembly searched for global resources, returned as a fixed literal.
            get { return "DevExpress.XtraReports.v19.2.Web"; }
#pragma warning restore DX0019
        }
        protected override string ResxName {
            // Base name of the resource set that holds the reporting strings.
            get { return "DevExpress.XtraReports.Web.LocalizationRes"; }
        }
    }
}
