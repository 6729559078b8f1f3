// Stand-in for Silverlight: the base of visual elements, with measure, arrange and the visual parent.
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace System.Windows
{
    /// <summary>
    /// Measure and Arrange run again only when the element was invalidated or is given another
    /// size or rectangle. Invalid elements are laid out by the next layout pass (LayoutManager).
    /// </summary>
    public class UIElement : DependencyObject
    {
        private Visibility _visibility;
        private bool _inMeasure;
        internal bool MeasureDirty = true;
        internal bool ArrangeDirty = true;
        internal bool Measured;
        internal Size PreviousAvailableSize;
        internal Rect? PreviousFinalRect;

        /// <summary>
        /// The visual parent (a panel, or a control holding its template root).
        /// </summary>
        internal UIElement VisualParent;

        /// <summary>
        /// The top-left corner in the parent's coordinates, set by Arrange.
        /// </summary>
        internal Point VisualOffset;

        public Size DesiredSize { get; private set; }
        public Size RenderSize { get; internal set; }
        public Geometry Clip { get; set; }
        public Effect Effect { get; set; }
        public bool IsHitTestVisible { get; set; } = true;
        public event System.Windows.Input.MouseButtonEventHandler MouseRightButtonDown;

        internal void RaiseMouseRightButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            if (MouseRightButtonDown != null)
            {
                MouseRightButtonDown(this, e);
            }
        }

        /// <summary>
        /// Mouse input goes to this element until the capture is released.
        /// </summary>
        public bool CaptureMouse()
        {
            System.Windows.Input.InputManager.Captured = this;
            return true;
        }

        public void ReleaseMouseCapture()
        {
            if (System.Windows.Input.InputManager.Captured == this)
            {
                System.Windows.Input.InputManager.Captured = null;
            }
        }

        /// <summary>
        /// A collapsed element measures and arranges to an empty size.
        /// </summary>
        public Visibility Visibility
        {
            get { return _visibility; }
            set { SetLayoutValue(ref _visibility, value); }
        }

        public void Measure(Size availableSize)
        {
            if (!MeasureDirty && Measured && availableSize == PreviousAvailableSize)
            {
                return;
            }
            PreviousAvailableSize = availableSize;
            MeasureDirty = false;
            Measured = true;
            Size old = DesiredSize;
            _inMeasure = true;
            DesiredSize = _visibility == Visibility.Collapsed ? new Size() : MeasureCore(availableSize);
            _inMeasure = false;
            // As in Silverlight, a new desired size measured outside the parent's own measure
            // makes the parent measure again.
            if (DesiredSize != old && VisualParent != null && !VisualParent._inMeasure)
            {
                VisualParent.InvalidateMeasure();
            }
            LayoutManager.Clean(this);
        }

        public void Arrange(Rect finalRect)
        {
            if (MeasureDirty)
            {
                Measure(Measured ? PreviousAvailableSize : new Size(finalRect.Width, finalRect.Height));
            }
            if (!ArrangeDirty && finalRect == PreviousFinalRect)
            {
                return;
            }
            PreviousFinalRect = finalRect;
            ArrangeDirty = false;
            if (_visibility == Visibility.Collapsed)
            {
                RenderSize = new Size();
            }
            else
            {
                ArrangeCore(finalRect);
            }
            LayoutManager.Clean(this);
        }

        internal virtual Size MeasureCore(Size availableSize)
        {
            return new Size();
        }

        internal virtual void ArrangeCore(Rect finalRect)
        {
            RenderSize = new Size(finalRect.Width, finalRect.Height);
            VisualOffset = new Point(finalRect.X, finalRect.Y);
        }

        /// <summary>
        /// Stores a value that decides the size; only a change invalidates measure.
        /// </summary>
        internal void SetLayoutValue<T>(ref T field, T value)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                InvalidateMeasure();
            }
        }

        /// <summary>
        /// Marks the element for measure and arrange by the next layout pass.
        /// </summary>
        public void InvalidateMeasure()
        {
            MeasureDirty = true;
            InvalidateArrange();
        }

        public void InvalidateArrange()
        {
            ArrangeDirty = true;
            LayoutManager.Invalidate(this);
        }

        /// <summary>
        /// Runs a layout pass over the root visual and over this element's tree at once.
        /// </summary>
        public void UpdateLayout()
        {
            LayoutManager.UpdateLayout(this);
        }

        /// <summary>
        /// A translation by the arranged offsets; throws when the two elements have no common root.
        /// A null visual means the root of this element's tree.
        /// </summary>
        public GeneralTransform TransformToVisual(UIElement visual)
        {
            UIElement root;
            Point from = GetRootOffset(out root);
            Point to = new Point();
            if (visual != null)
            {
                UIElement visualRoot;
                to = visual.GetRootOffset(out visualRoot);
                if (visualRoot != root)
                {
                    throw new ArgumentException("The elements are not in the same visual tree.", "visual");
                }
            }
            return new TranslateTransform { X = from.X - to.X, Y = from.Y - to.Y };
        }

        internal Point GetRootOffset(out UIElement root)
        {
            Point offset = new Point();
            root = this;
            for (UIElement e = this; e != null; e = e.VisualParent)
            {
                offset.X += e.VisualOffset.X;
                offset.Y += e.VisualOffset.Y;
                root = e;
            }
            return offset;
        }
    }
}
