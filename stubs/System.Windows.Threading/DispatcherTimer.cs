// Stand-in for Silverlight: a timer that ticks on the UI thread.
using System.Collections.Generic;

namespace System.Windows.Threading
{
    /// <summary>
    /// Time does not pass by itself: a caller moves it on with Elapse.
    /// </summary>
    public class DispatcherTimer
    {
        private static readonly List<DispatcherTimer> _running = new List<DispatcherTimer>();
        private TimeSpan _elapsed;

        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public bool IsEnabled
        {
            get { return _running.Contains(this); }
        }

        public void Start()
        {
            _elapsed = TimeSpan.Zero;
            if (!IsEnabled)
            {
                _running.Add(this);
            }
        }

        public void Stop()
        {
            _running.Remove(this);
        }

        /// <summary>
        /// Stand-in hook: lets the given time pass; each running timer whose interval is reached
        /// ticks once.
        /// </summary>
        public static void Elapse(TimeSpan time)
        {
            foreach (DispatcherTimer timer in _running.ToArray())
            {
                timer._elapsed += time;
                if (timer.IsEnabled && timer._elapsed >= timer.Interval)
                {
                    timer._elapsed = TimeSpan.Zero;
                    if (timer.Tick != null)
                    {
                        timer.Tick(timer, EventArgs.Empty);
                    }
                }
            }
        }
    }
}
