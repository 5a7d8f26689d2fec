/*
 * Shows a message that counts down and closes itself with a true DialogResult once Countdown
 * seconds have passed. When the window loads it records the start time and starts a thread-pool
 * Timer that ticks every second. Each tick is passed to the UI thread, raises PropertyChanged for
 * DialogMessage so the bound TextBlock reads it again, and checks whether the time is up.
 * DialogMessage formats MessageFormat with the whole seconds left, so Countdown and MessageFormat
 * must be set before the window is shown.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Ellemex.Framework.UXLibrary.Controls;
using Ellemex.Recode.Resources;

namespace Ellemex.Recode.Dialogs
{
    public partial class CountdownDialog : ToolWindow, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Thread-pool timer whose callbacks run off the UI thread, which is why OnTimer goes
        /// through the Dispatcher.
        /// </summary>
        Timer _timer;

        DateTime _startTime;

        public CountdownDialog()
        {
            InitializeComponent();
        }

        bool IsElapsed { get; set; }

        public int Countdown { get; set; }

        int TimeRemaining
        {
            get
            {
                // Clamped at zero so the message never shows a negative count: with Countdown 5,
                // after 6 s it still shows 0.
                return Math.Max(0, Countdown - TimeElapsed);
            }
        }

        int TimeElapsed
        {
            get
            {
                var elapsedTime = DateTime.Now - _startTime;
                elapsedTime = new TimeSpan(elapsedTime.Ticks);
                // The cast truncates to whole seconds, so 3.9 s counts as 3 and with Countdown 5
                // the message shows 2.
                return (int)elapsedTime.TotalSeconds;
            }
        }

        public string MessageFormat { get; set; }

        public string DialogMessage
        {
            get
            {
                return string.Format(MessageFormat, TimeRemaining);
            }
        }

        void OnTimer(object param)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => 
            {
                // IsElapsed keeps ticks that were queued before the window closed from setting
                // DialogResult a second time.
                if (!IsElapsed)
                {
                    OnPropertyChanged("DialogMessage");

                    if (TimeElapsed >= Countdown)
                    {
                        IsElapsed = true;
                        // Setting DialogResult on a window shown with ShowDialog closes it and
                        // returns true to the caller.
                        DialogResult = true;
                    }
                }
            }));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            StartCountdown();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When you want to update something, just call this. This will raise an event that something wants to be
        /// updated
        /// </summary>
        /// <param name="info">Name of property that has changed</param>
        public void OnPropertyChanged(string info)
        {
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }

        public void Dispose()
        {
            if (_timer != null)
            {
                // Nulling the field makes a second Dispose call do nothing.
                _timer.Dispose();
                _timer = null;
            }
        }

        private void root_Closed(object sender, EventArgs e)
        {
            _timer.Dispose();
        }

        void StartCountdown()
        {
            IsElapsed = false;
            _startTime = DateTime.Now;
            // A due time of 0 fires the first tick at once, then one every 1000 ms.
            _timer = new Timer(OnTimer, null, 0, 1000);
        }
    }
}
