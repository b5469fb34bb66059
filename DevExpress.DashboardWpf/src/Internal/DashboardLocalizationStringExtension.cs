/*
 * XAML markup extension that resolves a localized string for the given id through the static
 * localizer Instance each time the markup is evaluated.
 */
using System;
using System.Windows.Markup;
using DevExpress.Mvvm.Native;

namespace DevExpress.DashboardWpf.Internal {
    public class DashboardLocalizationStringExtension : MarkupExtension {
        readonly string id;

        /// <summary>
        /// Settable only within this assembly, so it must be assigned before any markup using this
        /// extension is evaluated.
        /// </summary>
        public static IDashboardLocalizer Instance { get; internal set; }

        public DashboardLocalizationStringExtension(string id) {
            this.id = id;
        }
        public override object ProvideValue(IServiceProvider serviceProvider) {
            return Instance.Return(x => x.GetString(id), () => null);
        }
    }
}
