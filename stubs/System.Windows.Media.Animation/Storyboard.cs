// Stand-in for Silverlight: a group of animations on a target. Nothing animates in the
// stand-in, so Begin and Stop only keep count of the running storyboards.
using System.Collections.Generic;

namespace System.Windows.Media.Animation
{
    public sealed class Storyboard : Timeline
    {
        private static readonly HashSet<Storyboard> _running = new HashSet<Storyboard>();

        public TimelineCollection Children { get; } = new TimelineCollection();

        /// <summary>
        /// Stand-in hook: the number of storyboards begun and not stopped.
        /// </summary>
        public static int RunningCount
        {
            get { return _running.Count; }
        }

        public static void SetTarget(Timeline element, DependencyObject value)
        {
        }

        public static void SetTargetProperty(Timeline element, PropertyPath path)
        {
        }

        public void Begin()
        {
            _running.Add(this);
        }

        public void Stop()
        {
            _running.Remove(this);
        }
    }
}
