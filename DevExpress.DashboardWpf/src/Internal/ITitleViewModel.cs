/*
 * Title bar contract: content with a template and a selector, alignment and visibility, plus
 * master filter values whose filter string and icon each carry their own Visibility, not a bool.
 */
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.DashboardWpf.Internal {
    public interface ITitleViewModel {
        object TitleContent { get; }
        DataTemplate TitleContentTemplate { get; }
        DataTemplateSelector TitleContentTemplateSelector { get; }
        HorizontalAlignment TitleAlignment { get; }
        Visibility Visibility { get; }
        object MasterFilterValues { get; }
        Visibility IsFilterStringVisible { get; }
        Visibility IsFilterIconVisible { get; }
        object DashboardViewModel { get; }
    }
}
