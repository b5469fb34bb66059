/*
 * Keeps an overlay window over a host element in the application's main window and shows bitmaps
 * pushed to it by a dataflow source. Setting Host turns the Win32 extended transparent style on or
 * off, so mouse input can pass through the overlay. Moving, resizing or double-clicking the main
 * window calls PerformSizeChange. That method copies the host's screen rectangle when the host is
 * visible; otherwise it rebuilds the rectangle from ratios saved the first time the host was
 * measured. Closing the main window closes the overlay, and closing the overlay shuts down the
 * application.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Media.Effects;
using Privero.Components.Common.Dataflow;

namespace PelneRen.OverlayWindow
{
    /// <summary>
    /// Interaction logic for KappOverlayWindow.xaml
    /// </summary>
    public partial class KappOverlayWindow : System.Windows.Window
    {

        /// <summary>
        /// Used with GWL_EXSTYLE to read, change and write back the window's extended style, so all
        /// other style bits are kept.
        /// </summary>
        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        [DllImport("user32.dll")]
        static extern int GetWindowLong(IntPtr hwnd, int index);

        /// <summary>
        /// Frees the GDI bitmap handle that loadBitmap gets from GetHbitmap.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Extended-style bit that lets mouse input fall through to the windows underneath.
        /// </summary>
        const int WS_EX_TRANSPARENT = 0x00000020;
        const int GWL_EXSTYLE = (-20);


        /// <summary>
        /// Element the overlay follows. When it is null or hidden, PerformSizeChange uses the saved
        /// ratios instead.
        /// </summary>
        KappOverlay _host;

        public KappOverlay Host
        {
            get { return _host; }
            set
            {
                this._host = value;
                // Reapplies click-through on every assignment, so assigning null clears the bit.
                // WindowInteropHelper.Handle is IntPtr.Zero until the window's HWND exists, and
                // the style calls then have no window to change.
                SetPenetrated();
            }
        }

        public KappOverlayWindow()
        {
            InitializeComponent();

            // If there is no main window, the subscription throws and the exception is swallowed,
            // so the overlay will not follow the main window at all.
            try
            {
                Application.Current.MainWindow.Closing += OnMainWindowClosing;
                Application.Current.MainWindow.SizeChanged += OnMainWindowSizeChanged;
                Application.Current.MainWindow.LocationChanged += OnMainWindowLocationChanged;
                Application.Current.MainWindow.MouseDoubleClick += OnMainWindowMouseDoubleClick;
            }
            catch (Exception) { }
        }




        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Ends the whole application, not just the overlay.
            Application.Current.Shutdown();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the overlay, which shuts down the application through OnClosed.
            if (e.Key == Key.Escape) this.Close();
        }

        public void SetPenetrated()
        {
            // The first branch ORs in 0x20; the second ANDs with its complement, so only that one
            // bit changes.
            if (this.Host != null && this.Host.IsPenetrated)
            {
                //get the hwnd of this overlay window
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                int extendedStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
                SetWindowLong(hwnd, GWL_EXSTYLE, extendedStyle | WS_EX_TRANSPARENT);
            }
            else
            {
                //get the hwnd of this overlay window
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                int extendedStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
                SetWindowLong(hwnd, GWL_EXSTYLE, extendedStyle & (~WS_EX_TRANSPARENT));
            }
        }

        /// <summary>
        /// Overlay size divided by main window size. It is captured only once, and (0,0) marks it
        /// as not yet captured.
        /// </summary>
        private Vector relativeSizeToMainWindow = new Vector(0, 0);

        /// <summary>
        /// Overlay offset from the main window's top-left corner, divided by main window size.
        /// </summary>
        private Vector relativePositionToMainWindow = new Vector(0, 0);

        private void OnMainWindowMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            PerformSizeChange();
            // Toggling Topmost raises the overlay again after the double-click brings the main
            // window forward.
            this.Topmost = false;
            this.Topmost = true;
        }

        public void OnBitmapUpdated(object sender, BitmapDataFlowEventArg e)
        {
            // Runs on the UI thread at Render priority. Invoke blocks the calling thread until the
            // frame is set.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
            {
                this.frame.Source = loadBitmap(e.BitmapData);
            }));
        }
        public static BitmapSource loadBitmap(System.Drawing.Bitmap source)
        {
            // GetHbitmap creates a separate GDI object. The finally block deletes it even if the
            // conversion throws.
            IntPtr ip = source.GetHbitmap();
            try
            {
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                                  ip, IntPtr.Zero, Int32Rect.Empty,
                                  System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(ip);
            }
        }

        private void OnMainWindowLocationChanged(object sender, EventArgs e)
        {
            PerformSizeChange();
        }

        private void OnMainWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            PerformSizeChange();
        }

        private void OnMainWindowClosing(object sender, CancelEventArgs e)
        {
            this.Close();
        }

        public void PerformSizeChange()
        {
            // A collapsed overlay is never repositioned.
            if (this.Visibility == Visibility.Collapsed) return;
            // M11 and M22 are device-pixel scale factors. At 144 DPI, M11 is 1.5, so a 300-pixel
            // span becomes 200 units.
            Matrix windowCoordinateScaling = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;

            if (this.Host != null && this.Host.IsVisible)
            {
                // substitute the size of the underlaying FE element
                Point pa = this.Host.PointToScreen(new Point(this.Host.ActualWidth, this.Host.ActualHeight));
                Point pb = this.Host.PointToScreen(new Point(0, 0));
                Vector v = pa - pb;

                pb.X = pb.X / windowCoordinateScaling.M11;
                pb.Y = pb.Y / windowCoordinateScaling.M22;

                v.X = v.X / windowCoordinateScaling.M11;
                v.Y = v.Y / windowCoordinateScaling.M22;

                this.Width = v.X;
                this.Height = v.Y;

                this.Left = pb.X;
                this.Top = pb.Y;

                // Ratios are recorded only on the first measured pass. Example: overlay width 400
                // over a scaled main width of 800 gives 0.5, and Left 300 with main Left 100 gives
                // (300-100)/800 = 0.25.
                if (this.relativeSizeToMainWindow.X == 0 && this.relativeSizeToMainWindow.Y == 0)
                {
                    Point mainWindowPos = new Point(Application.Current.MainWindow.Left, Application.Current.MainWindow.Top);
                    Vector mainWindowSize = new Vector(Application.Current.MainWindow.ActualWidth, Application.Current.MainWindow.ActualHeight);

                    mainWindowSize.X = mainWindowSize.X / windowCoordinateScaling.M11;
                    mainWindowSize.Y = mainWindowSize.Y / windowCoordinateScaling.M22;

                    relativeSizeToMainWindow.X = this.Width / mainWindowSize.X;
                    relativeSizeToMainWindow.Y = this.Height / mainWindowSize.Y;

                    relativePositionToMainWindow.X = (this.Left - mainWindowPos.X) / mainWindowSize.X;
                    relativePositionToMainWindow.Y = (this.Top - mainWindowPos.Y) / mainWindowSize.Y;
                }

                this.Topmost = false;
                this.Topmost = true;
            }
            else
            {
                // When maximized, the position ratios are applied without adding the main window's
                // Left and Top.
                if (Application.Current.MainWindow.WindowState == WindowState.Maximized)
                {
                    Vector mainWindowSize = new Vector(Application.Current.MainWindow.ActualWidth, Application.Current.MainWindow.ActualHeight);

                    mainWindowSize.X = mainWindowSize.X / windowCoordinateScaling.M11;
                    mainWindowSize.Y = mainWindowSize.Y / windowCoordinateScaling.M22;

                    this.Width = this.relativeSizeToMainWindow.X * mainWindowSize.X;
                    this.Height = this.relativeSizeToMainWindow.Y * mainWindowSize.Y;

                    this.Left = this.relativePositionToMainWindow.X * mainWindowSize.X;
                    this.Top = this.relativePositionToMainWindow.Y * mainWindowSize.Y;
                }
                else
                {
                    // Example: ratio 0.25, scaled width 1000 and main Left 100 give Left = 350. If
                    // no ratios were ever captured, the size becomes 0.
                    Point mainWindowPos = new Point(Application.Current.MainWindow.Left, Application.Current.MainWindow.Top);
                    Vector mainWindowSize = new Vector(Application.Current.MainWindow.ActualWidth, Application.Current.MainWindow.ActualHeight);

                    mainWindowSize.X = mainWindowSize.X / windowCoordinateScaling.M11;
                    mainWindowSize.Y = mainWindowSize.Y / windowCoordinateScaling.M22;

                    this.Width = this.relativeSizeToMainWindow.X * mainWindowSize.X;
                    this.Height = this.relativeSizeToMainWindow.Y * mainWindowSize.Y;

                    this.Left = this.relativePositionToMainWindow.X * mainWindowSize.X + mainWindowPos.X;
                    this.Top = this.relativePositionToMainWindow.Y * mainWindowSize.Y + mainWindowPos.Y;
                }
            }
        }
    }
}
