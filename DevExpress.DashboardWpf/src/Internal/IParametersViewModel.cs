/*
 * Picks a DataTemplate for a parameter view model, given a ParametersTemplateSelector.
 */
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.DashboardWpf.Internal {
	public interface IParametersViewModel {
		DataTemplate SelectTemplate(ParametersTemplateSelector selector, object parameterViewModel);
	}
}
