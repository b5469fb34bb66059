using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using EvraraCursor;

namespace PelneRen
{
    /// <summary>
    /// Evrara navigation buttons are custom controls which are used to navigate between pages in an application.
    /// Can be used to navigate backwards, forwards, up, down or merely close the application.
    /// </summary>
    public class EvraraNavigationButton : ContentControl
    {
        /// <summary>
        /// gridRoot contains the outmost Grid where all the other UI-elements are placed in
        /// </summary>
        private Grid gridRoot;

        /// <summary>
        /// Image of pointer, one active cursor is placed inside this element
        /// </summary>
        private Image image;

        /// <summary>
        /// activeFrame is used to animate opacity, when the cursor is on top of the button
        /// </summary>
        private DoubleKeyFrame activeFrame;

        /// <summary>
        /// inactiveFrame is used to animate opacity, when the cursor is removed from top of the button
        /// </summary>
        private DoubleKeyFrame inactiveFrame;

        /// <summary>
        /// InactiveOpacityProperty is a dependency property which holds opacity value when the element is inactive
        /// </summary>
        public static readonly DependencyProperty InactiveOpacityProperty;

        /// <summary>
        /// ActiveOpacityProperty is a dependency property which holds opacity value when the element is active
        /// </summary>
        public static readonly DependencyProperty ActiveOpacityProperty;

        /// <summary>
        /// NavigationButtonIconProperty is a dependency property which handles which Icon is currently being animated
        /// When this value changes, the control updates its layout according to the current value
        /// </summary>
        public static readonly DependencyProperty NavigationButtonIconProperty;

        /// <summary>
        /// Static constructor which registers the dependency properties and the default style key
        /// </summary>
        static EvraraNavigationButton()
        {
            // Used as the opacity of the inactive keyframe once the template is applied; 0.3 when
            // not set.
            InactiveOpacityProperty = DependencyProperty.Register("InactiveOpacity", typeof(double), typeof(EvraraNavigationButton),
                new FrameworkPropertyMetadata(0.3d));

            // Used as the opacity of the active keyframe once the template is applied; 0.7 when
            // not set.
            ActiveOpacityProperty = DependencyProperty.Register("ActiveOpacity", typeof(double), typeof(EvraraNavigationButton),
                new FrameworkPropertyMetadata(0.7d));

            NavigationButtonIconProperty = DependencyProperty.Register("NavigationButtonIcon", typeof(NavigationButtonIconEnum),
                typeof(EvraraNavigationButton), new FrameworkPropertyMetadata(NavigationButtonIconEnum.Close));

            // Makes the control look up its template in a style keyed by its own type, which is
            // where LayoutRoot, image and the storyboards must come from.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(EvraraNavigationButton),
                new FrameworkPropertyMetadata(typeof(EvraraNavigationButton)));
        }

        /// <summary>
        /// Default constructor which sets this control with specific values
        /// </summary>
        public EvraraNavigationButton()
        {
            // Fixed brush with alpha 255, red 27, green 68, blue 104; a Foreground set later on
            // the instance replaces it.
            Foreground = new SolidColorBrush(Color.FromArgb(255, 27, 68, 104));
            // The system pointer is hidden because the template's image element stands in for it.
            Cursor = Cursors.None;
            // This overrides the registered default of Close, so a new button shows no icon until
            // NavigationButtonIcon is set.
            NavigationButtonIcon = NavigationButtonIconEnum.None;
        }

        /// <summary>
        /// Triggered when template has been applied. Binds this element with xaml elements
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            
            // The template must contain a Grid named LayoutRoot holding a Storyboard1 resource; if
            // either is absent the next lines throw, because this part is not wrapped in the try
            // blocks below.
            gridRoot = GetTemplateChild("LayoutRoot") as Grid;
            Storyboard storyboard1 = gridRoot.FindResource("Storyboard1") as Storyboard;
            // Click is raised only when Storyboard1 finishes, so the click animation always plays
            // in full before listeners hear of it.
            storyboard1.Completed += new EventHandler(OnAnimationCompleted);

            image = GetTemplateChild("image") as Image;

            // A missing keyframe or a bad resource is swallowed here, and the button then keeps
            // the opacity written in the template.
            try
            {
                // Get Active opacity keyframe
                DoubleAnimationUsingKeyFrames daukf = storyboard1.Children.Where(c => c is DoubleAnimationUsingKeyFrames && c.Name == "activeFrame").
                FirstOrDefault() as DoubleAnimationUsingKeyFrames;

                // Only the first keyframe of the animation named activeFrame is rewritten; any
                // later keyframes keep their template values.
                if (daukf != null)
                {
                    // FirstOrDefault in storyboard -> get value from keyframe at start (Time="00:00:00")
                    activeFrame = daukf.KeyFrames[0];
                    // The current property value is pushed into the template now, because a value
                    // set before the template was applied could not reach the keyframe at that
                    // time.
                    activeFrame.Value = ActiveOpacity;
                }
            }
            catch (Exception) { }
            // A separate try block keeps a failure on Storyboard2 from undoing the active keyframe
            // that was already set.
            try
            {
                // Get Inactive opacity keyframe
                Storyboard storyboard2 = gridRoot.FindResource("Storyboard2") as Storyboard;
                DoubleAnimationUsingKeyFrames daukf = storyboard2.Children.Where(c => c is DoubleAnimationUsingKeyFrames && c.Name == "inactiveFrame").
                FirstOrDefault() as DoubleAnimationUsingKeyFrames;

                if (daukf != null)
                {
                    // FirstOrDefault in storyboard -> get value from keyframe at start (Time="00:00:00")
                    inactiveFrame = daukf.KeyFrames[0];
                    // The first keyframe of the animation named inactiveFrame takes
                    // InactiveOpacity, in the same way as the active one.
                    inactiveFrame.Value = InactiveOpacity;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// InactiveOpacity is used to maintain opacity value when the element is inactive
        /// </summary>
        public double InactiveOpacity
        {
            get
            {
                return (double)GetValue(InactiveOpacityProperty);
            }
            set
            {
                SetValue(InactiveOpacityProperty, value);
                // A keyframe is updated only when it is set through this wrapper; a binding or
                // style that sets the dependency property directly skips this step and leaves the
                // keyframe unchanged.
                if (inactiveFrame != null)
                {
                    // The keyframe is null before the template is applied; OnApplyTemplate copies
                    // the value across at that point.
                    inactiveFrame.Value = value;
                }
            }
        }

        /// <summary>
        /// ActiveOpacity is used to used to maintain opacity value when the element is active
        /// </summary>
        public double ActiveOpacity
        {
            get
            {
                return (double)GetValue(ActiveOpacityProperty);
            }
            set
            {
                SetValue(ActiveOpacityProperty, value);
                // As with InactiveOpacity, only sets made through this setter reach the live
                // keyframe.
                if (activeFrame != null)
                {
                    activeFrame.Value = value;
                }
            }
        }

        /// <summary>
        /// NavigationButtonIcon is used to maintain enumerator of which Icon is animating
        /// </summary>
        public NavigationButtonIconEnum NavigationButtonIcon
        {
            get
            {
                return (NavigationButtonIconEnum)GetValue(NavigationButtonIconProperty);
            }
            set
            {
                SetValue(NavigationButtonIconProperty, value);
            }
        }

        /// <summary>
        /// IconRotation holds a rotation value for the Icon.
        /// </summary>
        private double IconRotation { get; set; }

        /// <summary>
        /// Custom event to render user intented events
        /// </summary>
        public event EventHandler Click;

        /// <summary>
        /// Triggers when Storyboard 1 has been completed and raises Click event to notify that the click effect is over
        /// </summary>
        /// <param name="sender">Contains a reference to the object that raised the event.</param>
        /// <param name="e">Contains state information and event data associated with the event.</param>
        private void OnAnimationCompleted(object sender, EventArgs e)
        {
            if (Click != null)
            {
                Click.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Set mouse coords to image's coords
        /// </summary>
        /// <param name="e">Contains state information and event data associated with the mouse enter event.</param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // Assumes the template was applied and holds an Image named image; otherwise this
            // throws a null reference exception.
            image.Source = CursorHelper.ActiveCursorImage;

            if (gridRoot != null)
            {
                Point p = e.GetPosition(gridRoot);
                double x = p.X;
                double y = p.Y;

                // Margin that puts the pointer image's top-left corner so the image sits centred
                // in the grid, e.g. a 100-wide grid and a 32-wide image gives 50 - 16 = 34.
                double centerX = (gridRoot.ActualWidth / 2) - (CursorHelper.ActiveCursorImage.Width / 2);
                double centerY = (gridRoot.ActualHeight / 2) - (CursorHelper.ActiveCursorImage.Height / 2);

                image.Margin = new Thickness(centerX, centerY, 0, 0);

                // The translation moves the centred image to the point of entry, e.g. entering at
                // x 10 in a 100-wide grid gives 10 - 50 = -40.
                image.RenderTransform = new TransformGroup
                {
                    Children = new TransformCollection
                        {
                            new TranslateTransform(x - (gridRoot.ActualWidth / 2),
                                                    y - (gridRoot.ActualHeight / 2))
                        }
                };
                image.Visibility = Visibility.Visible;

                // Storyboard3 is run against gridRoot on every entry, so each hover replays it
                // from the beginning.
                Storyboard storyboard3 = gridRoot.FindResource("Storyboard3") as Storyboard;
                storyboard3.Begin(gridRoot);
            }
        }
    }

    /// <summary>
    /// The parameter picks the icon group: "close", "arrow" or "arrowHead". Any other parameter,
    /// and the None icon, give Collapsed.
    /// </summary>
    [ValueConversion(typeof(NavigationButtonIconEnum), typeof(Visibility))]
    public class VisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Converts visibility property to false of input enumerator doesn't exist
        /// </summary>
        /// <param name="value">NavigationButtonIconEnum</param>
        /// <param name="targetType">Visibility</param>
        /// <param name="parameter">Parameter for different styles and enumeration lists</param>
        /// <param name="culture">The culture information of the client computer</param>
        /// <returns>Visibility for enabling/disabling UIElement values</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A direct cast, so a null or non-enum value throws here instead of falling back to
            // Collapsed.
            NavigationButtonIconEnum navigationButtonIconEnum = (NavigationButtonIconEnum)value;

            switch (parameter as string)
            {
                case "close":
                    switch (navigationButtonIconEnum)
                    {
                        case NavigationButtonIconEnum.Close:
                            return Visibility.Visible;
                    }
                    return Visibility.Collapsed;

                case "arrow":
                    switch (navigationButtonIconEnum)
                    {
                        case NavigationButtonIconEnum.ArrowLeft:
                        case NavigationButtonIconEnum.ArrowRight:
                        case NavigationButtonIconEnum.ArrowUp:
                        case NavigationButtonIconEnum.ArrowDown:
                            return Visibility.Visible;
                    }
                    return Visibility.Collapsed;

                case "arrowHead":
                    switch (navigationButtonIconEnum)
                    {
                        case NavigationButtonIconEnum.ArrowHeadLeft:
                        case NavigationButtonIconEnum.ArrowHeadRight:
                        case NavigationButtonIconEnum.ArrowHeadUp:
                        case NavigationButtonIconEnum.ArrowHeadDown:
                            return Visibility.Visible;
                    }
                    return Visibility.Collapsed;

                default:
                    return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Converting back not supported
        /// </summary>
        /// <param name="value">Visibility</param>
        /// <param name="targetType">NavigationButtonIconEnum</param>
        /// <param name="parameter">NavigationButtonIconEnum</param>
        /// <param name="culture">The culture information of the client computer</param>
        /// <returns>null</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion is one-way; this binding must not be used in TwoWay mode.
            return null;
        }
    }
}
