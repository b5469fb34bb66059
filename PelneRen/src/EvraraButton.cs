using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using EvraraCursor;
using Microsoft.Expression.Shapes;

namespace PelneRen
{
    /// <summary>
    /// Base component used throughout the Evrara UI project
    /// Using this In any button-related situation (playing, pausing e.g) is recommended.
    /// </summary>
    public class EvraraButton : ContentControl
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
        /// Ring animation wrapper which contains framework specific elements
        /// </summary>
        private Arc arcRing;

        /// <summary>
        /// True once the cursor has been snapped to the centre during the current hover
        /// </summary>
        private bool snapped;

        /// <summary>
        /// This dependency property will ensure whether the mouse follows the user iteration to the center of this element
        /// with the snapping effect
        /// </summary>
        public static readonly DependencyProperty MagnetProperty;

        /// <summary>
        /// Static constructor which registers the dependency property and the default style key
        /// </summary>
        static EvraraButton()
        {
            // A change in Magnet triggers a new parent measure and a redraw; the value itself is
            // read only in OnMouseMove.
            MagnetProperty = DependencyProperty.Register("Magnet", typeof(bool),
                typeof(EvraraButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(EvraraButton),
                new FrameworkPropertyMetadata(typeof(EvraraButton)));
        }

        public EvraraButton()
        {
            Foreground = new SolidColorBrush(Color.FromArgb(255, 27, 68, 104));
            Cursor = Cursors.None;
        }

        /// <summary>
        /// Triggered when template has been applied. Binds this element with xaml elements
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Any missing template part is swallowed here and the field stays null; OnMouseMove
            // then does nothing, but OnMouseEnter still uses image.
            try
            {
                gridRoot = GetTemplateChild("LayoutRoot") as Grid;
                Storyboard storyboard1 = gridRoot.FindResource("Storyboard1") as Storyboard;
                storyboard1.Completed += new EventHandler(OnAnimationCompleted);
                arcRing = GetTemplateChild("arcRing") as Arc;

                image = GetTemplateChild("image") as Image;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// This property handles whether the mouse will snap on top of the element when user is around.
        /// </summary>
        public bool Magnet
        {
            get
            {
                return (bool)GetValue(MagnetProperty);
            }
            set
            {
                SetValue(MagnetProperty, value);
            }
        }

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

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            snapped = false;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // Throws if the template has no Image named image.
            image.Source = CursorHelper.ActiveCursorImage;
        }

        /// <summary>
        /// Set position to image and load it with loaded active cursor. If snapping is enabled, then calculate its position so that it
        /// will snap it on top of the element as best as it can.
        /// </summary>
        /// <param name="e">Contains state information and event data associated with the mouse move event.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Without gridRoot and arcRing, neither the pointer nor the ring follows the mouse,
            // and magnet snapping is skipped as well.
            if (gridRoot != null && arcRing != null)
            {
                if (Magnet)
                {
                    // Calculate mouse in root element as a variable named mouse position
                    Point mousePos = e.GetPosition(this);

                    // Get current Cursor position as variable named cursorPos
                    CursorHelper.PONITAPI cursorPos = new CursorHelper.PONITAPI() { x = 0, y = 0 };
                    // The result is not used by the checks below; the snap relies only on mousePos
                    // and the button centre.
                    CursorHelper.GetCursorPos(ref cursorPos);

                    // Calculate the position of custom button
                    Point buttonCenterPos = PointToScreen(new Point(ActualWidth / 2,
                                                                    ActualHeight / 2));
                    // These half sizes are not used by the snap test below, which covers the whole
                    // button instead.
                    int inDistanceX = (int)(ActualWidth / 2);
                    int inDistanceY = (int)(ActualHeight / 2);

                    /*
                     * If mouse is currently iterating the area where the sticky area is, allow snapping theory trigger. Basically, Cursor will be moved
                     * towards the center of the element as best as possible in the limits of the area of the screen, when the user is inside custom button.
                     * Snapping area is defined as half of the physical dimension of the custom button
                     * IMPORTANT:: Changing the the calculation and dimensions of the snapping area. Change it here
                     */
                    if (!snapped && mousePos.X > 0 && mousePos.X < ActualWidth &&
                        mousePos.Y > 0 && mousePos.Y < ActualHeight)
                    {
                        snapped = true;
                        /*
                         * Set new cursor position (params integers)
                         */
                        CursorHelper.SetCursorPos(
                            (int)Math.Round(buttonCenterPos.X),
                            (int)Math.Round(buttonCenterPos.Y));
                    }
                }

                // Get cursor coords in relation to the root element
                Point p = e.GetPosition(gridRoot);
                // Canvas.Left and Canvas.Top take effect only if arcRing and image sit inside a
                // Canvas in the template.
                double x = p.X;
                double y = p.Y;

                // Centres the ring on the pointer, e.g. x 60 with a 40-wide ring gives a left of
                // 40.
                double x2 = x - (arcRing.ActualWidth / 2);
                double y2 = y - (arcRing.ActualHeight / 2);

                arcRing.SetValue(Canvas.LeftProperty, x2);
                arcRing.SetValue(Canvas.TopProperty, y2);

                // The image is centred by the size of ActiveCursorImage, not by the size the image
                // is drawn at.
                x2 = x - (CursorHelper.ActiveCursorImage.Width / 2);
                y2 = y - (CursorHelper.ActiveCursorImage.Height / 2);

                image.SetValue(Canvas.LeftProperty, x2);
                image.SetValue(Canvas.TopProperty, y2);
            }
        }
    }
}
