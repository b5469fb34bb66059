/*
 * Extends KappOverlay with a waving animation in the overlay window that appears while a user
 * session is detected. OnLoaded creates the window through the base class, loads three frames and
 * hides the window. OnSessionUpdated then shows or hides the window when the session state
 * changes, and IsTurtorialEnabled can hold it back. A 200 ms timer steps through the frames, and
 * every change to the window or frame is marshalled onto the UI dispatcher. OverlayWindow only
 * exists after Loaded, so these members expect Loaded to have run first.
 */
namespace PelneRen
{
    using System;
    using System.ComponentModel;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using Privero.Components.Common.Dataflow;
    using Privero.Components.Common;

    public class KappTurtorialOverlay : KappOverlay
    {
        private System.Timers.Timer animationTimer;
        private BitmapImage[] animationImages;
        /// <summary>
        /// Index of the next step in the four-step frame cycle, from 0 to 3.
        /// </summary>
        private int animationCount;

        private bool _isTurtorialEnabled;

        /// <summary>
        /// Tracks whether a session is currently detected; the enabled flag is kept apart so each
        /// can change without losing the other.
        /// </summary>
        private bool isTurtorialOn = false;

        static KappTurtorialOverlay()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(KappTurtorialOverlay), new FrameworkPropertyMetadata(typeof(KappTurtorialOverlay)));
        }

        public KappTurtorialOverlay()
        {
            // The base constructor skips its own placeholder for this type, so this one is drawn
            // instead.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                if (this.GetType() == typeof(KappTurtorialOverlay))
                {
                    this.BorderBrush = new SolidColorBrush(Colors.Black);
                    this.BorderThickness = new Thickness(1, 1, 1, 1);

                    TextBlock tb1 = new TextBlock() { Text = "Turtorial", HorizontalAlignment = HorizontalAlignment.Center };
                    TextBlock tb2 = new TextBlock() { Text = "Overlay", HorizontalAlignment = HorizontalAlignment.Center };

                    Viewbox vb = new Viewbox();
                    StackPanel sp = new StackPanel();
                    sp.Children.Add(tb1);
                    sp.Children.Add(tb2);
                    vb.Child = sp;

                    base.AddChild(vb);
                }
            }

            this.animationCount = 0;
            this.animationTimer = new System.Timers.Timer(200);
            this.animationTimer.Elapsed += OnAnimationTimerElapsed;

            // Set through the wrapper while OverlayWindow is still null, so only the dependency
            // property changes here.
            IsPenetrated = false;

            _isTurtorialEnabled = true;


        }

        private void OnAnimationTimerElapsed(Object sender, ElapsedEventArgs e)
        {
            // Copied to a local so the dispatched lambda uses this tick's value. Counts 0, 1 and 2
            // show frames 0, 1 and 2; count 3 shows frame 1 again and resets, giving 0, 1, 2, 1,
            // 0, ... with one full cycle every 800 ms.
            int frameIndex = this.animationCount;
            if (frameIndex < 3)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Render, (Action)(() => 
                {
                     OverlayWindow.frame.Source = this.animationImages[frameIndex]; 
                }));
                this.animationCount = frameIndex + 1;
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Render, (Action)(() =>
                {
                    OverlayWindow.frame.Source = this.animationImages[1]; 
                }));
                this.animationCount = 0;
            }
        }

        public bool IsTurtorialEnabled
        {
            get { return _isTurtorialEnabled; }
            set 
            {
                _isTurtorialEnabled = value;
                // Three outcomes: enabled with a session shows the window and starts the
                // animation, enabled without a session hides the window, and disabled collapses
                // it.
                Dispatcher.Invoke(DispatcherPriority.Render, (Action)(() => 
                {
                    if (value && this.isTurtorialOn)
                    {
                        OverlayWindow.Visibility = System.Windows.Visibility.Visible;
                        this.animationTimer.Start();
                    }
                    else if (value && !this.isTurtorialOn)
                    {
                        OverlayWindow.Visibility = System.Windows.Visibility.Hidden;
                    }
                    else
                    {
                        OverlayWindow.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }));
            }
        }

        /// <summary>
        /// The base call creates and shows the window first; it is then hidden so nothing appears
        /// until a session is detected.
        /// </summary>
        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);

            // The three animation frames, loaded from pack resources in the assembly.
            this.animationImages = new BitmapImage[]{
                new BitmapImage(new Uri(@"pack://application:,,,/PelneRen;component/Images/privero_productdemo_frauwave1.png")),
                new BitmapImage(new Uri(@"pack://application:,,,/PelneRen;component/Images/privero_productdemo_frauwave2.png")),                                                        
                new BitmapImage(new Uri(@"pack://application:,,,/PelneRen;component/Images/privero_productdemo_frauwave3.png")),
                };
            
            this.OverlayWindow.Visibility = Visibility.Hidden;
        }

        public void OnSessionUpdated(object sender, SingleUserSessionDataFlowEventArg e)
        {
            // Only transitions act: Detected turns the tutorial on, every other state turns it
            // off, and a repeated state changes nothing.
            if (e.SesstionState == UserSessionState.Detected)
            {
                if (!this.isTurtorialOn)
                {
                    this.isTurtorialOn = true;                    
                    ChangeWindowState();
                }
            }
            else
            {
                if (this.isTurtorialOn)
                {
                    this.isTurtorialOn = false;
                    ChangeWindowState();
                }
            }
        }

        /// <summary>
        /// Showing also needs the enabled flag, while hiding and stopping the timer happen whatever
        /// that flag is; both run on the dispatcher, so this can be called from any thread.
        /// </summary>
        private void ChangeWindowState()
        {
            if (this.isTurtorialOn)
            {
                Dispatcher.Invoke(DispatcherPriority.Render, (Action)(() => 
                {
                    if (this._isTurtorialEnabled)
                    {
                        OverlayWindow.Show();
                        this.animationTimer.Start(); 
                    }
                }));
                
            }
            else
            {
                Dispatcher.Invoke(DispatcherPriority.Render, (Action)(() => 
                {
                    OverlayWindow.Hide();
                    this.animationTimer.Stop(); 
                }));
                
            }
        }
    }
}
