/*
 * Lays out and paints an inline span. Inline layout records the span's fragment height from its
 * font size and line height, then hands the position on to the child view that contains it.
 * Painting groups the requested fragments of a line by their style override, and each group gets
 * one Border behind the text. That border keeps its left and right edges only where IsBorder finds
 * a boundary with the neighbouring fragment. NextFragment and PreviousFragment find those
 * neighbours and can reach into the adjacent line.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace C1.Silverlight.RichTextBox
{
    public class C1SpanView : C1TextElementView
    {
        /// <summary>
        /// Set in every LayoutInline and returned by LineFragmentHeight; it is 0 until the first
        /// layout.
        /// </summary>
        double _lineFragmentHeight;

        public C1SpanView(C1RichTextViewManager viewManager, Documents.C1TextElement element)
            : base(viewManager, element)
        { }

        internal override double LineFragmentHeight
        {
            get { return _lineFragmentHeight; }
        }

        internal override Documents.C1TextPointer LayoutInline(C1Line line, Documents.C1TextPointer position, LayoutContext context)
        {
            TextHelper.PackFont(Element.FontFamilyCode, Element.FontWeightCode, Element.FontStyleCode);
            // Example: FontSize 12 with LineHeight 1.5 gives a fragment height of 18.
            _lineFragmentHeight = Element.FontSize * Element.LineHeight;

            // A position whose element is this span is moved forward one offset and returned, and
            // no child is laid out.
            if (position.Element == Element)
                return position.GetPositionAtOffset(1);

            var child = FindChildView(position.Element);
            // When no child view contains the position, the whole span counts as done and its
            // content end is returned.
            if (child == null)
                return Element.ContentEnd;
            return child.LayoutInline(line, position, context);
        }

        internal override void PaintInlineOverride(C1PaintingContext context, C1Line line, int start, int end)
        {
            // Nothing is drawn while the line's paint is still valid.
            if (line.ValidPaint)
                return;

            // start and end index the line's fragments, with end excluded. The grouping compares
            // StyleOverride values, and each group is drawn with one border.
            var groups = line.Fragments.Skip(start).Take(end - start).GroupSequences((f1, f2) => f1.StyleOverride == f2.StyleOverride);
            foreach (var group in groups)
            {
                var first = group.First();
                // Values come from the first fragment when it belongs to this span itself, and
                // from the span's element when the fragment belongs to a descendant.
                bool elementStyle = first.Element == Element;
                var background = elementStyle ? first.Background : Element.Background;
                var borderBrush = elementStyle ? first.BorderBrush : Element.BorderBrush;
                // A group with neither a background nor a border brush has nothing to draw.
                if (background != null || borderBrush != null)
                {
                    var borderThickness = elementStyle ? first.BorderThickness : Element.BorderThickness;
                    var cornerRadius = elementStyle ? first.CornerRadius : Element.CornerRadius;
                    var padding = elementStyle ? first.Padding : Element.Padding;
                    double width = group.Sum(f => f.Width);
                    double left = first.RelativeLeft;
                    var fontFamilyId = elementStyle ? first.FontFamilyCode : Element.FontFamilyCode;
                    // The baseline is the fragment height scaled by the font family's baseline
                    // ratio; it is used below to align the border vertically.
                    double baseline = LineFragmentHeight * TextHelper.GetFontFamilyInfo(fontFamilyId).Baseline;
                    // At a left boundary the border widens to the left by its thickness plus
                    // padding, so the text keeps its place. Example: thickness 1 and padding 2
                    // move left 3 units left and add 3 to the width. Without a boundary, the left
                    // corners, thickness and padding are set to zero, so no edge is drawn where
                    // the styled run carries on.
                    if (IsBorder(PreviousFragment(first), first))
                    {
                        double leftInset = borderThickness.Left + padding.Left;
                        width += leftInset;
                        left -= leftInset;
                    }
                    else
                        cornerRadius.BottomLeft = cornerRadius.TopLeft = borderThickness.Left = padding.Left = 0;
                    var last = group.Last();
                    // The right side follows the same rule, growing the width only at a boundary
                    // and zeroing the right corners, thickness and padding otherwise.
                    if (IsBorder(last, NextFragment(last)))
                        width += borderThickness.Right + padding.Right;
                    else
                        cornerRadius.BottomRight = cornerRadius.TopRight = borderThickness.Right = padding.Right = 0;
                    // Height is the fragment height plus the top and bottom thickness and padding.
                    // Width and height are clamped so they never go negative.
                    Border border = new Border()
                    {
                        Background = background,
                        BorderBrush = borderBrush,
                        BorderThickness = borderThickness,
                        CornerRadius = cornerRadius,
                        Padding = padding,
                        Width = Math.Max(width, 0),
                        Height = Math.Max(LineFragmentHeight + borderThickness.Top + padding.Top + borderThickness.Bottom + padding.Bottom, 0)
                    };

                    var verticalAlignment = elementStyle ? first.VerticalAlignment : Element.VerticalAlignment;
                    double top = C1LineFragment.AlignTop(line, verticalAlignment, baseline, LineFragmentHeight);
                    // Moving up by the top thickness and padding lines the border's content area
                    // up with the text.
                    top -= (borderThickness.Top + padding.Top);
                    context.PaintInline(line, left, top, C1PaintLayer.Background, border);
                }
            }
        }

        /// <summary>
        /// A border override is detected only by the presence of BorderThicknessProperty in a
        /// fragment's StyleOverride.
        /// </summary>
        static bool IsBorder(C1LineFragment fragment1, C1LineFragment fragment2)
        {
            // There is always a border at the start of the first fragment and the end of the last fragment.
            if (fragment1 == null || fragment2 == null)
                return true;
            // Fragments with different style overrides are separated by a border if either has border properties.
            bool border1 = fragment1.StyleOverride != null && fragment1.StyleOverride.ContainsKey(Documents.C1TextElement.BorderThicknessProperty);
            bool border2 = fragment2.StyleOverride != null && fragment2.StyleOverride.ContainsKey(Documents.C1TextElement.BorderThicknessProperty);
            return (fragment1.StyleOverride != fragment2.StyleOverride && (border1 || border2))
                // Fragments from different text elements are separated by a border unless the first has its own border properties.
                || (fragment1.Element != fragment2.Element && !border1);
        }

        /// <summary>
        /// Scans the fragment's own line for the fragment that follows it. When the fragment is
        /// last, the first fragment of the next line is used, and null is returned when there is no
        /// next line.
        /// </summary>
        static C1LineFragment NextFragment(C1LineFragment fragment)
        {
            var enumerator = fragment.Parent.Fragments.GetEnumerator();
            C1LineFragment next = null;
            while (enumerator.MoveNext())
            {
                if (enumerator.Current == fragment)
                {
                    if (!enumerator.MoveNext())
                        break;
                    next = enumerator.Current;
                    break;
                }
            }
            if (next == null && fragment.Parent.Next != null)
                next = fragment.Parent.Next.Fragments.FirstOrDefault();
            return next;
        }

        /// <summary>
        /// previous stays null when the fragment is first in its line; the last fragment of the
        /// previous line is then used instead.
        /// </summary>
        static C1LineFragment PreviousFragment(C1LineFragment fragment)
        {
            C1LineFragment previous = null;
            foreach (var item in fragment.Parent.Fragments)
            {
                if (item == fragment)
                    break;
                previous = item;
            }
            if (previous == null && fragment.Parent.Previous != null)
                previous = fragment.Parent.Previous.Fragments.LastOrDefault();
            return previous;
        }
    }
}
