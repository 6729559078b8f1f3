/*
 * Hosts scrollable content in a panel that shifts each child by the negated values of two
 * caller-supplied scroll bars and clips it to its own bounds. Measure chooses whether children get
 * the available width or unlimited width, and sets the vertical bar's visibility. Arrange
 * publishes extent, viewport and scrollable sizes, and feeds them back into the bars' viewport,
 * large change and maximum. A scroll bar value change triggers only a re-arrange, while the four
 * dependency properties trigger a re-measure.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace C1.Silverlight.RichTextBox
{
    internal class ScrollPresenter : Panel
    {
        #region ** fields
        /// <summary>
        /// Set once the vertical bar has been seen collapsed during a measure; while it is set, a
        /// visible vertical bar is left visible until LayoutUpdated clears it.
        /// </summary>
        private bool _triedWithoutScroll;
        /// <summary>
        /// The bars are owned by the caller; their Value is the content offset, and their
        /// Visibility, Maximum, ViewportSize and LargeChange are written here.
        /// </summary>
        private ScrollBar _horizontalScroll, _verticalScroll;
        #endregion


        /// <summary>
        /// Both scroll bars must be non-null, because their events are subscribed immediately.
        /// </summary>
        public ScrollPresenter(ScrollBar horizontalScroll, ScrollBar verticalScroll)
        {
            _horizontalScroll = horizontalScroll;
            _verticalScroll = verticalScroll;
            _horizontalScroll.ValueChanged += (s, e) =>
            {
                InvalidateArrange();
            };
            _verticalScroll.ValueChanged += (s, e) =>
            {
                InvalidateArrange();
            };
            // Clearing the flag after each completed layout lets the next cycle collapse the
            // vertical bar again.
            LayoutUpdated += (s, e) =>
            {
                _triedWithoutScroll = false;
            };
        }


        #region ** public members

        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); }
            set { SetValue(HorizontalScrollBarVisibilityProperty, value); }
        }
        /// <summary>
        /// Each of these properties changes how content is measured, so a change invalidates
        /// measure rather than only arrange.
        /// </summary>
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty =
                DependencyProperty.Register("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility),
                typeof(ScrollPresenter), new PropertyMetadata(
                new PropertyChangedCallback((s, e) => (s as Panel).InvalidateMeasure())));

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); }
            set { SetValue(VerticalScrollBarVisibilityProperty, value); }
        }
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty =
                DependencyProperty.Register("VerticalScrollBarVisibility", typeof(ScrollBarVisibility),
                typeof(ScrollPresenter), new PropertyMetadata(
                new PropertyChangedCallback((s, e) => (s as Panel).InvalidateMeasure())));

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }
        public static readonly DependencyProperty TextWrappingProperty =
                DependencyProperty.Register("TextWrapping", typeof(TextWrapping),
                typeof(ScrollPresenter), new PropertyMetadata(
                new PropertyChangedCallback((s, e) => (s as Panel).InvalidateMeasure())));

        public TextViewMode ViewMode
        {
            get { return (TextViewMode)GetValue(ViewModeProperty); }
            set { SetValue(ViewModeProperty, value); }
        }
        public static readonly DependencyProperty ViewModeProperty =
                DependencyProperty.Register("ViewMode", typeof(TextViewMode),
                typeof(ScrollPresenter), new PropertyMetadata(
                new PropertyChangedCallback((s, e) => (s as Panel).InvalidateMeasure())));

        /// <summary>
        /// Set during arrange from the last child's RenderSize, so it stays stale until the next
        /// arrange.
        /// </summary>
        public double ExtentWidth
        {
            get;
            private set;
        }
        public double ExtentHeight
        {
            get;
            private set;
        }

        public double ScrollableWidth
        {
            get;
            private set;
        }
        public double ScrollableHeight
        {
            get;
            private set;
        }

        public double ViewportWidth
        {
            get;
            private set;
        }
        public double ViewportHeight
        {
            get;
            private set;
        }

        /// <summary>
        /// Recorded on each measure and can be infinite when the parent imposes no width.
        /// </summary>
        internal double AvailableWidth { get; private set; }

        /// <summary>
        /// Scrolls the minimum distance so r is visible, for example value 100, viewport 300, r
        /// from 350 to 450 gives value 150, while r.Left 50 gives 50.
        /// </summary>
        public void ScrollIntoView(Rect r)
        {
            if (_horizontalScroll.Value > r.Left)
            {
                _horizontalScroll.Value = r.Left;
            }
            else if (_horizontalScroll.Value < r.Right - ViewportWidth)
            {
                _horizontalScroll.Value = r.Right - ViewportWidth;
            }
            if (_verticalScroll.Value > r.Top)
            {
                _verticalScroll.Value = r.Top;
            }
            else if (_verticalScroll.Value < r.Bottom - ViewportHeight && ViewportHeight > 0)
            {
                _verticalScroll.Value = r.Bottom - ViewportHeight;
            }
        }

        #endregion


        #region ** layout

        protected override Size MeasureOverride(Size availableSize)
        {
            AvailableWidth = availableSize.Width;
            // With several children, only the last child's desired size is kept.
            Size size = new Size(0, 0);

            foreach (UIElement el in Children)
            {
                // Only wrapped text in Draft view is measured to the available width; otherwise
                // lines are never broken.
                var w = TextWrapping == TextWrapping.Wrap && ViewMode == TextViewMode.Draft
                    ? availableSize.Width
                    : double.PositiveInfinity;
                el.Measure(new Size(w, double.PositiveInfinity));
                size = el.DesiredSize;
            }

            // If the bar is collapsed it is always re-evaluated; if it is visible, it is
            // re-evaluated only when it has not been collapsed earlier in this cycle.
            _triedWithoutScroll = _triedWithoutScroll
                || _verticalScroll.Visibility == Visibility.Collapsed;
            if (!_triedWithoutScroll || _verticalScroll.Visibility == Visibility.Collapsed)
            {
                _verticalScroll.Visibility = ComputeVisibility(
                    VerticalScrollBarVisibility, availableSize.Height, size.Height);
            }

            // An infinite available size leaves the content size unchanged; otherwise the panel
            // never asks for more than it was offered.
            size.Width = Math.Min(availableSize.Width, size.Width);
            size.Height = Math.Min(availableSize.Height, size.Height);
            return size;
        }
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // Content is shifted by the scroll offsets and may extend past the panel, so anything
            // outside the arrange rect is clipped away.
            Clip = new RectangleGeometry
            {
                Rect = new Rect(new Point(), arrangeSize)
            };

            foreach (UIElement el in Children)
            {
                // A negative origin moves the content up and left by the scrolled amount.
                Point p = new Point(-_horizontalScroll.Value, -_verticalScroll.Value);
                // The child gets at least the viewport size, so short content still fills the
                // panel.
                el.Arrange(new Rect(p,
                    new Size(
                        Math.Max(el.DesiredSize.Width, arrangeSize.Width),
                        Math.Max(el.DesiredSize.Height, arrangeSize.Height))));
                ExtentWidth = el.RenderSize.Width;
                ExtentHeight = el.RenderSize.Height;
            }

            // Scrolling by one page moves exactly one viewport.
            _horizontalScroll.ViewportSize = _horizontalScroll.LargeChange = ViewportWidth = arrangeSize.Width;
            _verticalScroll.ViewportSize = _verticalScroll.LargeChange = ViewportHeight = arrangeSize.Height;

            // The horizontal bar's visibility is decided here, after the extent is known, whereas
            // the vertical bar's visibility is decided in measure.
            _horizontalScroll.Visibility = ComputeVisibility(
                HorizontalScrollBarVisibility, ViewportWidth, ExtentWidth);
            // For example, an extent of 1000 and a viewport of 400 give a maximum of 600; content
            // narrower than the viewport gives 0.
            _horizontalScroll.Maximum = ScrollableWidth = Math.Max(ExtentWidth - ViewportWidth, 0);
            _verticalScroll.Maximum = ScrollableHeight = Math.Max(ExtentHeight - ViewportHeight, 0);

            return arrangeSize;
        }

        #endregion


        #region ** private stuff

        /// <summary>
        /// Visible always shows the bar, and Auto shows it only when the content exceeds the given
        /// size; Hidden and Disabled both collapse it.
        /// </summary>
        private static Visibility ComputeVisibility(
            ScrollBarVisibility scrollVisibility, double size, double contentSize)
        {
            if (scrollVisibility == ScrollBarVisibility.Visible ||
                (scrollVisibility == ScrollBarVisibility.Auto && size < contentSize))
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        #endregion
    }
}
