/*
 * Lays out a block's content as a list of lines, answers hit tests and caret queries against those
 * lines, and paints them. Layout walks positions from the content start. It reuses each cached
 * line whose layout, width, start and presenter area still match, flows a new line otherwise, and
 * moves lines that cannot span presenter areas into the next area. InvalidateLayout marks the
 * lines a change touches so that the next Layout refills them. When GetRectFromPosition meets a
 * stale line it runs layout again, and painting requests a new measure instead of drawing.
 * Painting works out, for each line, which element views paint which ranges of fragments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// Provides rendering logic for a <see cref="C1Block"/> object.
    /// </summary>
    public class C1FlowView : C1TextElementView
    {
        /// <summary>
        /// One pending paint call: the element whose view paints, and End, the index just past that
        /// element's last fragment in the line. The start index is given by the stack the range is
        /// pushed onto.
        /// </summary>
        private class FragmentRange
        {
            public C1TextElement Element;
            public int End;
        }

        /// <summary>
        /// Lines in document order, linked through Previous and Next by Layout. Layout inserts only
        /// lines with at least one fragment, which the First() calls below rely on.
        /// </summary>
        private List<C1Line> _lines;

        /// <summary>
        /// Initializes a new instance of the <see cref="C1FlowView"/> class.
        /// </summary>
        /// <param name="viewManager">The view manager that is responsable for the element view.</param>
        /// <param name="element">The element to be rendered.</param>
        public C1FlowView(C1RichTextViewManager viewManager, C1TextElement element)
            : base(viewManager, element)
        {
            _lines = new List<C1Line>();
        }

        /// <summary>
        /// Gets the collection of <see cref="C1Line"/> that are appropriately distributed in the view.
        /// </summary>
        public IEnumerable<C1Line> Lines
        {
            get { return _lines; }
        }

        internal override double PreferredWidth
        {
            get
            {
                double maxWidth = 0;
                double curWidth = 0;
                foreach (C1Line line in _lines)
                {
                    if (line.Fragments.First().Element is C1Block)
                    {
                        curWidth = line.Fragments.First().View.PreferredWidth;
                    }
                    else
                    {
                        curWidth += line.TotalWidth;
                    }
                    if (line == _lines.Last() || line.ForceBreak)
                    {
                        maxWidth = Math.Max(curWidth, maxWidth);
                        curWidth = 0;
                    }
                }
                return maxWidth;
            }
        }

        /// <summary>
        /// Retrieves all the <see cref="C1Line"/> objects that lie between the given vertical coordinates.
        /// </summary>
        /// <param name="top">The top coordinate of the range.</param>
        /// <param name="bottom">The bottom coordinate of the range.</param>
        /// <returns>An <see cref="IEnumerable{T}"/> object containing all the <see cref="C1Line"/> objects.</returns>
        public IEnumerable<C1Line> GetLinesBetween(double top, double bottom)
        {
            // Lines are matched by their vertical span, from Top to Top + Height.
            return _lines.FindRange(i => i.Top, 
                                    i => i.Top + i.Height, 
                                    top, bottom);
        }

        internal override C1TextPointer GetPositionFromPoint(Point point)
        {
            if (_lines.Count == 0)
            {
                return Element.ContentStart;
            }

            int index = _lines.FindValue(i => i.Top, i => i.Top + i.Height, point.Y);
            // A point above the first line or below the last one is clamped to that line, so a
            // click outside the text still lands on a caret position.
            index = Math.Max(0, Math.Min(index, _lines.Count - 1));
            C1Line line = _lines[index];
            return line.GetPositionFromPoint(point);
        }

        internal override C1TextElement GetElementFromPoint(Point point)
        {
            if (_lines.Count == 0)
            {
                return Element;
            }

            int index = _lines.FindValue(i => i.Top, i => i.Top + i.Height, point.Y);
            // Unlike GetPositionFromPoint, a point outside every line is not clamped; it hits this
            // block itself.
            if (index < 0 || index >= _lines.Count)
            {
                return Element;
            }
            C1Line line = _lines[index];
            // A point left or right of the line's extent also hits the block rather than a child.
            if (line.Left > point.X || line.Left + line.FinalWidth < point.X)
            {
                return Element;
            }

            return line.GetElementFromPoint(point);
        }

        internal override Rect GetRectFromPosition(C1TextPointer position)
        {
            if (_lines.Count == 0)
            {
                return new Rect(Origin, Origin);
            }

            int index = FindLine(position);

            C1Line line = _lines[index];
            // A stale line's fragments cannot be measured, so the view manager lays out again and
            // the lookup restarts. The recursion relies on Layout leaving this line valid.
            if (!line.ValidLayout)
            {
                ViewManager.Layout();
                return GetRectFromPosition(position);
            }

            C1LineFragment fragment = line.FindFragment(position);

            if (fragment.Element is C1Run)
            {
                // A position in another element that maps to this fragment is measured from the
                // fragment's start.
                if (fragment.Element != position.Element)
                {
                    position = fragment.Start;
                }
                double left = fragment.Left;
                // Inside the fragment, the caret's x is the measured width of the text from the
                // fragment's start. At the fragment's end the full width is added, but not for a
                // whitespace fragment, where the caret stays at the fragment's left. The result is
                // a zero-width rectangle covering the line's full height.
                if (position.Offset != fragment.End.Offset)
                {
                    left += TextHelper.Measure((C1Run)fragment.Element, fragment, fragment.Start.Offset, position.Offset);
                }
                else if (position > fragment.Start && !fragment.Whitespace)
                {
                    left += fragment.Width;
                }
                return new Rect(left, fragment.Parent.Top, 0, fragment.Parent.Height);
            }
            else
            {
                // Other fragments, such as nested blocks, compute the caret rectangle in their own
                // view.
                return fragment.View.GetRectFromPosition(position);
            }
        }

        internal override C1TextPointer GetPositionInNextLine(LogicalDirection dir, C1TextPointer position, float xCoord)
        {
            if (_lines.Count == 0)
            {
                return position;
            }

            int index = FindLine(position);

            C1Line line = _lines[index];
            C1LineFragment fragment = line.FindFragment(position);
            // The fragment's own view moves first, so a nested block can step between its inner
            // lines. Only when it leaves the position unchanged does the move cross to this view's
            // next or previous line.
            C1TextPointer result = fragment.View.GetPositionInNextLine(dir, position, xCoord);
            if (position != result)
            {
                return result;
            }

            C1Line nextLine = dir == LogicalDirection.Forward ? line.Next : line.Previous;
            if (nextLine != null)
            {
                // Moving forward aims at the top of the next line, and moving backward at the
                // bottom of the previous one, both at the same x so the caret keeps its column. At
                // the first or last line the position is returned unchanged.
                return nextLine.GetPositionFromPoint(new Point(xCoord, nextLine.Top + (dir == LogicalDirection.Forward ? 0 : nextLine.Height)));
            }
            return position;
        }

        /// <summary>
        /// The index of the line that holds a position; a position leaning backward at a line's
        /// start is the end of the line before, as a wrapped line's End is.
        /// </summary>
        private int FindLine(C1TextPointer position)
        {
            int index = _lines.FindValue(l => l.Start, l => l.End, position);
            // An index outside the list is clamped to the first or last line.
            index = Math.Max(Math.Min(index, _lines.Count - 1), 0);
            return index > 0 && position.LogicalDirection == LogicalDirection.Backward && position == _lines[index].Start ? index - 1 : index;
        }

        internal override C1Line GetLine(C1TextPointer position)
        {
            if (_lines.Count == 0)
            {
                return null;
            }

            int index = FindLine(position);

            C1Line line = _lines[index];
            C1LineFragment fragment = line.FindFragment(position);
            // A nested view returns its own inner line when the position lies in one; otherwise
            // this view's line is used.
            return fragment.View.GetLine(position) ?? line;
        }

        internal override void Layout(LayoutContext context)
        {
            int lineIndex = 0;
            double actualTop = 0;            

            // One past ContentStart is the first position inside the content.
            C1TextPointer position = Element.ContentStart.GetPositionAtOffset(1);
            
            double maxWidth = 0;            
            double presenterTop = actualTop;
            // The available size depends on the vertical offset, so each presenter area can report
            // its own width and height.
            Size presenterAvailableSize = GetAvailableSize(actualTop + Origin.Y);
            // Justification is read once for the whole block and applied to every wrapped line.
            bool justify = (Element.GetValue<C1TextAlignment>(C1Block.TextAlignmentProperty) == C1TextAlignment.Justify);
            while (position != null && position < Element.ContentEnd)
            {
                C1Line line = lineIndex < _lines.Count ? _lines[lineIndex] : null;
                // A cached line is reused only when it and its successor are laid out, it was
                // flowed for the same width, it starts where flowing has reached, it did not span
                // areas, and it still fits in the current area. Reuse just moves it to the new
                // top.
                if (line != null && line.ValidLayout && (line.Next == null || line.Next.ValidLayout) && line.AvailableWidth == presenterAvailableSize.Width && line.Start == position && !line.SpansPresenters && actualTop + line.Height <= presenterTop + presenterAvailableSize.Height)
                {
                    line.RelativeTop = actualTop;
                    actualTop += line.Height;
                    position = line.End;
                    lineIndex++;
                }
                else
                {
                    line = FlowLine(ref position, lineIndex, actualTop, presenterAvailableSize.Width, justify, context);
                    if (line.Fragments.Count() > 0)
                    {
                        _lines.Insert(lineIndex, line);
                        if (lineIndex > 0)
                        {
                            line.Previous = _lines[lineIndex - 1];
                        }                        
                        lineIndex++;                        
                        // The new line replaces the cached lines its content now covers. Each
                        // following line whose End is at or before the new position is removed, so
                        // an edit that merges lines drops the extras while later, unaffected lines
                        // stay for reuse.
                        int index = lineIndex;
                        for (; index < _lines.Count && position >= _lines[index].End; index++) ;
                        _lines.RemoveRange(lineIndex, index - lineIndex);
                        if (lineIndex < _lines.Count)
                        {
                            line.Next = _lines[lineIndex];
                        }
                        actualTop += line.Height;
                    }
                }
                // The line crossed the bottom of the current presenter area. The next area begins
                // at actualTop, which the push below may first move to this area's bottom.
                if (actualTop > presenterTop + presenterAvailableSize.Height)
                {
                    line.SpansPresenters = line.CanSpanPresenters;
                    // A line that cannot span presenters and is not first in its area is pushed
                    // whole into the next area by flowing it again from the area's top. Before
                    // the first area ends, the only known area tops are the page tops, every page
                    // as high as the first.
                    if ((presenterTop == 0 ? line.Top % Math.Max(1, ViewManager.GetAvailableSize(0).Height) : line.RelativeTop) != presenterTop && !line.CanSpanPresenters)
                    {
                        position = line.Start;
                        // With lineIndex stepped back, the next pass meets this same line again,
                        // now at the top of the next area.
                        lineIndex--;
                        actualTop = presenterTop + presenterAvailableSize.Height;
                    }
                    presenterTop = actualTop;
                    presenterAvailableSize = GetAvailableSize(actualTop + Origin.Y);
                }
                maxWidth = Math.Max(maxWidth, line.Width);
                if (position.Element == Element)
                {
                    position.GetPositionAtOffset(1);
                }
            }
            // Cached lines past the last line flowed no longer hold content, so they are dropped.
            _lines.RemoveRange(lineIndex, _lines.Count - lineIndex);
            if (_lines.Any())
            {
                C1Line lastLine = _lines.Last();
                lastLine.Next = null;
                // The desired height is the bottom of the last line, so it includes any gaps left
                // by lines pushed into later areas.
                DesiredSize = new Size(maxWidth, lastLine.RelativeTop + lastLine.Height);
            }
            else
            {
                DesiredSize = new Size();
            }
        }

        private C1Line FlowLine(ref C1TextPointer position, int lineIndex, double top, double availableWidth, bool justify, LayoutContext context)
        {
            // Clamped to 1 so that a presenter reporting no width still gives a positive width to
            // fill.
            availableWidth = Math.Max(availableWidth, 1);
            // The start leans forward so it belongs to this line, also when flowing resumes at a
            // reused line's End, which leans backward.
            C1Line line = new C1Line(this) { RelativeTop = top, AvailableWidth = availableWidth, Start = new C1TextPointer(position.Element, position.Offset) };
            // Only the block's first line carries the text indent.
            if (lineIndex == 0)
            {
                Indent(line);
            }
            while (position != null && position < Element.ContentEnd)
            {
                // Child elements lay their own content into the line and return where they
                // stopped. Positions directly in this block, between children, are stepped over
                // one at a time.
                if (position.Element != Element)
                {
                    C1TextElementView elementView = FindChildView(position.Element);
                    position = elementView.LayoutInline(line, position, context);
                }
                else
                {
                    position = position.GetPositionAtOffset(1);
                }
                if (line.Width >= availableWidth || line.ForceBreak)
                {
                    // After Break on overflow, flowing resumes at the end of the line's last
                    // fragment. An end that is an element's ContentEnd is stepped past, so the
                    // next line starts after that element. A forced break keeps the line and
                    // resumes where flowing stopped.
                    if (!line.ForceBreak)
                    {
                        line.Break();
                        position = line.Fragments.Last().End;
                        if (position == position.Element.ContentEnd)
                        {
                            position = position.GetPositionAtOffset(1);
                        }
                        if (justify)
                        {
                            line.Justify();
                        }                        
                    }
                    break;
                }
            }
            line.End = new C1TextPointer(position.Element, position.Offset, LogicalDirection.Backward);
            return line;
        }

        internal override double InvalidateLayout(C1TextRange range)
        {            
            int lineIndex = _lines.FindValue(l => l.Start, l => l.End, range.Start);
            // A change after the last line, or before any layout, invalidates nothing here and
            // reports the bottom of this view.
            if (lineIndex >= _lines.Count || _lines.Count == 0)
            {
                return Origin.Y + DesiredSize.Height;
            }
            // A negative index is clamped to the first line.
            lineIndex = Math.Max(lineIndex, 0);
            // Every line from the one holding the range start, through the last line starting at
            // or before the range end, is marked stale. Layout then refills these lines and reuses
            // the rest. The top of the first stale line is returned.
            int i = lineIndex;
            for (; i < _lines.Count && _lines[i].Start <= range.End; i++)
            {
                _lines[i].ValidLayout = false;
            }

            base.InvalidateLayout(range);
            return _lines[lineIndex].Top;
        }

        private void Indent(C1Line line)
        {
            double indent = Element.GetValue<double>(C1Block.TextIndentProperty);
            // The indent applies only when it is positive and the block opens with inline content.
            // The loop descends to the innermost leading inline so that the blank fragment belongs
            // to that element's view. For example, an indent of 20 puts a fixed-width, 20-wide
            // whitespace fragment before the first text.
            if (indent > 0 && Element.Children.FirstOrDefault() is C1Inline)
            {
                C1TextElement child = Element.Children.First();
                while (child is C1Inline && child.Children.FirstOrDefault() is C1Inline)
                {
                    child = child.Children.First();
                }
                line.Add(
                    new C1LineFragment(ViewManager.GetView(child))
                    {
                        Width = indent,
                        Whitespace = true,
                        FixedWidth = true
                    });
            }
        }

        internal override void PaintOverride(C1PaintingContext context)
        {
            // Only lines in the viewport are painted.
            List<C1Line> lines = GetLinesBetween(context.Viewport.Top, context.Viewport.Bottom).ToList();
            if (lines.Count == 0)
            {
                return;
            }

            // If layout is stale up to the last visible line, painting is skipped and a new
            // measure is requested instead.
            if (!ViewManager.ValidLayout(lines.Last().End))
            {
                context.Presenter.InvalidateMeasure();
                return;
            }

            foreach (C1Line line in lines)
            {                
                int fragment = 0;                
                C1TextPointer position = line.Start;
                C1TextElement end = line.Fragments.Last().Element;

                // fragmentStarts maps each element that begins inside the line to the index of its
                // first fragment. Elements that began on earlier lines are absent and default to
                // 0. stacks holds the ranges to paint, one stack for each start index.
                Dictionary<C1TextElement, int> fragmentStarts = new Dictionary<C1TextElement, int>();
                List<Stack<FragmentRange>> stacks = new List<Stack<FragmentRange>>(line.Fragments.Count());
                for (int i = 0; i < line.Fragments.Count(); i++)
                {
                    stacks.Add(new Stack<FragmentRange>());
                }
                // The line's canvas is kept only if it exists and the line does not span
                // presenters; otherwise a new canvas is created.
                line.ValidPaint = line.Canvas != null && !line.SpansPresenters;

                if (!line.ValidPaint)
                {
                    line.Canvas = new System.Windows.Controls.Canvas();
                }
     
                // Pushes a range for el, ending at the current fragment index, onto the stack for
                // el's start index.
                Action<C1TextElement> stack = (C1TextElement el) =>
                {
                    int fragmentStart;
                    fragmentStarts.TryGetValue(el, out fragmentStart);
                    stacks[fragmentStart].Push(new FragmentRange
                                                   {Element = el, End = fragment});
                };
                // Walks from the line's start to the last fragment's element. Reaching a
                // fragment's element jumps to its ContentEnd and advances past all consecutive
                // fragments of that element. Each ContentEnd met closes an element whose range
                // ends at the current index.
                for (; position.Element != end; position = position.GetPositionAtOffset(1))
                {                    
                    if (fragment > 0 && position == position.Element.ContentStart)
                    {
                        fragmentStarts[position.Element] = fragment;
                    }
                    if (position.Element == line.Fragments.ElementAt(fragment).Element)
                    {
                        position = position.Element.ContentEnd;
                        fragment++;
                        while (position.Element == line.Fragments.ElementAt(fragment).Element)
                        {
                            fragment++;
                        }
                    }
                    if (position == position.Element.ContentEnd)
                    {
                        stack(position.Element);
                    }
                }                
                // The last element and its ancestors up to this block are still open at the line's
                // end, so their ranges end at the fragment count.
                fragmentStarts[end] = fragment;
                fragment = line.Fragments.Count();
                for (C1TextElement curContext = position.Element; curContext != Element; curContext = curContext.Parent)
                {
                    stack(curContext);                    
                }

                // Stacks are painted in ascending start index. Within a stack, inner elements
                // close first and so are pushed first; enclosing elements are therefore popped and
                // painted before the elements nested in them. Example: an inline holding a run,
                // both starting at fragment 0, paints the inline first and then the run.
                for (int i = 0; i < stacks.Count; i++)
                {
                    Stack<FragmentRange> ranges = stacks[i];
                    while (ranges.Count > 0)
                    {
                        FragmentRange range = ranges.Pop();
                        ViewManager.GetView(range.Element).PaintInline(context, line, i, range.End);
                    }
                }
                line.CleanPaint();
                if (ViewManager.Painter != null)
                {
                    ViewManager.Painter.PaintInline(context, line);
                }
                // The canvas is handed to the presenter at the line's position only when something
                // was drawn on it.
                if (line.Canvas.Children.Count > 0)
                {
                    context.Presenter.Paint(line.Left, line.Top, false, line.Canvas);
                }
            }            
        }
    }
}
