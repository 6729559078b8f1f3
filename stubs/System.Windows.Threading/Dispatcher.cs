// Stand-in for Silverlight: the queue of work for the UI thread.
using System.Collections.Generic;

namespace System.Windows.Threading
{
    /// <summary>
    /// There is no message loop: a caller (a test, or a host program) runs one with ProcessQueue.
    /// </summary>
    public sealed class Dispatcher
    {
        internal static readonly Dispatcher Current = new Dispatcher();
        private readonly Queue<Action> _queue = new Queue<Action>();

        private Dispatcher()
        {
        }

        public void BeginInvoke(Action a)
        {
            _queue.Enqueue(a);
        }

        /// <summary>
        /// Stand-in hook, one turn of the message loop: runs the queued actions (also those they
        /// queue), then a layout pass over the root visual.
        /// </summary>
        public void ProcessQueue()
        {
            while (_queue.Count > 0)
            {
                _queue.Dequeue()();
            }
            LayoutManager.UpdateLayout(null);
        }
    }
}
