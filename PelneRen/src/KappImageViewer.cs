/*
 * Declares a templated control with no behaviour of its own; its whole look comes from the default
 * style keyed to its type.
 */
namespace PelneRen
{
    using System.Windows;
    using System.Windows.Controls;
	

    public class KappImageViewer : System.Windows.Controls.Control
    {
        static KappImageViewer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(KappImageViewer), new FrameworkPropertyMetadata(typeof(KappImageViewer)));
        }

        public KappImageViewer()
        {
            
        }      
    }
}
