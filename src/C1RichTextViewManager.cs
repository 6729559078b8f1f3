/*
 * Keeps a view object for every element of a rich-text document and uses that view tree to answer
 * hit-testing, caret and line queries, to lay out the content and to paint it across a vertical
 * stack of presenters. Setting Document builds the view tree and subscribes to the document's
 * change events. On TextChanging the affected layout is invalidated while the old views still
 * exist. On PreviewTextChanged the view tree is resynchronized and the presenters are rescheduled.
 * Layout validity is tracked both as a text position and as a height, and queries call
 * AssertLayout so that layout runs only when the requested area is stale. Presenters are added or
 * removed after layout so that their stacked heights cover the content.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;

using C1.Silverlight.RichTextBox.Documents;
using ElementCollection = C1.Silverlight.RichTextBox.Documents.C1ElementCollection<C1.Silverlight.RichTextBox.Documents.C1TextElement>;
using System.Windows.Controls.Primitives;
using System.Net.Browser;

namespace C1.Silverlight.RichTextBox
{
    public sealed class C1RichTextViewManager : IDisposable
    {
        /// <summary>
        /// Filled by CreateView. Entries are dropped for removed elements at the end of
        /// SynchronizeViewTree and cleared when Document is replaced, so GetView returns null for
        /// any element outside the current tree.
        /// </summary>
        private Dictionary<C1TextElement, C1TextElementView> _views = new Dictionary<C1TextElement, C1TextElementView>();
        /// <summary>
        /// Ordered top to bottom, and each presenter's Top is the sum of the heights above it. The
        /// constructor adds the first presenter, and PresenterLayoutUpdated never removes the last
        /// remaining one.
        /// </summary>
        private ObservableCollection<C1RichTextPresenterSource> _presenters = new ObservableCollection<C1RichTextPresenterSource>();
        /// <summary>
        /// Keyed by exact runtime type. CreateView walks up the base types, so an unlisted subclass
        /// uses the entry of its nearest registered ancestor.
        /// </summary>
        private Dictionary<Type, Func<C1TextElement, C1TextElementView>> _viewTypes;

        private C1Document _document;

        /// <summary>
        /// Content above this height is laid out. InvalidateUpToHeight only lowers it and
        /// ValidateLayout only raises it.
        /// </summary>
        private double _maxValidHeight = double.PositiveInfinity;
        /// <summary>
        /// Layout is valid up to and including this position, and null means no position is valid.
        /// </summary>
        private C1TextPointer _maxValidPosition;
        /// <summary>
        /// Holds ranges whose height invalidation is postponed until ApplyDeferredInvalidateLayout.
        /// The lambdas tell the list how to build a range from two pointers and how to read its
        /// ends.
        /// </summary>
        private RangeList<C1TextRange, C1TextPointer> _deferredInvalidateLayout = new RangeList<C1TextRange, C1TextPointer>(
            (s, e) => new C1TextRange(s, e), r => r.Start, r => r.End);

        public C1RichTextViewManager()
        {
            InitializeViewTypes();
            // At least one presenter has to exist before any document is set, because
            // InvalidatePresenters, GetAvailableSize and PresenterLayoutUpdated read its first or
            // last entry.
            _presenters.Add(new C1RichTextPresenterSource(this, 0));
            TabSize = 4;
        }
        public void Dispose()
        {
            // Detaching the handlers stops the document from calling back into a disposed manager.
            // Assigning null to StyleOverride and Painter runs their setters, which unsubscribe
            // from those objects as well.
            GC.SuppressFinalize(this);
            if (_document != null)
            {
                _document.TextChanging -= new EventHandler<C1TextChangedEventArgs>(DocumentTextChanging);
                _document.PreviewTextChanged -= new EventHandler<C1TextChangedEventArgs>(DocumentTextChanged);
            }
            foreach (C1RichTextPresenterSource it in _presenters)
                it.Dispose();
            _views.Clear();
            StyleOverride = null;
            Painter = null;
        }
        public C1Document Document
        {
            get { return _document; }
            set
            {
                // The handlers are detached from the old document first, so a replaced document no
                // longer drives this manager.
                if (_document != null)
                {
                    _document.TextChanging -= new EventHandler<C1TextChangedEventArgs>(DocumentTextChanging);
                    _document.PreviewTextChanged -= new EventHandler<C1TextChangedEventArgs>(DocumentTextChanged);
                }
                _document = value;
                // Validity, deferred ranges and views all refer to the old document's pointers and
                // elements, so all three are reset before the new tree is built.
                _maxValidPosition = null;
                _deferredInvalidateLayout.Clear();
                _views.Clear();
                // The root view has to exist first, because SynchronizeViewTree looks up the
                // parent's view for each child it inserts. An empty old-element list means the
                // whole content is treated as newly inserted.
                CreateView(_document);
                SynchronizeViewTree(_document.ContentRange, Enumerable.Empty<C1TextElement>());
                _document.TextChanging += new EventHandler<C1TextChangedEventArgs>(DocumentTextChanging);
                _document.PreviewTextChanged += new EventHandler<C1TextChangedEventArgs>(DocumentTextChanged);
            }
        }
        public int TabSize { get; set; }

        /// <summary>
        /// Runs before the edit while the old views still exist. The root view's InvalidateLayout
        /// returns the height from which layout is stale, and any queued deferred ranges are
        /// flushed at the same time against the old tree.
        /// </summary>
        private void DocumentTextChanging(object sender, C1TextChangedEventArgs e)
        {
            InvalidateUpToHeight(GetView(Document).InvalidateLayout(e.Range));
            ApplyDeferredInvalidateLayout();
        }
        /// <summary>
        /// Runs after the edit. Views are added, moved or removed to match the new children, layout
        /// validity is cut back to the start of the change, and every presenter repaints.
        /// </summary>
        private void DocumentTextChanged(object sender, C1TextChangedEventArgs e)
        {
            SynchronizeViewTree(e.Range, e.OldElements);
            InvalidateUpToPosition(e.Range.Start);
            InvalidatePresenters();
        }
        public ReadOnlyObservableCollection<C1RichTextPresenterSource> Presenters
        {
            // A new read-only wrapper is created on each call, but it reflects later additions and
            // removals made by PresenterLayoutUpdated.
            get { return new ReadOnlyObservableCollection<C1RichTextPresenterSource>(_presenters); }
        }
        public object PresenterInfo { get; set; }
        internal bool SinglePresenter { get { return _presenters.Count == 1; } }
        public IRichTextPainter Painter
        {
            get { return _painter; }
            set
            {
                // The handler is moved from the old painter to the new one, so only the current
                // painter triggers InvalidateDraw.
                if (_painter != null) _painter.PainterChanged -= new EventHandler<RichTextPainterChangeEventArgs>(PainterChanged);
                _painter = value;
                if (_painter != null) _painter.PainterChanged += new EventHandler<RichTextPainterChangeEventArgs>(PainterChanged);
            }
        }
        private IRichTextPainter _painter;
        private void PainterChanged(object sender, RichTextPainterChangeEventArgs e)
        {
            InvalidateDraw();
        }
        public IStyleOverride StyleOverride
        {
            get { return _styleOverride; }
            set
            {
                // Style changes go through InvalidateLayout, so their height invalidation is
                // deferred rather than applied at once.
                if (_styleOverride != null) _styleOverride.StylesChanged -= new EventHandler<StyleOverrideChangeEventArgs>(StyleOverrideChanged);
                _styleOverride = value;
                if (_styleOverride != null) _styleOverride.StylesChanged += new EventHandler<StyleOverrideChangeEventArgs>(StyleOverrideChanged);
            }
        }
        private IStyleOverride _styleOverride;
        private void StyleOverrideChanged(object sender, StyleOverrideChangeEventArgs e)
        {
            InvalidateLayout(e.Range);
        }

        internal Dictionary<C1TextElement, C1TextElementView> Views { get { return _views; } }

        public C1TextPointer GetPositionFromPoint(Point point)
        {
            // Height queries only ensure that layout reaches the point's Y. Deferred ranges are
            // applied inside Layout if it runs.
            AssertLayout(point.Y);
            return GetView(_document).GetPositionFromPoint(point);
        }
        public C1TextElement GetElementFromPoint(Point point)
        {
            AssertLayout(point.Y);
            return GetView(_document).GetElementFromPoint(point);
        }
        /// <summary>
        /// A position inside a collapsed element has no rectangle of its own. It is stepped out,
        /// one offset before the element's content start, repeatedly until a visible element or the
        /// root is reached.
        /// </summary>
        public Rect GetRectFromPosition(C1TextPointer position)
        {
            while (position.Element.IsCollapsed && !position.Element.IsRoot) position = position.Element.ContentStart.GetPositionAtOffset(-1);
            AssertLayout(position);
            return GetView(_document).GetRectFromPosition(position);
        }

        internal C1TextPointer GetPositionInNextLine(LogicalDirection dir, C1TextPointer position, float xCoord)
        {
            Rect r = GetRectFromPosition(position);
            // Layout is ensured one line height beyond the current line's bottom, so the following
            // line exists before the view searches it.
            AssertLayout(r.Bottom + r.Height);
            return GetView(Document).GetPositionInNextLine(dir, position, xCoord);
        }

        internal C1Line GetLine(C1TextPointer position)
        {
            AssertLayout(position);
            return GetView(Document).GetLine(position);
        }

        /// <summary>
        /// Maps a document-wide Y to the presenter holding it by subtracting each presenter's
        /// floored height. For example, with heights 500.7 and 500, Y = 620 lands in the second
        /// presenter at 120. A Y below all presenters stays in the last one.
        /// </summary>
        internal Point GetRelativePointFromPoint(UIElement root, Point point)
        {
            int currentPresenter = 0;
            while (currentPresenter < _presenters.Count - 1 && point.Y >= Math.Floor(_presenters[currentPresenter].AvailableSize.Height))
            {
                point.Y -= Math.Floor(_presenters[currentPresenter].AvailableSize.Height);
                currentPresenter++;
            }
            // Returns the point in root's coordinates, relative to the presenter that holds it.
            try
            {
                return _presenters[currentPresenter].Instance.TransformToVisual(root).Transform(point);
            }
            catch (ArgumentException)
            {
                // the presenter is not a descendant of root
            }
            // When the presenter is not under root, the presenter-relative point is returned
            // untransformed.
            return point;
        }
        internal Point GetPointFromMouseEvent(UIElement root, MouseEventArgs mouseEvent)
        {
            // A position that cannot be computed becomes infinity, so that presenter can never win
            // the distance comparison in GetPoint.
            return GetPoint(root, el =>
            {
                try { return mouseEvent.GetPosition(el); }
                catch (ArgumentException) { /* eat exception */ }
                return new Point(double.PositiveInfinity, double.PositiveInfinity);
            });
        }
        internal Point GetPointFromRelativePoint(UIElement root, Point point)
        {
            return GetPoint(root, el =>
            {
                // Avoids the transform when the target is root itself.
                if (root == el) return point;
                try { return root.TransformToVisual(el).Transform(point); }
                catch (ArgumentException) { /* eat exception */ }
                return new Point(double.PositiveInfinity, double.PositiveInfinity);
            });
        }
        /// <summary>
        /// Chooses the presenter closest to the point. Distance is measured outside the bounds on
        /// each axis and summed, so it is 0 when the point is inside: with width 300, X = 350 gives
        /// 50 and X = -20 gives 20. The comparison is strict, so ties keep the earlier presenter.
        /// The winner's Top is then added to convert its local Y into document Y. With no
        /// materialized presenter the result is (0,0).
        /// </summary>
        private Point GetPoint(UIElement root, Func<UIElement, Point> pointRelativeTo)
        {
            C1RichTextPresenter bestMatch = null;
            double bestDistance = double.PositiveInfinity;
            Func<double, double, double> outDistance = (value, length) => value < 0 ? -value : Math.Max(value - length, 0);
            foreach (C1RichTextPresenterSource item in _presenters)
            {
                if (item.Instance == null) continue;
                Point p = pointRelativeTo(item.Instance);
                double distance = outDistance(p.X, item.Instance.ActualWidth) + outDistance(p.Y, item.Instance.ActualHeight);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    bestMatch = item.Instance;
                }
            }
            if (bestMatch != null)
            {
                Point result = pointRelativeTo(bestMatch);
                result.Y += bestMatch.Source.Top;
                return result;
            }
            return new Point();
        }

        internal C1RichTextPresenterSource GetPresenterAtHeight(double height)
        {
            // Returns the first presenter whose bottom is below the height, or otherwise the last
            // one. With two presenters of height 500, height 700 gives the second, and 1500 also
            // gives the second.
            return _presenters.FirstOrDefault(p => height < p.Top + p.AvailableSize.Height) ?? _presenters.Last();
        }

        /// <summary>
        /// The position variant flushes deferred ranges before checking, because those ranges may
        /// lower the valid height. The height variant checks the current bound only.
        /// </summary>
        private void AssertLayout(C1TextPointer position)
        {
            ApplyDeferredInvalidateLayout();
            if (!ValidLayout(position))
                Layout();
        }
        private void AssertLayout(double y)
        {
            if (!ValidLayout(y))
                Layout();
        }
        /// <summary>
        /// The position bound is cut immediately. The height bound waits for the next flush,
        /// because computing it needs the view's InvalidateLayout.
        /// </summary>
        internal void InvalidateLayout(C1TextRange range)
        {
            InvalidateUpToPosition(range.Start);
            _deferredInvalidateLayout.Add(range);
            InvalidatePresenters();
        }
        private void ApplyDeferredInvalidateLayout()
        {
            foreach (C1TextRange range in _deferredInvalidateLayout)
                InvalidateUpToHeight(GetView(Document).InvalidateLayout(range));
            _deferredInvalidateLayout.Clear();
        }
        /// <summary>
        /// Only widens the valid area. Layout calls it with ContentEnd and infinity to mark
        /// everything valid.
        /// </summary>
        internal void ValidateLayout(C1TextPointer position, double height)
        {
            _maxValidHeight = Math.Max(_maxValidHeight, height);
            if (_maxValidPosition == null || position > _maxValidPosition)
                _maxValidPosition = position;
        }
        private void InvalidateUpToPosition(C1TextPointer position)
        {
            // An edit at the very start leaves no valid position, so the bound becomes null.
            // Otherwise the bound is only ever lowered.
            if (position == Document.ContentStart)
            {
                _maxValidPosition = null;
                return;
            }
            if (_maxValidPosition != null && position < _maxValidPosition)
                _maxValidPosition = position;
        }
        private void InvalidateUpToHeight(double height)
        {
            _maxValidHeight = Math.Min(height, _maxValidHeight);
        }
        internal bool ValidLayout(C1TextPointer position)
        {
            return _maxValidPosition != null && position <= _maxValidPosition;
        }
        private bool ValidLayout(double height)
        {
            return height <= _maxValidHeight;
        }
        private void InvalidatePresenters()
        {
            foreach (C1RichTextPresenterSource presenter in _presenters)
                presenter.SchedulePaint();
            // Only the first presenter is remeasured. The others repaint through SchedulePaint.
            _presenters.First().InvalidateMeasure();
        }

        /// <summary>
        /// Returns the width and remaining height of the presenter that contains a document Y,
        /// using floored sizes. A zero-sized presenter inherits the previous size and has it
        /// written back, and an empty size is returned if there is none to inherit. Past the last
        /// presenter, virtual pages of the last size repeat. With two heights of 500, Y = 1200
        /// leaves 200, becomes -300 in the loop, and returns a remaining height of 300.
        /// </summary>
        internal Size GetAvailableSize(double height)
        {
            Size lastSize = new Size();
            foreach (C1RichTextPresenterSource p in _presenters)
            {
                Size thisSize = p.AvailableSize;
                thisSize = new Size(Math.Floor(thisSize.Width), Math.Floor((thisSize.Height)));

                if (thisSize.Width == 0 || thisSize.Height == 0)
                {
                    if (lastSize.Width == 0 || lastSize.Height == 0)
                        return new Size();
                    thisSize = lastSize;
                    p.AvailableSize = thisSize;
                }
                lastSize = thisSize;
                if (height < thisSize.Height)
                    return new Size(thisSize.Width, thisSize.Height - height);
                height -= thisSize.Height;
            }
            while (height >= 0)
                height -= lastSize.Height;
            return new Size(lastSize.Width, -height);
        }

        /// <summary>
        /// An infinite available dimension is replaced by the root view's desired size, and a
        /// finite one is floored to whole pixels.
        /// </summary>
        internal Size PresenterMeasure(C1RichTextPresenterSource presenter, bool needsLayout)
        {
            if (needsLayout)
                Layout();
            Size availableSize = presenter.AvailableSize;
            Size desiredSize = GetView(Document).DesiredSize;
            return new Size(
                availableSize.Width < double.PositiveInfinity ? Math.Floor(availableSize.Width) : desiredSize.Width,
                availableSize.Height < double.PositiveInfinity ? Math.Floor(availableSize.Height) : desiredSize.Height);
        }

        /// <summary>
        /// Deferred ranges are applied first so stale regions are marked before the full pass.
        /// After the pass the whole document is declared valid and every presenter's NeedsLayout
        /// flag is cleared.
        /// </summary>
        internal void Layout()
        {
            ApplyDeferredInvalidateLayout();
            GetView(Document).Layout(new LayoutContext(this));
            ValidateLayout(Document.ContentEnd, double.PositiveInfinity);
            foreach (C1RichTextPresenterSource presenter in _presenters)
                presenter.NeedsLayout = false;
        }
        /// <summary>
        /// Floored presenter heights are subtracted until the content height is used up. Missing
        /// presenters are appended with the last presenter's size, and leftovers are removed while
        /// keeping at least one. For example, content of 1200 with heights of 500 goes 700, 200,
        /// -300 and ends with three presenters. A last presenter of zero height skips this step.
        /// </summary>
        internal void PresenterLayoutUpdated()
        {
            Size presenterSize = _presenters.Last().AvailableSize;
            if (presenterSize.Height == 0) return;

            double contentHeight = GetView(Document).DesiredSize.Height;
            int currentPresenter = 0;
            while (contentHeight > 0)
            {
                if (currentPresenter >= _presenters.Count)
                    _presenters.Add(new C1RichTextPresenterSource(this, _presenters.Count) { AvailableSize = presenterSize });
                contentHeight -= Math.Floor(_presenters[currentPresenter].AvailableSize.Height);
                currentPresenter++;
            }
            while (currentPresenter < _presenters.Count && _presenters.Count > 1)
                _presenters.RemoveAt(_presenters.Count - 1);
        }
        internal void Paint(C1RichTextPresenterSource presenter, Rect viewport)
        {
            // Top is recomputed from the unfloored heights of the presenters above this one.
            presenter.Top = 0;
            foreach (C1RichTextPresenterSource p in _presenters.TakeWhile(p => p != presenter))
                presenter.Top += p.AvailableSize.Height;
            // The viewport is clipped to this presenter's height and then shifted into document
            // coordinates. For the third of three presenters of height 500, viewport Y 100 with
            // height 600 becomes Y 1100 with height 400.
            viewport.Height = Math.Min(viewport.Height, presenter.AvailableSize.Height - viewport.Y);
            viewport.Y += presenter.Top;
            C1PaintingContext paintingContext = new C1PaintingContext(presenter, viewport);
            GetView(Document).Paint(paintingContext);
            if (Painter != null) Painter.Paint(paintingContext);
        }

        internal void InvalidateDraw()
        {
            foreach (C1RichTextPresenterSource presenter in _presenters)
                presenter.SchedulePaint();
        }
        /// <summary>
        /// Returns null when the element has no view yet, and callers such as SynchronizeViewTree
        /// rely on that.
        /// </summary>
        public C1TextElementView GetView(C1TextElement element)
        {
            C1TextElementView view;
            _views.TryGetValue(element, out view);
            return view;
        }

        private void InitializeViewTypes()
        {
            // Lookup is by key, so entry order does not matter. The C1Block entry serves any
            // unlisted type deriving from it through the base-type walk in CreateView.
            _viewTypes = new Dictionary<Type, Func<C1TextElement, C1TextElementView>>
            {
                { typeof(C1Document),            el => new C1BoxView(new C1FlowView(this, el)) },
                { typeof(C1Paragraph),           el => new C1BoxView(new C1FlowView(this, el)) },
                { typeof(C1Run),                 el => new C1RunView(this, el) },
                { typeof(C1Span),                el => new C1SpanView(this, el) },
                { typeof(C1InlineUIContainer),   el => new C1BoxView(new C1UIContainerView(this, el)) { Expand = false } },
                { typeof(C1BlockUIContainer),    el => new C1BoxView(new C1UIContainerView(this, el)) },
                { typeof(C1ListItem),            el => new C1BoxView(new C1ListItemView(this, el)) },
                { typeof(C1Table),               el => new C1BoxView(new C1TableView(this, el)) },
                { typeof(C1TableRow),            el => new C1TableRowView(this, el) },
                { typeof(C1TableRowGroup),       el => new C1TableRowView(this, el) },
                { typeof(C1TableCell),           el => new C1TableCellView(this, el) },
                { typeof(C1Block),               el => new C1BoxView(new C1FlowView(this, el)) }
            };
        }
        /// <summary>
        /// Walks the document from the start of the range, comparing each element child at
        /// pos.Offset with the view child at the same index. The walk continues past range.End
        /// until a pass finds an existing child view already in place, which means the trees have
        /// realigned.
        /// </summary>
        private void SynchronizeViewTree(C1TextRange range, IEnumerable<C1TextElement> oldElements)
        {
            C1TextPointer pos = range.Start;

            bool atLeastOneChildMatched;
            do
            {
                atLeastOneChildMatched = false;
                C1TextElementView view = GetView(pos.Element);

                if (pos.Offset < pos.Element.Children.Count)
                {
                    C1TextElement child = pos.Element.Children[pos.Offset];
                    C1TextElementView childView = GetView(child);
                    // A new element gets a fresh view inserted at the matching index.
                    if (childView == null)
                    {
                        childView = CreateView(child);
                        view.Content.InsertChild(pos.Offset, childView);
                        pos = pos.GetPositionAtOffset(1);
                    }
                    else if (childView.Parent != view.Content)
                    {
                        // An existing view under another parent is detached and moved here, which
                        // keeps its state when an element is relocated.
                        if (childView.Parent != null)
                            childView.Parent.RemoveChild(childView);
                        view.Content.InsertChild(pos.Offset, childView);
                        pos = new C1TextPointer(pos.Element, pos.Offset + 1);
                    }
                    else if (pos.Offset < view.Content.Children.Count())
                    {
                        // A view at this index that belongs to another element is stale. It is
                        // removed and the same offset is checked again.
                        if (view.Content.Children.ElementAt(pos.Offset).Element == child)
                        {
                            pos = pos.GetPositionAtOffset(1);
                            atLeastOneChildMatched = true;
                        }
                        else view.Content.RemoveChildAt(pos.Offset);
                    }
                    else
                    {
                        pos = pos.GetPositionAtOffset(1);
                    }
                }
                else if (pos.Offset < view.Content.Children.Count())
                {
                    // The element has no more children but its view still has some, so the extras
                    // are removed one at a time.
                    view.Content.RemoveChildAt(pos.Offset);
                }
                else
                    pos = pos.Element.ContentEnd.GetPositionAtOffset(1);
            } while (pos != null && (pos <= range.End || !atLeastOneChildMatched));

            // Entries for removed elements are dropped only after the walk, so views that were
            // moved during it keep their dictionary entries.
            foreach (C1TextElement el in oldElements)
                _views.Remove(el);
        }
        private C1TextElementView CreateView(C1TextElement element)
        {
            // Checks the element's own type first and then each base type. It throws when no type
            // up the chain has a registered factory.
            for (Type t = element.GetType(); t != null; t = t.BaseType)
            {
                Func<C1TextElement, C1TextElementView> creator = null;
                _viewTypes.TryGetValue(t, out creator);
                if (creator != null)
                {
                    C1TextElementView view = creator(element);
                    _views[element] = view;
                    return view;
                }
            }
            throw new ArgumentException("Unknown view for element type: " + element.GetType());
        }
    }
}
