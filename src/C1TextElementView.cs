/*
 * Base view for one text element in a tree of views, keeping child views linked to their parent.
 * Position is computed lazily: layout stores a function as the relative origin, so an origin can
 * depend on line fragments created after it was set. Origin adds up relative origins along the
 * parent chain. Hit-testing and navigation queries go to Content when it is another view, and
 * otherwise answer for the element itself. Size queries climb through parents to the view manager,
 * and painting recurses into children only for visible elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace C1.Silverlight.RichTextBox
{
    public abstract class C1TextElementView
    {
        List<C1TextElementView> _children = new List<C1TextElementView>();
        /// <summary>
        /// The previous origin function, so UndoRelativeOrigin can restore it.
        /// </summary>
        Func<Point> _oldDeferredRelativeOrigin;
        Func<Point> _deferredRelativeOrigin;

        protected C1TextElementView(C1RichTextViewManager viewManager, Documents.C1TextElement element)
        {
            ViewManager = viewManager;
            Element = element;
            // With Content equal to itself, the query methods answer for this element; a derived
            // view can point Content at another view.
            Content = this;
            _deferredRelativeOrigin = _oldDeferredRelativeOrigin = () => new Point(0, 0);
        }

        public C1RichTextViewManager ViewManager { get; private set; }
        public Documents.C1TextElement Element { get; private set; }
        public C1TextElementView Parent { get; private set; }

        public Point RelativeOrigin
        {
            // The function is run on every read, so the result reflects the current state of
            // whatever it captured.
            get { return DeferredRelativeOrigin(); }
        }

        internal Func<Point> DeferredRelativeOrigin
        {
            get { return _deferredRelativeOrigin; }
            // Only one earlier value is kept, so two sets in a row lose the older one.
            set
            {
                _oldDeferredRelativeOrigin = _deferredRelativeOrigin;
                _deferredRelativeOrigin = value;
            }
        }

        public Point Origin
        {
            // Example: a parent origin of (10,20) and a relative origin of (5,3) give (15,23); the
            // recursion ends at the root, whose relative origin is used as is.
            get
            {
                if (Parent != null)
                {
                    Point parentOrigin = Parent.Origin;
                    Point relativeOrigin = RelativeOrigin;
                    return new Point(relativeOrigin.X + parentOrigin.X, relativeOrigin.Y + parentOrigin.Y);
                }
                return RelativeOrigin;
            }
        }

        public Size DesiredSize { get; protected set; }
        public C1TextElementView Content { get; protected set; }

        public IEnumerable<C1TextElementView> Children
        {
            get { return _children; }
        }

        internal virtual double LineFragmentHeight
        {
            get { return DesiredSize.Height; }
        }

        internal virtual double MinimumWidth
        {
            get { return 0; }
        }

        internal virtual double PreferredWidth
        {
            get { return 0; }
        }

        internal virtual Documents.C1TextPointer GetPositionFromPoint(Point point)
        {
            if (Content == this)
                return Element.ContentStart;
            return Content.GetPositionFromPoint(point);
        }

        internal virtual Documents.C1TextElement GetElementFromPoint(Point point)
        {
            if (Content == this)
                return Element;
            return Content.GetElementFromPoint(point);
        }

        internal virtual Rect GetRectFromPosition(Documents.C1TextPointer position)
        {
            // A zero-size rectangle at the view's origin.
            if (Content == this)
                return new Rect(Origin, Origin);
            return Content.GetRectFromPosition(position);
        }

        internal virtual Documents.C1TextPointer GetPositionInNextLine(Documents.LogicalDirection dir, Documents.C1TextPointer position, float xCoord)
        {
            if (Content == this)
                return position;
            return Content.GetPositionInNextLine(dir, position, xCoord);
        }

        internal virtual C1Line GetLine(Documents.C1TextPointer position)
        {
            if (Content == this)
                return null;
            return Content.GetLine(position);
        }

        internal virtual void Layout(LayoutContext context)
        { }

        internal virtual Documents.C1TextPointer LayoutInline(C1Line line, Documents.C1TextPointer position, LayoutContext context)
        {
            // A collapsed element is laid out at (0,0), adds no fragment to the line, and is
            // skipped by returning the position just past its content end.
            if (Element.IsCollapsed)
            {
                DeferredRelativeOrigin = () => new Point(0, 0);
                Layout(context);
                return Element.ContentEnd.GetPositionAtOffset(1);
            }

            if (position == Element.ContentStart)
            {
                // A block that would start on a non-empty line forces a break and returns the
                // position unchanged, so nothing is taken from this line.
                if (line.Fragments.Count() > 0 && Element is Documents.C1Block)
                {
                    line.ForceBreak = true;
                    return position;
                }

                C1LineFragment fragment = null;
                // The lambda captures fragment, which is still null while Layout runs. Until then,
                // the origin falls back to the line's end at (line.Width, line.RelativeTop). Once
                // the fragment is assigned, the origin is the line offset plus the fragment
                // offset.
                DeferredRelativeOrigin = () => fragment == null ?
                    new Point(line.Width, line.RelativeTop) :
                    new Point(line.RelativeLeft + fragment.RelativeLeft, line.RelativeTop + fragment.RelativeTop);

                Layout(context);

                // One fragment covers the whole element, with the view's desired width and the
                // element's full content length.
                fragment = new C1LineFragment(this)
                {
                    Width = DesiredSize.Width,
                    StartOffset = 0,
                    Length = Element.ContentEnd.Offset
                };
                line.Add(fragment);
                // Block elements also force a break after themselves and are marked as able to
                // span presenters.
                line.CanSpanPresenters = line.ForceBreak = Element is Documents.C1Block;
            }

            // Positions other than the content start also skip the element entirely.
            return Element.ContentEnd.GetPositionAtOffset(1);
        }

        internal virtual Size GetChildAvailableSize(C1TextElementView child, double height)
        {
            return GetAvailableSize(height);
        }

        /// <summary>
        /// Each parent can adjust the size through the virtual GetChildAvailableSize, and the root
        /// asks the ViewManager.
        /// </summary>
        internal Size GetAvailableSize(double height)
        {
            if (Parent != null)
                return Parent.GetChildAvailableSize(this, height);
            return ViewManager.GetAvailableSize(height);
        }

        internal virtual Size GetChildContainerSize(C1TextElementView child, double height)
        {
            // A child gets its parent's container width together with its own desired height.
            Size result = GetContainerSize(height);
            result.Height = child.DesiredSize.Height;
            return result;
        }

        internal Size GetContainerSize(double height)
        {
            if (Parent == null)
            {
                var availableSize = ViewManager.GetAvailableSize(height);
                // For the root, width is the available width raised to at least the desired width,
                // or the desired width alone when the available width is unbounded. Example:
                // available 500 and desired 620 give 620.
                return new Size(availableSize.Width < double.PositiveInfinity ? Math.Max(availableSize.Width, DesiredSize.Width) : DesiredSize.Width, DesiredSize.Height);
            }
            return Parent.GetChildContainerSize(this, height);
        }

        /// <summary>
        /// Returns the Y coordinate where invalidation starts. A range that starts at or after this
        /// element's end returns the element's bottom. Otherwise the child at the range start is
        /// found, and each child from there that starts before range.End is invalidated. The result
        /// is the top of the first child visited, or Origin.Y when no child is visited.
        /// </summary>
        internal virtual double InvalidateLayout(Documents.C1TextRange range)
        {
            if (Content != this)
                return Content.InvalidateLayout(range);

            if (range.Start >= Element.ContentEnd)
                return Origin.Y + DesiredSize.Height;

            int startIndex = 0;
            if (range.Start > Element.ContentStart)
            {
                Documents.C1TextElement parent = range.Start.Element;
                if (parent == Element)
                    startIndex = range.Start.Offset;
                else
                {
                    // Climbs from the element holding the start up to the direct child of this
                    // element, whose Index selects the first child view.
                    while (parent.Parent != Element)
                        parent = parent.Parent;
                    startIndex = parent.Index;
                }
            }

            double result = Origin.Y;
            for (int i = startIndex; i < _children.Count && _children[i].Element.ContentStart < range.End; i++)
            {
                var childTop = _children[i].InvalidateLayout(range);
                if (i == startIndex)
                    result = childTop;
            }
            return result;
        }

        internal void UndoRelativeOrigin()
        {
            // Puts back the origin function that was replaced by the last set.
            _deferredRelativeOrigin = _oldDeferredRelativeOrigin;
        }

        internal void Paint(C1PaintingContext context)
        {
            // A hidden element skips painting, including all of its children.
            if (Element.Visibility == Documents.C1Visibility.Visible)
                PaintOverride(context);
        }

        internal virtual void PaintOverride(C1PaintingContext context)
        {
            foreach (var child in Children)
                child.Paint(context);
        }

        internal void PaintInline(C1PaintingContext context, C1Line line, int start, int end)
        {
            if (Element.Visibility == Documents.C1Visibility.Visible)
                PaintInlineOverride(context, line, start, end);
        }

        internal virtual void PaintInlineOverride(C1PaintingContext context, C1Line line, int start, int end)
        {
            // By default, inline painting ignores the line and fragment range and paints the whole
            // view.
            Paint(context);
        }

        internal void AddInternalChild(C1TextElementView child)
        {
            _children.Add(child);
            // The parent link lets Origin and the size queries climb the tree.
            child.Parent = this;
        }

        internal void InsertChild(int index, C1TextElementView child)
        {
            _children.Insert(index, child);
            child.Parent = this;
        }

        internal void RemoveChild(C1TextElementView child)
        {
            child.Parent = null;
            _children.Remove(child);
        }

        internal void RemoveChildAt(int index)
        {
            _children[index].Parent = null;
            _children.RemoveAt(index);
        }

        internal void ClearChildren()
        {
            foreach (var child in _children)
                child.Parent = null;
            _children.Clear();
        }

        /// <summary>
        /// Climbs from the descendant to the ancestor that is a direct child of this element and
        /// asks the ViewManager for its view. When the descendant is not under this element, the
        /// climb ends with null and null is passed to GetView.
        /// </summary>
        internal C1TextElementView FindChildView(Documents.C1TextElement descendant)
        {
            Documents.C1TextElement ancestor = descendant;
            while (ancestor != null && ancestor.Parent != Element)
                ancestor = ancestor.Parent;
            return ViewManager.GetView(ancestor);
        }
    }
}
