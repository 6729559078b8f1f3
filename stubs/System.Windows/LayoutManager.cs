// Stand-in for Silverlight: the layout pass that Silverlight runs on its own between frames.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;

namespace System.Windows
{
    /// <summary>
    /// Keeps the invalidated elements and lays them out, shallowest first, with the size or
    /// rectangle they had last; a root is measured at its own Width/Height (or unbounded) and
    /// arranged at its desired size. Then LayoutUpdated is raised on every listener, and the pass
    /// repeats while the handlers invalidate more (a bounded number of times).
    /// </summary>
    internal static class LayoutManager
    {
        private static readonly HashSet<UIElement> _dirty = new HashSet<UIElement>();
        private static readonly List<WeakReference<FrameworkElement>> _listeners = new List<WeakReference<FrameworkElement>>();

        internal static void Invalidate(UIElement element)
        {
            // A parentless element is laid out through the parent it gets later, unless it is a root.
            if (element.VisualParent != null || element == Application.Current.RootVisual || element is FrameworkElement fe && fe.Parent is Popup)
            {
                _dirty.Add(element);
            }
        }

        /// <summary>
        /// A new root visual: invalid elements of earlier trees are forgotten.
        /// </summary>
        internal static void NewRoot(UIElement root)
        {
            _dirty.Clear();
            if (root != null)
            {
                root.InvalidateMeasure();
            }
        }

        internal static void Clean(UIElement element)
        {
            if (!element.MeasureDirty && !element.ArrangeDirty)
            {
                _dirty.Remove(element);
            }
        }

        internal static void Detach(UIElement element)
        {
            _dirty.Remove(element);
        }

        internal static void AddListener(FrameworkElement element)
        {
            _listeners.Add(new WeakReference<FrameworkElement>(element));
        }

        internal static void UpdateLayout(UIElement start)
        {
            UIElement startRoot;
            if (start != null)
            {
                start.GetRootOffset(out startRoot);
                _dirty.Add(startRoot);
            }
            else
            {
                startRoot = null;
            }
            for (int round = 0; round < 10; round++)
            {
                if (!LayOut(startRoot))
                {
                    break;
                }
                RaiseLayoutUpdated();
            }
        }

        private static bool LayOut(UIElement startRoot)
        {
            bool any = false;
            for (int guard = 0; guard < 10000; guard++)
            {
                UIElement element = _dirty.Where(e => IsLive(e, startRoot)).OrderBy(e => e.MeasureDirty ? 0 : 1).ThenBy(Depth).FirstOrDefault();
                if (element == null)
                {
                    break;
                }
                any = true;
                _dirty.Remove(element);
                if (element.VisualParent != null && (element.MeasureDirty && !element.Measured || element.PreviousFinalRect == null))
                {
                    // Never laid out: its parent lays it out.
                    element.VisualParent.InvalidateMeasure();
                }
                else if (element.VisualParent == null)
                {
                    FrameworkElement root = element as FrameworkElement;
                    element.Measure(root == null ? new Size(double.PositiveInfinity, double.PositiveInfinity)
                        : new Size(double.IsNaN(root.Width) ? double.PositiveInfinity : root.Width, double.IsNaN(root.Height) ? double.PositiveInfinity : root.Height));
                    element.Arrange(new Rect(new Point(), element.DesiredSize));
                }
                else if (element.MeasureDirty)
                {
                    // Measured now, arranged after every measure is done.
                    element.Measure(element.PreviousAvailableSize);
                    if (element.ArrangeDirty)
                    {
                        _dirty.Add(element);
                    }
                }
                else
                {
                    element.Arrange(element.PreviousFinalRect.Value);
                }
            }
            return any;
        }

        private static bool IsLive(UIElement element, UIElement startRoot)
        {
            UIElement root;
            element.GetRootOffset(out root);
            Popup popup = root is FrameworkElement fe ? fe.Parent as Popup : null;
            return root == startRoot || root == Application.Current.RootVisual || popup != null && popup.IsOpen;
        }

        private static int Depth(UIElement element)
        {
            int depth = 0;
            for (UIElement e = element.VisualParent; e != null; e = e.VisualParent)
            {
                depth++;
            }
            return depth;
        }

        private static void RaiseLayoutUpdated()
        {
            _listeners.RemoveAll(r => !r.TryGetTarget(out _));
            foreach (WeakReference<FrameworkElement> reference in _listeners.ToList())
            {
                FrameworkElement element;
                if (reference.TryGetTarget(out element))
                {
                    element.RaiseLayoutUpdated();
                }
            }
        }
    }
}
