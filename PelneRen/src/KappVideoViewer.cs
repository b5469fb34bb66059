/*
 * Plays a video through a templated MediaElement, with a play/pause toggle button and a stop
 * button. OnApplyTemplate wires the named template parts and starts playback, pausing at once
 * unless AutoStart is set. The private IsPlaying flag follows the player's state and swaps the
 * visibility of the play and pause grids; each handler that changes playback also updates it. At
 * the end of the media it rewinds, and it keeps playing only when Loop is set.
 */
namespace PelneRen
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
	

    public class KappVideoViewer : System.Windows.Controls.Control
    {
        private EvraraNavigationButton btn1;
        private EvraraNavigationButton btn2;
        
        private Grid gridPlay;
        private Grid gridPause;

        private MediaElement mee;

        private bool _isPlaying;
        public static readonly DependencyProperty SourceProperty;
        public static readonly DependencyProperty AutoStartProperty;
        public static readonly DependencyProperty LoopProperty;

        static KappVideoViewer()
        {
            SourceProperty = DependencyProperty.Register("Source", typeof(Uri), typeof(KappVideoViewer),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

            AutoStartProperty = DependencyProperty.Register("AutoStart", typeof(bool), typeof(KappVideoViewer),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

            LoopProperty = DependencyProperty.Register("Loop", typeof(bool), typeof(KappVideoViewer),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(KappVideoViewer), new FrameworkPropertyMetadata(typeof(KappVideoViewer)));
        }

        public KappVideoViewer()
        {
            // Set as a local value, so it takes precedence over style setters for Foreground.
            Foreground = new SolidColorBrush(Color.FromArgb(255, 27, 68, 104));
        }

        /// <summary>
        /// Expects the template parts btn1, btn2, mee, gridPlay and gridPause.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Grid layoutRoot = GetTemplateChild("LayoutRoot") as Grid;
            btn1 = GetTemplateChild("btn1") as EvraraNavigationButton;
            btn1.Click += OnPlayClick;
            btn2 = GetTemplateChild("btn2") as EvraraNavigationButton;
            btn2.Click += OnStopClick;
            mee = GetTemplateChild("mee") as MediaElement;
            gridPlay = GetTemplateChild("gridPlay") as Grid;
            gridPause = GetTemplateChild("gridPause") as Grid;

            
            mee.MediaEnded += OnMediaEnded;
            mee.MediaOpened += OnMediaOpened;
            // Play then Pause, when AutoStart is false, opens the media and holds it paused;
            // AutoStart is read only here, so changing it later has no effect.
            mee.Play();

            if (!AutoStart)
            {
                mee.Pause();
                IsPlaying = false;                
            }
            else
            {
                IsPlaying = true;
            }
        }
        private void OnMediaEnded(object sender, RoutedEventArgs e)
        {
            // Rewind, Stop and Play restart from zero; without Loop the media is paused again at
            // the start and the play grid is shown.
            mee.Position = TimeSpan.Zero;
            mee.Stop();
            mee.Play();

            if (!Loop)
            {
                mee.Pause();
                IsPlaying = false;        
            }
        }

        private void OnMediaOpened(object sender, RoutedEventArgs e)
        {
        }      

        /// <summary>
        /// Pauses when playing and plays otherwise, then flips the flag so the icons match.
        /// </summary>
        private void OnPlayClick(object sender, EventArgs e)
        {
            if (IsPlaying)
            {
                mee.Pause();
            }
            else
            {
                mee.Play();
            }
            IsPlaying = !IsPlaying;
        }
        private void OnStopClick(object sender, EventArgs e)
        {
            // The same reset sequence as the end of media without Loop: back to zero and paused.
            mee.Position = TimeSpan.Zero;
            mee.Stop();
            mee.Play();
            mee.Pause();
            IsPlaying = false;
        }

        /// <summary>
        /// True shows gridPause and hides gridPlay, false the reverse; the null checks let it run
        /// before the template parts are found.
        /// </summary>
        private bool IsPlaying
        {
            get { return _isPlaying; }
            set
            {
                _isPlaying = value;
                if (gridPlay != null)
                {
                    gridPlay.Visibility = value ? Visibility.Hidden : Visibility.Visible;
                }
                if (gridPause != null)
                {
                    gridPause.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                }
            }
        }

        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public bool AutoStart
        {
            get { return (bool)GetValue(AutoStartProperty); }
            set { SetValue(AutoStartProperty, value); }
        }

        public bool Loop
        {
            get { return (bool)GetValue(LoopProperty); }
            set { SetValue(LoopProperty, value); }
        }
    }
}
