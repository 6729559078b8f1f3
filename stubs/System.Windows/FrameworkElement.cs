// Stand-in for Silverlight: an element with size, margin, alignment, name and parent.
namespace System.Windows
{
    /// <summary>
    /// Measure honours Margin and an explicit Width/Height and clips the desired size to the
    /// space given; Arrange gives the element at least its desired size and places it by
    /// HorizontalAlignment and VerticalAlignment.
    /// </summary>
    public class FrameworkElement : UIElement
    {
        private double _width = double.NaN;
        private double _height = double.NaN;
        private Thickness _margin;
        private VerticalAlignment _verticalAlignment = VerticalAlignment.Stretch;
        private HorizontalAlignment _horizontalAlignment = HorizontalAlignment.Stretch;
        private Size _unclippedDesiredSize;
        private EventHandler _layoutUpdated;

        /// <summary>
        /// The parent outside the visual tree, such as the Popup holding this element.
        /// </summary>
        internal DependencyObject LogicalParent;

        public string Name { get; set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        public DependencyObject Parent
        {
            get { return LogicalParent ?? VisualParent; }
        }

        public double Width
        {
            get { return _width; }
            set { SetLayoutValue(ref _width, value); }
        }

        public double Height
        {
            get { return _height; }
            set { SetLayoutValue(ref _height, value); }
        }

        public Thickness Margin
        {
            get { return _margin; }
            set { SetLayoutValue(ref _margin, value); }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return _verticalAlignment; }
            set { SetLayoutValue(ref _verticalAlignment, value); }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return _horizontalAlignment; }
            set { _horizontalAlignment = value; InvalidateArrange(); }
        }

        public double ActualWidth
        {
            get { return ActualSize.Width; }
        }

        public double ActualHeight
        {
            get { return ActualSize.Height; }
        }

        internal virtual Size ActualSize
        {
            get { return RenderSize; }
        }

        /// <summary>
        /// Raised on every listener after each layout pass, as in Silverlight.
        /// </summary>
        public event EventHandler LayoutUpdated
        {
            add
            {
                if (_layoutUpdated == null)
                {
                    LayoutManager.AddListener(this);
                }
                _layoutUpdated += value;
            }
            remove { _layoutUpdated -= value; }
        }

        internal void RaiseLayoutUpdated()
        {
            if (_layoutUpdated != null)
            {
                _layoutUpdated(this, EventArgs.Empty);
            }
        }

        public virtual void OnApplyTemplate()
        {
        }

        protected virtual Size MeasureOverride(Size availableSize)
        {
            return new Size();
        }

        protected virtual Size ArrangeOverride(Size finalSize)
        {
            return finalSize;
        }

        /// <summary>
        /// Only Width, Height and Margin shape the measure here; unlike Silverlight, there are no
        /// MinWidth, MaxWidth, MinHeight or MaxHeight bounds on the size.
        /// </summary>
        internal override Size MeasureCore(Size availableSize)
        {
            double marginWidth = _margin.Left + _margin.Right;
            double marginHeight = _margin.Top + _margin.Bottom;
            Size size = MeasureOverride(new Size(
                double.IsNaN(_width) ? Math.Max(0, availableSize.Width - marginWidth) : _width,
                double.IsNaN(_height) ? Math.Max(0, availableSize.Height - marginHeight) : _height));
            _unclippedDesiredSize = new Size(double.IsNaN(_width) ? size.Width : _width, double.IsNaN(_height) ? size.Height : _height);
            return new Size(
                Math.Max(0, Math.Min(availableSize.Width, _unclippedDesiredSize.Width + marginWidth)),
                Math.Max(0, Math.Min(availableSize.Height, _unclippedDesiredSize.Height + marginHeight)));
        }

        /// <summary>
        /// Sizes and offsets are used unrounded here, unlike Silverlight, which by default rounds
        /// layout to whole pixels (UseLayoutRounding).
        /// </summary>
        internal override void ArrangeCore(Rect finalRect)
        {
            double width = Math.Max(0, finalRect.Width - _margin.Left - _margin.Right);
            double height = Math.Max(0, finalRect.Height - _margin.Top - _margin.Bottom);
            Size size = new Size(
                !double.IsNaN(_width) ? _width : _horizontalAlignment == HorizontalAlignment.Stretch ? Math.Max(width, _unclippedDesiredSize.Width) : _unclippedDesiredSize.Width,
                !double.IsNaN(_height) ? _height : _verticalAlignment == VerticalAlignment.Stretch ? Math.Max(height, _unclippedDesiredSize.Height) : _unclippedDesiredSize.Height);
            double top = _verticalAlignment == VerticalAlignment.Bottom ? height - size.Height
                : _verticalAlignment == VerticalAlignment.Center ? (height - size.Height) / 2 : 0;
            double left = _horizontalAlignment == HorizontalAlignment.Right ? width - size.Width
                : _horizontalAlignment == HorizontalAlignment.Center ? (width - size.Width) / 2 : 0;
            RenderSize = ArrangeOverride(size);
            VisualOffset = new Point(finalRect.X + _margin.Left + left, finalRect.Y + _margin.Top + top);
        }
    }
}
