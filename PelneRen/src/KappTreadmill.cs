/*
 * Shows items in a horizontal scrolling strip that scrolls by itself while the mouse rests over
 * one of two edge areas. Entering either area starts a 30 ms timer, and leaving it stops the
 * timer. Each tick runs on the UI dispatcher and moves the ScrollViewer 10 pixels toward that
 * side.
 */
namespace PelneRen 
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Threading;
    using System.Timers;
    using System.Windows.Threading;

    public class KappTreadmill : System.Windows.Controls.ItemsControl
    {
        private Grid gridRoot;
        private ScrollViewer scroll;
        private Grid gridThumbLeft;
        private Grid gridThumbRight;

        private System.Timers.Timer scrollingTimer;

        static KappTreadmill()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(KappTreadmill), new FrameworkPropertyMetadata(typeof(KappTreadmill)));
        }

        /// <summary>
        /// Every item, even a UIElement, is wrapped in a ContentControl because
        /// IsItemItsOwnContainerOverride always returns false.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ContentControl();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return false;
        }

        public KappTreadmill()
        {
            // Elapsed fires on a thread-pool thread, which is why the handler marshals its work to
            // the dispatcher.
            scrollingTimer = new System.Timers.Timer(30);
            scrollingTimer.Elapsed += scrollingTimer_Elapsed;
        }

        private void scrollingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (scroll == null)
            {
                return;
            }

            // Left wins when both areas report mouse-over; at 10 pixels every 30 ms the strip
            // moves about 333 pixels per second.
            Dispatcher.Invoke(DispatcherPriority.Render, (Action)(()=>
            {
                if (gridThumbLeft.IsMouseOver)
                {
                    scroll.ScrollToHorizontalOffset(scroll.HorizontalOffset - 10);
                    return;
                }

                if (gridThumbRight.IsMouseOver)
                {
                    scroll.ScrollToHorizontalOffset(scroll.HorizontalOffset + 10);
                }
            }));
           
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            
            // The template must provide a Grid named LayoutRoot that holds a ScrollViewer named
            // scrollViewer and Grids named ThumbLeft and ThumbRight, all found by name.
            gridRoot = GetTemplateChild("LayoutRoot") as Grid;
            scroll = gridRoot.FindName("scrollViewer") as ScrollViewer;

            gridThumbLeft = gridRoot.FindName("ThumbLeft") as Grid;
            gridThumbLeft.MouseEnter += OnMouseEnter;
            gridThumbLeft.MouseLeave += OnMouseLeave;

            gridThumbRight = gridRoot.FindName("ThumbRight") as Grid;
            gridThumbRight.MouseEnter += OnMouseEnter;
            gridThumbRight.MouseLeave += OnMouseLeave;
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            scrollingTimer.Start();
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            scrollingTimer.Stop();
        }
    }
}
