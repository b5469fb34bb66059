/*
 * Shows a splash panel whose close button stays locked behind a countdown. On the control's first
 * load it tries to place a control from PelneLor.dll into the splash area, optionally replaces the
 * label text, then starts a one-second DispatcherTimer. Each tick lowers the count shown on the
 * button until it reaches zero, when canClose becomes true and the button is enabled as "Close".
 * Dispose stops the timer and unhooks the tick handler, and a tick that still arrives afterwards
 * does nothing.
 */
namespace PelneLor
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.CodeDom.Compiler;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Shapes;
    using System.Windows.Threading;
    using MSZ;

    public partial class UserControl1 : UserControl, IDisposable
    {
        private DispatcherTimer timer;
        private DateTime startupTime;
        /// <summary>
        /// Stays false while the countdown runs. It becomes true once the count reaches zero, or at
        /// load when no countdown is needed.
        /// </summary>
        public bool canClose = false;
        private int waitingSec;
        private bool _isLoaded;
        private bool _isDisposed = false;

        public UserControl1(int sec, string str = null)
        {
            this.InitializeComponent();
            Loaded += (o, e) =>
            {
                // Loaded can fire again when the control is re-added to the visual tree. This flag
                // limits the DLL load and timer setup to the first time.
                if (this._isLoaded)
                {
                    return;
                }
                this._isLoaded = true;
                // Any failure while loading the DLL control is swallowed, and the splash area
                // keeps its existing content.
                try
                {
                    List<UserControl> uc = new List<UserControl>(Utilities.FindAndLoadDLL.LoadDLLs<UserControl>(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PelneLor.dll"), "PelneLor.MSZControl", false));
                    if (uc.Count > 0)
                    {
                        this.splashContent.Content = uc[0];
                    }
                }
                catch (Exception)
                {
                }
                if (str != null)
                {
                    this.evaluationLabel.FontSize = 16;
                    this.evaluationLabel.Content = str;
                }
                // The count is five times sec and drops by one per second, so sec = 2 gives a
                // 10-second wait. A zero or negative sec skips the timer and enables the button at
                // once.
                this.waitingSec = 5 * sec;
                if (this.waitingSec > 0)
                {
                    this.btnClose.Content = this.waitingSec.ToString();
                    this.startupTime = DateTime.Now;
                    this.timer = new DispatcherTimer();
                    timer.Interval = TimeSpan.FromSeconds(1);
                    this.timer.Tick += new EventHandler(this.OnTimerTick);
                    timer.Start();
                }
                else
                {
                    this.canClose = true;
                    this.btnClose.IsEnabled = true;
                    this.btnClose.Content = "Close";
                }
            };
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            // The timer is stopped on entry and restarted only while counting remains, so it halts
            // once the count reaches zero.
            this.timer.Stop();
            if (this._isDisposed)
            {
                return;
            }
            this.btnClose.Content = (--this.waitingSec).ToString();
            this.canClose = this.waitingSec <= 0;
            if (!this.canClose)
            {
                this.timer.Start();
                return;
            }
            this.btnClose.IsEnabled = true;
            this.btnClose.Content = "Close";
        }

        public string GetText()
        {
            return (string)this.evaluationLabel.Content;
        }

        public void Dispose()
        {
            if (!_isDisposed)
            {
                // The flag is set first, so repeat calls do nothing and a tick already queued
                // returns early.
                _isDisposed = true;
                if (this.timer != null)
                {
                    this.timer.Stop();
                    this.timer.Tick -= new EventHandler(this.OnTimerTick);
                    this.timer = null;
                }
            }
        }
    }
}
