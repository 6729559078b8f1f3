/*
 * Represents one laid-out line of a flow view. Fragments are appended with Add, and when the line
 * overflows, Break trims it back to a break opportunity; Justify can then stretch its spaces. Two
 * widths are kept: TotalWidth counts every fragment, while Width leaves out trailing whitespace
 * and is what alignment uses. Height and baseline are rebuilt lazily from the fragments' vertical
 * alignments after any change. Lines are chained through Next and Previous, and hit-testing maps a
 * point to an element or a text pointer through the fragments and nested views.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// Represents a line of text in the <see cref="C1FlowView"/>.
    /// </summary>
    public class C1Line
    {
        /// <summary>
        /// Width of the line without its trailing whitespace fragments, so trailing spaces never
        /// shift right or centered text.
        /// </summary>
        public double Width { get; internal set; }
        
        /// <summary>
        /// Sum of all fragment widths, whitespace included.
        /// </summary>
        public double TotalWidth { get; internal set; }

        /// <summary>
        /// A line that holds only a block takes the full container width at its Top; any other line
        /// reports its TotalWidth.
        /// </summary>
        internal double FinalWidth
        {
            get
            {
                if (Expands)
                    return Parent.GetContainerSize(Top).Width;
                return TotalWidth;
            }
        }

        internal bool Expands
        {
            // True only for exactly one fragment whose element is a block; such a line starts at
            // relative left 0.
            get { return _fragments.Count == 1 && _fragments[0].Element is C1.Silverlight.RichTextBox.Documents.C1Block; }
        }

        public C1Line Next
        {
            get { return _next; }
            // Assigning Next also sets the other line's Previous to this line; the inequality
            // check stops the two setters from calling each other forever.
            internal set
            {
                _next = value;
                if (_next != null && _next.Previous != this)
                    _next.Previous = this;
            }
        }

        public C1Line Previous
        {
            get { return _previous; }
            internal set
            {
                _previous = value;
                if (_previous != null && _previous.Next != this)
                    _previous.Next = this;
            }
        }

        /// <summary>
        /// Generation that the fragments' positions were last computed against.
        /// </summary>
        private C1.Silverlight.RichTextBox.Documents.TextGeneration _fragmentsGeneration;

        public double Top
        {
            get { return Parent.Origin.Y + RelativeTop; }
        }
        public double RelativeTop { get; internal set; }

        public double Left
        {
            get { return Parent.Origin.X + RelativeLeft; }
        }

        public double RelativeLeft
        {
            // Example: with a container 300 wide and Width 200, Right gives 100 and Center gives
            // 50; Math.Max clamps to 0 when the line is wider than its container, and all other
            // alignments give 0.
            get
            {
                if (Expands)
                    return 0;

                switch (Parent.Element.GetValue<C1TextAlignment>(C1Block.TextAlignmentProperty))
                {
                    case C1TextAlignment.Right:
                        Size size = Parent.GetContainerSize(Top);
                        return Math.Max(size.Width - Width, 0);

                    case C1TextAlignment.Center:
                        return Math.Max((Parent.GetContainerSize(Top).Width - Width) / 2, 0);
                }
                return 0;
            }
        }

        private double _height;
        private double _baseline;
        /// <summary>
        /// Set by Add and Remove; the first read of Height or Baseline afterwards recomputes both
        /// once.
        /// </summary>
        private bool _dirtyHeight;
        public double Height
        {
            get
            {
                if (_dirtyHeight)
                {
                    _dirtyHeight = false;
                    UpdateHeightAndBaseline();
                }

                return _height;
            }
        }

        /// <summary>
        /// Gets the line's x-height, i.e. the height of lowercase characters.
        /// </summary>
        public double XHeight
        {
            get
            {
                C1TextElement element = Parent.Element;
                // Uses the parent element's font, not any fragment's, so every fragment on the
                // line shares one x-height.
                return element.FontSize * TextHelper.GetFontFamilyInfo(element.FontFamilyCode).XHeight;
            }
        }

        public double Baseline
        {
            get
            {
                if (_dirtyHeight)
                {
                    _dirtyHeight = false;
                    UpdateHeightAndBaseline();
                }

                return _baseline;
            }
        }

        internal bool CanSpanPresenters;
        internal bool SpansPresenters;
        internal bool ValidLayout = true;
        internal bool ForceBreak { get; set; }

        internal bool ValidPaint;
        internal Canvas Canvas;
        /// <summary>
        /// Cleared on each CleanPaint, so deferred fragments never carry over from one paint pass
        /// to the next.
        /// </summary>
        internal List<List<C1LineFragment>> DeferredText = new List<List<C1LineFragment>>();

        internal C1.Silverlight.RichTextBox.Documents.C1TextPointer Start { get; set; }

        internal C1.Silverlight.RichTextBox.Documents.C1TextPointer End { get; set; }

        /// <summary>
        /// Kept in layout order from left to right; GetPositionFromPoint relies on this when it
        /// sums widths from Left.
        /// </summary>
        private List<C1LineFragment> _fragments = new List<C1LineFragment>();
        private C1Line _next;
        private C1Line _previous;
        /// <summary>
        /// Number of canvas children that belong to the views themselves; CleanPaint removes
        /// anything above this count.
        /// </summary>
        private int _viewElementCount;

        /// <summary>
        /// Gets all of the fragments that the <see cref="C1Line"/> is comprised of.
        /// </summary>
        public IEnumerable<C1LineFragment> Fragments
        {
            get { return _fragments; }
        }

        /// <summary>
        /// Gets the <see cref="C1FlowView"/> that the <see cref="C1Line"/> belongs to.
        /// </summary>
        public C1FlowView Parent { get; private set; }

        /// <summary>
        /// Target width that Justify stretches the line to.
        /// </summary>
        internal double AvailableWidth;

        internal C1Line(C1FlowView parent)
        {
            Parent = parent;
            _fragmentsGeneration = parent.Element.LastGeneration;
        }

        /// <summary>
        /// Moves every fragment by the transform from the stored generation, then advances the
        /// stored generation to the document's latest one; if there is no transform, nothing moves
        /// and the stored generation stays as it is.
        /// </summary>
        internal void UpdateFragments()
        {
            if (_fragmentsGeneration.Transform == null)
                return;
            foreach (C1LineFragment fragment in _fragments)
                fragment.UpdatePosition(_fragmentsGeneration);
            _fragmentsGeneration = Parent.ViewManager.Document.LastGeneration;
        }

        /// <summary>
        /// When the line ends in a newline, the caret stops before it rather than after it; so it
        /// does before the space where the line wraps between words. A line that wraps inside a
        /// word ends at the next line's start, so the caret is the line's End, which leans backward
        /// to stay on this line.
        /// </summary>
        internal C1.Silverlight.RichTextBox.Documents.C1TextPointer LastCaretPosition
        {
            get
            {
                // Requires at least one fragment.
                var position = Fragments.Last().End;
                bool wraps = Next != null && position == Next.Start;
                if (object.Equals(position.PreviousSymbol, '\n') || wraps && Fragments.Last().Whitespace)
                    return position.GetPositionAtOffset(-1);

                return wraps ? End : position;
            }
        }

        /// <summary>
        /// TotalWidth always grows, but Width only catches up on non-whitespace. Example: "ab"(20)
        /// then " "(5) gives TotalWidth 25 and Width 20; adding "cd"(20) makes both 45.
        /// </summary>
        internal void Add(C1LineFragment fragment)
        {
            _fragments.Add(fragment);
            fragment.Parent = this;

            TotalWidth += fragment.Width;
            if (!fragment.Whitespace)
                Width = TotalWidth;

            _dirtyHeight = true;
        }

        /// <summary>
        /// Drops fragments from start to the end and undoes their views' relative origins, then
        /// rebuilds Width by subtracting whatever whitespace now trails the line.
        /// </summary>
        private void Remove(int start)
        {
            for (int i = start; i < _fragments.Count; i++)
            {
                TotalWidth -= _fragments[i].Width;
                _fragments[i].View.UndoRelativeOrigin();
            }

            Width = TotalWidth;

            _fragments.RemoveRange(start, _fragments.Count - start);

            for (int i = _fragments.Count - 1; i >= 0 && _fragments[i].Whitespace; i--)
                Width -= _fragments[i].Width;

            _dirtyHeight = true;
        }

        private void BreakFragment(C1LineFragment fragment, int index)
        {
            double width = fragment.Width;
            fragment.Remove(index);

            // width minus the new fragment.Width is how much the truncated fragment shrank.
            TotalWidth -= width - fragment.Width;

            // Should never change the line's width if its a whitespace
            if (!fragment.Whitespace)
                Width -= width - fragment.Width;
        }

        /// <summary>
        /// Searches from the last fragment backwards for the latest break. Inside a run it tests
        /// each character pair, so a break lands before character j and never at the fragment's own
        /// start; that case is left to the fragment-boundary test. Example: "hello world" at
        /// offsets 0 to 11 breaks at j=6, leaving "hello ". If no break is found, the last
        /// character is forced onto the next line, unless the line is a single one-character
        /// fragment.
        /// </summary>
        internal void Break()
        {
            for (int i = _fragments.Count - 1; i >= 0; i--)
            {
                C1LineFragment fragment = _fragments[i];
                if (fragment.Element is C1Run)
                {
                    C1Run runElement = fragment.Element as C1Run;
                    for (int j = fragment.End.Offset - 1; j > fragment.Start.Offset; j--)
                    {
                        if (IsLineBreakOpportunity(runElement.Text[j - 1], runElement.Text[j]))
                        {
                            Remove(i + 1);
                            BreakFragment(fragment, j);
                            return;
                        }
                    }
                }

                if (i > 0 && IsLineBreakOpportunity(_fragments[i - 1], fragment))
                {
                    Remove(i);
                    return;
                }
            }

            C1LineFragment lastFragment = _fragments[_fragments.Count - 1];
            if (_fragments.Count > 1 || lastFragment.End.Offset - lastFragment.Start.Offset > 1)
            {
                if (lastFragment.End.Offset == lastFragment.Start.Offset + 1)
                    Remove(_fragments.Count - 1);
                else
                    BreakFragment(lastFragment, lastFragment.End.Offset - 1);
            }
        }

        /// <summary>
        /// A break is allowed after a space unless another space or closing punctuation follows,
        /// after a dash unless another dash follows, after any closing punctuation, and before any
        /// opening punctuation. So "a-b" breaks after '-', and "a--b" does not break between the
        /// dashes.
        /// </summary>
        private static bool IsLineBreakOpportunity(char a, char b)
        {
            UnicodeCategory catA = char.GetUnicodeCategory(a);
            UnicodeCategory catB = char.GetUnicodeCategory(b);
            return
                catA == UnicodeCategory.SpaceSeparator && catB != UnicodeCategory.SpaceSeparator && catB != UnicodeCategory.ClosePunctuation ||
                catA == UnicodeCategory.DashPunctuation && catB != UnicodeCategory.DashPunctuation ||
                catA == UnicodeCategory.ClosePunctuation ||
                catB == UnicodeCategory.OpenPunctuation;
        }

        /// <summary>
        /// The boundary always allows a break when either fragment is not a run; between two runs,
        /// both texts and both fragments must be non-empty, and then the last character of the
        /// first is tested against the first character of the second.
        /// </summary>
        private static bool IsLineBreakOpportunity(C1LineFragment fragment1, C1LineFragment fragment2)
        {
            C1Run runElement1 = fragment1.Element as C1Run;
            C1Run runElement2 = fragment2.Element as C1Run;

            return
                (runElement1 == null || runElement2 == null) ||
                (!String.IsNullOrEmpty(runElement1.Text) && !String.IsNullOrEmpty(runElement2.Text) &&
                    (fragment1.Start != fragment1.End && fragment2.Start != fragment2.End &&
                        IsLineBreakOpportunity(runElement1.Text[fragment1.End.Offset - 1], runElement2.Text[fragment2.Start.Offset])));
        }

        /// <summary>
        /// Skips trailing whitespace and sums the width of everything left of it. Scanning
        /// leftward, it collects whitespace that is not fixed-width until it meets a tab, so only
        /// spaces after the last tab stretch. Example: AvailableWidth 300, width 240 and 3 spaces
        /// gives each space 20 more. FixedWidth then keeps a later call from stretching them again.
        /// </summary>
        internal void Justify()
        {
            int i = _fragments.Count - 1;
            for (; i >= 0 && _fragments[i].Whitespace; i--)
                ;

            List<C1LineFragment> fragments = new List<C1LineFragment>();
            double width = 0;
            bool trailingTabs = false;
            while (i >= 0)
            {
                C1LineFragment fragment = _fragments[i];
                width += fragment.Width;
                if (!trailingTabs && fragment.Whitespace && !fragment.FixedWidth)
                {
                    trailingTabs = trailingTabs || fragment.Tab;
                    if (!trailingTabs)
                        fragments.Add(fragment);
                }

                i--;
            }

            if (fragments.Count == 0)
                return;

            var extra = (AvailableWidth - width) / fragments.Count;
            foreach (var fragment in fragments)
            {
                fragment.Width += extra;
                fragment.FixedWidth = true;
            }
        }

        /// <summary>
        /// Painters add to the canvas on every pass, after the views' own elements; on a reused
        /// canvas what they added on the last pass is removed first.
        /// </summary>
        internal void CleanPaint()
        {
            DeferredText.Clear();
            // On a pass after paint was invalidated, the children present now are taken as the
            // views' own elements. This requires Canvas to be set.
            if (!ValidPaint)
                _viewElementCount = Canvas.Children.Count;
            while (Canvas.Children.Count > _viewElementCount)
                Canvas.Children.RemoveAt(_viewElementCount);
        }

        /// <summary>
        /// _baseline is the distance from the line top to the baseline, and _height minus _baseline
        /// is the depth below it. addFragment widens both to fit the fragment, moved down by
        /// offset. Example: baseline 12 and height 16 plus a fragment with baseline 15 and height
        /// 20 give baseline 15 and height 15+max(4,5)=20.
        /// </summary>
        private void UpdateHeightAndBaseline()
        {
            _height = _baseline = 0;

            Action<C1LineFragment, double> addFragment = ((fragment, offset) =>
            {
                var baseline = Math.Max(_baseline, fragment.Baseline - offset);
                _height = baseline + Math.Max(_height - _baseline, fragment.Height - fragment.Baseline + offset);
                _baseline = baseline;
            });

            foreach (C1LineFragment fragment in Fragments)
            {
                switch (fragment.Element.VerticalAlignment)
                {
                    case C1VerticalAlignment.Baseline:
                        addFragment(fragment, 0);
                        break;

                    case C1VerticalAlignment.Bottom:
                        {
                            // The line grows by as much as the fragment is taller than it;
                            // existing content moves down, and the fragment's bottom meets the
                            // line's bottom.
                            var offset = Math.Max(fragment.Height - _height, 0);
                            _baseline += offset;
                            _height += offset;
                        }
                        break;

                    case C1VerticalAlignment.Top:
                        // Top and Bottom use the height reached so far, so the result depends on
                        // fragment order.
                        _height = Math.Max(_height, fragment.Height);
                        break;

                    case C1VerticalAlignment.Middle:
                        {
                            var xHeight = XHeight;
                            // Centers the fragment on a point half an x-height above the baseline.
                            var baseline = Math.Max(_baseline, (fragment.Height / 2) + (xHeight / 2));
                            _height = baseline + Math.Max(_height - _baseline, (fragment.Height / 2) - (xHeight / 2));
                            _baseline = baseline;
                        }
                        break;

                    case C1VerticalAlignment.Sub:
                        // Lowers the fragment by its own depth below its baseline.
                        addFragment(fragment, fragment.Height - fragment.Baseline);
                        break;

                    case C1VerticalAlignment.Super:
                        // Raises the fragment by the line's x-height.
                        addFragment(fragment, -XHeight);
                        break;
                }
            }

            // Rounded up to a whole unit.
            _height = Math.Ceiling(_height);
        }

        internal C1.Silverlight.RichTextBox.Documents.C1TextElement GetElementFromPoint(Point point)
        {
            if (_fragments.Count == 0)
                return Parent.Element;

            // Finds the fragment whose span from Left to Left plus FinalWidth holds point.X. A
            // miss, horizontal or vertical, falls back to the parent element.
            int position = Algorithms.FindValue<C1LineFragment, double>(_fragments, f => f.Left, f => f.Left + f.FinalWidth, point.X);
            if (position >= 0 && position < _fragments.Count)
            {
                C1LineFragment fragment = _fragments[position];
                if (point.Y >= fragment.Top && point.Y <= fragment.Top + fragment.Height)
                {
                    C1TextElementView view = Parent.ViewManager.GetView(fragment.Element);
                    if (view == null)
                        return fragment.Element;

                    return view.GetElementFromPoint(point);
                }
            }
            return Parent.Element;
        }

        internal C1.Silverlight.RichTextBox.Documents.C1TextPointer GetPositionFromPoint(Point point)
        {
            double left = Left;

            // Uses the first fragment whose right edge reaches point.X; the last fragment takes
            // any point beyond the line.
            foreach (C1LineFragment fragment in Fragments)
            {
                if (fragment.Width + left >= point.X || fragment == Fragments.Last())
                {
                    if (fragment.Element is C1.Silverlight.RichTextBox.Documents.C1Run)
                    {
                        if (fragment.Width + left < point.X)
                            return LastCaretPosition;

                        C1.Silverlight.RichTextBox.Documents.C1Run run = fragment.Element as C1.Silverlight.RichTextBox.Documents.C1Run;
                        C1.Silverlight.RichTextBox.Documents.C1TextPointer closest = FindClosest(run, point.X - left, fragment.Start.Offset, fragment.End.Offset);
                        // Clamped so a click past a trailing space or newline still lands on this
                        // line.
                        return closest > LastCaretPosition ? LastCaretPosition : closest;
                    }

                    return Parent.ViewManager.GetView(fragment.Element).GetPositionFromPoint(point);
                }

                left += fragment.Width;
            }

            return LastCaretPosition;
        }

        /// <summary>
        /// point is relative to the fragment's left edge. Each step subtracts the distance between
        /// two neighbouring character centers, until point goes negative. Example: characters 10
        /// wide and point 12 give 7, then -3, so the function returns offset 1 (x=10). The
        /// direction is Forward when the point lies in the left half of the character after that
        /// boundary, and Backward otherwise.
        /// </summary>
        private static C1.Silverlight.RichTextBox.Documents.C1TextPointer FindClosest(C1.Silverlight.RichTextBox.Documents.C1Run run, double point, int start, int end)
        {
            if (end == start || point <= 0)
                return new C1TextPointer(run, start);

            uint fontKey = TextHelper.PackFont(run.FontFamilyCode, run.FontWeightCode, run.FontStyleCode);
            double fontSize = run.FontSize;
            double lastWidth = TextHelper.Measure(run.Text[start], fontKey, fontSize) / 2;
            point -= lastWidth;
            
            int i;
            for (i = start + 1; i < end && point >= 0; i++)
            {
                var width = TextHelper.Measure(run.Text[i], fontKey, fontSize) / 2;
                point -= width + lastWidth;
                lastWidth = width;
            }

            return new C1TextPointer(run, point >= 0 ? i : i - 1, point < 0 && -point <= lastWidth ? LogicalDirection.Forward : LogicalDirection.Backward);
        }

        internal C1LineFragment FindFragment(C1.Silverlight.RichTextBox.Documents.C1TextPointer position)
        {
            // At the boundary between two fragments, the earlier fragment wins; a position past
            // every fragment maps to the last one.
            return Fragments.FirstOrDefault(f => position <= f.End) ?? Fragments.Last();
        }
    }
}
