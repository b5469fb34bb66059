using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace CommonControls
{
    /// <summary>
    /// A busy spinner: a ring of dots, fading from the first to the last, that turns while the
    /// control is visible.
    /// </summary>
    public class CircularProgressBar : UserControl
    {
        private const int Dots = 10;
        private const double Radius = 20;
        private const double DotSize = 8;
        private readonly RotateTransform rotation = new RotateTransform(0, Radius, Radius);

        public CircularProgressBar()
        {
            Canvas ring = new Canvas { Width = 2 * Radius, Height = 2 * Radius, RenderTransform = rotation };
            for (int i = 0; i < Dots; i++)
            {
                double angle = 2 * Math.PI * i / Dots;
                Ellipse dot = new Ellipse { Width = DotSize, Height = DotSize, Fill = Brushes.SteelBlue, Opacity = 1.0 - (double)i / Dots };
                Canvas.SetLeft(dot, Radius + (Radius - DotSize / 2) * Math.Sin(angle) - DotSize / 2);
                Canvas.SetTop(dot, Radius - (Radius - DotSize / 2) * Math.Cos(angle) - DotSize / 2);
                ring.Children.Add(dot);
            }
            Content = new Viewbox { Child = ring };
            IsVisibleChanged += (sender, e) => Spin((bool)e.NewValue);
        }

        private void Spin(bool on)
        {
            DoubleAnimation turn = on ? new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1))) { RepeatBehavior = RepeatBehavior.Forever } : null;
            rotation.BeginAnimation(RotateTransform.AngleProperty, turn);
        }
    }
}
