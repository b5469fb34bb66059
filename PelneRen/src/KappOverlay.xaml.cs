/*
 * Hosts content whose visible part lives in a separate KappOverlayWindow, which is created and
 * shown when the control first loads. In the designer it draws a bordered placeholder instead and
 * never creates a window. The IsPenetrated flag is stored as a dependency property and, when set
 * through its wrapper, is also pushed to the window once one exists.
 */
namespace PelneRen
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using PelneRen.OverlayWindow;
	

    public class KappOverlay : ContentControl
    {
        /// <summary>
        /// Defaults to true; changing it re-measures the parent and re-renders.
        /// </summary>
        public static readonly DependencyProperty IsPenetratedProperty;

        static KappOverlay()
        {
            IsPenetratedProperty = DependencyProperty.Register("IsPenetrated", typeof(bool), typeof(KappOverlay), 
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(KappOverlay), new FrameworkPropertyMetadata(typeof(KappOverlay)));
        }

        public KappOverlayWindow OverlayWindow
        {
            get;
            private set;
        }
        public KappOverlay()
        {
            Width = 240;
            Height = 180;
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                // The exact type check lets subclasses such as KappTurtorialOverlay draw their own
                // placeholder instead of this one.
                if (this.GetType() == typeof(KappOverlay))
                {
                    this.BorderBrush = new SolidColorBrush(Colors.Black);
                    this.BorderThickness = new Thickness(1, 1, 1, 1);

                    TextBlock tb1 = new TextBlock() { Text = "Overlay", HorizontalAlignment = HorizontalAlignment.Center };
                    TextBlock tb2 = new TextBlock() { Text = "Window", HorizontalAlignment = HorizontalAlignment.Center };

                    Viewbox vb = new Viewbox();
                    StackPanel sp = new StackPanel();
                    sp.Children.Add(tb1);
                    sp.Children.Add(tb2);
                    vb.Child = sp;

                    base.AddChild(vb);
                }
            }
            else
            {               
                Loaded += OnLoaded;
            }
        }
        /// <summary>
        /// Runs on every Loaded event; the null check keeps one window for the control's lifetime,
        /// while Show, Host and PerformSizeChange are repeated each time.
        /// </summary>
        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (OverlayWindow == null)
            {
                OverlayWindow = new KappOverlayWindow();
            }
            OverlayWindow.Show();
            OverlayWindow.Host = this;
            OverlayWindow.PerformSizeChange();
        }

        public bool IsPenetrated
        {
            get { return (bool)this.GetValue(IsPenetratedProperty); }
            // Bindings, styles and XAML set the value through SetValue directly and skip this
            // wrapper, so only code that assigns the property reaches SetPenetrated; any exception
            // from that call is discarded.
            set
            {
                this.SetValue(IsPenetratedProperty, value);
                try
                {
                    if (OverlayWindow != null)
                    {
                        OverlayWindow.SetPenetrated();
                    }
                }
                catch (Exception) { }
            }
        }
    }
}
