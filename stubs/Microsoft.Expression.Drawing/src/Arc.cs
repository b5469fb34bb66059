// Stand-in for the Blend SDK's Microsoft.Expression.Shapes.Arc: a plain shape that outlines its
// render size as an ellipse (a renderer is not rebuilt; WPF does not run here).
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Microsoft.Expression.Shapes
{
    public sealed class Arc : Shape
    {
        protected override Geometry DefiningGeometry
        {
            get { return new EllipseGeometry(new Rect(RenderSize)); }
        }
    }
}
