/*
 * Contract that reports through IsLayoutFixed whether an element's layout is fixed.
 */
using System.Windows;

namespace DevExpress.DashboardWpf.Internal {
	#region Export
	public interface IFixedElementViewModel {
		bool IsLayoutFixed { get; }
	}
	#endregion
}
