/*
 * Backs one presenter control of a view manager and places painted elements on that presenter's
 * canvas. Measure stores the available size and asks the view manager for a size. Paint(viewport)
 * runs a paint pass only when no layout is pending, and the view manager calls back into
 * Paint(left, top, clip, element) for each element to show. Elements that the pass did not paint
 * are then removed from the canvas. NeedsLayout and _needsRepaint carry state between these calls,
 * so a pending layout blocks painting until a measure clears it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace C1.Silverlight.RichTextBox
{
    public class C1RichTextPresenterSource
    {
        /// <summary>
        /// Exists only during a Paint(viewport) pass and records the elements placed in it; while
        /// it is null, the element overload of Paint does nothing.
        /// </summary>
        private Dictionary<UIElement, bool> _paintedElements;
        /// <summary>
        /// Rising z-index within one pass, so later-painted elements draw on top of earlier ones.
        /// </summary>
        private int _paintOrder;
        private bool _needsRepaint = true;

        internal C1RichTextPresenterSource(C1RichTextViewManager viewManager, int index)
        {
            Index = index;
            ViewManager = viewManager;            
            NeedsLayout = true;            
        }

        public int Index { get; private set; }
        public C1RichTextViewManager ViewManager { get; private set; }
        internal C1RichTextPresenter Instance { get; set; }
        internal Size AvailableSize { get; set; }
        /// <summary>
        /// Vertical offset of this presenter, subtracted from each painted element's top so the
        /// element sits relative to this presenter.
        /// </summary>
        internal double Top { get; set; }
        internal bool NeedsLayout { get; set; }

        internal void Dispose()
        {
            ViewManager = null;
        }

        internal Size Measure(Size availableSize)
        {
            var oldSize = AvailableSize;
            AvailableSize = availableSize;
            // When the size changes and there are several presenters, an empty size is returned
            // without asking the view manager, and NeedsLayout stays true for a later measure.
            if (oldSize != AvailableSize)
            {
                NeedsLayout = true;
                if (ViewManager != null && !ViewManager.SinglePresenter)
                    return new Size();
            }
            _needsRepaint = true;
            if (ViewManager != null)
            {
                // NeedsLayout tells the view manager whether to lay out again; it is cleared once
                // the measure has run.
                var size = ViewManager.PresenterMeasure(this, NeedsLayout);
                NeedsLayout = false;
                return size;
            }
            return new Size();
        }

        internal void SchedulePaint()
        {
            _needsRepaint = true;
            if (Instance != null)
            {
                Instance.InvalidateArrange();
            }
        }

        internal void Paint(Rect viewport)
        {
            // With layout pending, every presenter of the manager is re-measured and nothing is
            // painted; _needsRepaint stays set for the next pass.
            if (NeedsLayout && ViewManager != null)
            {
                foreach (var s in ViewManager.Presenters)
                {
                    if (s.Instance != null)
                    {
                        s.Instance.InvalidateMeasure();
                    }
                }
                return;
            }
            else if (ViewManager != null && Instance != null && Instance.Content != null && _needsRepaint && viewport.Width > 0 && viewport.Height > 0)
            {
                _paintedElements = new Dictionary<UIElement, bool>();
                _paintOrder = 0;
                ViewManager.Paint(this, viewport);
                // The children are copied into a list first because they are removed during the
                // loop.
                foreach (var e in Instance.Content.Children.ToList())
                {
                    if (!_paintedElements.ContainsKey(e))
                    {
                        Instance.Content.Children.Remove(e);
                    }
                }
                _paintedElements = null;
            }
            // Also reached when painting was skipped, for example with a zero-sized viewport, so
            // the request is dropped until SchedulePaint or Measure sets it again.
            _needsRepaint = false;
        }

        internal void LayoutUpdated()
        {
            if (ViewManager != null)
            {
                ViewManager.PresenterLayoutUpdated();
            }
        }

        internal void Paint(double left, double top, bool clip, UIElement element)
        {
            if (Instance != null && Instance.Content != null && _paintedElements != null)
            {
                if (clip)
                {
                    // The clip is set in the element's own coordinates so that it equals the
                    // presenter's area; with left 10, top 500 and Top 400, offsetY is 100 and the
                    // clip runs from (-10,-100) to (width-10, height-100).
                    double offsetY = top - Top;
                    element.Clip = new RectangleGeometry { Rect = new Rect(new Point(-left, -offsetY), new Point(Instance.DesiredSize.Width - left, Instance.DesiredSize.Height - offsetY)) };
                }
                element.SetValue(Canvas.ZIndexProperty, _paintOrder++);
                element.SetValue(Canvas.LeftProperty, left);
                element.SetValue(Canvas.TopProperty, top - Top);
                if (!Instance.Content.Children.Contains(element))
                {
                    // An element can have only one visual parent, so it is removed from any other
                    // panel before being added here.
                    var parent = VisualTreeHelper.GetParent(element) as Panel;
                    if (parent != null)
                    {
                        parent.Children.Remove(element);
                    }
                    Instance.Content.Children.Add(element);
                }
                _paintedElements[element] = true;
              }
            }

        internal void InvalidateMeasure()
        {
            NeedsLayout = true;
            if (Instance != null)
            {
                Instance.InvalidateMeasure();
            }
        }
    }
}
